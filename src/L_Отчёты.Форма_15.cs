/*
 * Builds the 15-ГЛР Excel report from the template in the Шаблоны folder, using an OleDb database
 * and Excel driven through late-bound COM. For one forest district it fills one workbook. For the
 * "*" district code it loops over every district that has Данные_15ГЛР rows for the subject and
 * saves one workbook per district. For each workbook it writes header cells, then calls CFRXLOut
 * three times, once per summed data column, and saves under Выходные_документы in a folder named
 * by today's date. The open workbook and sheet are held in the shared mdlПараметры.myWB and myWS
 * fields while a report is filled, and are set back to null after each save.
 */
namespace _0_ГЛР_ОИП_24;

using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System;
using My;
using System.Runtime.CompilerServices;
using static Microsoft.VisualBasic.FileSystem;
using System.Data.OleDb;
using System.Collections.Generic;
using System.IO;

[StandardModule]
internal sealed partial class L_Отчёты
{
    /// <summary>
    /// Takes a subject code and a district code, where "*" means all districts of that subject, and
    /// writes the finished reports to disk. Failures are reported in a message box rather than
    /// thrown, so the caller always gets a normal return.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
    public static void L_Форма_15_ФГИС_лесн(string mySub, string myLesn)
    {
        OleDbConnection cnBD;                  // подключение к БД
        string strSQL;                         // запрос к БД

        cnBD = new OleDbConnection();          // Подключение к БД с базой БД
        // strConnBD is a format string and strBD fills its {0} placeholder.
        cnBD.ConnectionString = string.Format(mdlПараметры.strConnBD, mdlПараметры.strBD); // устанавливаем строку подключения
        cnBD.Open();                           // открываем подключение

        // Each key is passed as the last argument of CFRXLOut, and each value is the Данные_15ГЛР
        // column that is summed for it, so adding a pair adds one more CFRXLOut call per report.
        Dictionary<int, string> dic = new Dictionary<int, string>()
        {
            { 10, "ОбъёмУстан" },
            { 12, "ОбъёмВыполнение" },
            { 15, "ОбъёмВыполнениеЛица" }
        };

        try
        {
            strSQL = "";

            int rowCnt;            // счетчик строк

            string strFile;        // Файл с шаблоном
            OleDbCommand myOleDbCommand;   // Команда запроса
            string mySubName, mySubLesn;   // Наименование субъекта

            myOleDbCommand = new OleDbCommand();
            mySubName = "";
            mySubLesn = "";
            string nameFile = "15-ГЛР_шаблон.xlsx";
            var curDir = Directory.GetCurrentDirectory();
            // The template path depends on the process's current directory, not on the
            // executable's location.
            strFile = curDir + "\\Шаблоны\\" + nameFile;
            // проверка наличия файла шаблона
            if (Dir(strFile, FileAttribute.Normal) == "")
            {
                // The connection is already open, so each early return closes it first.
                cnBD.Close();
                Interaction.MsgBox("В текущей директории не найден файл шаблона " + nameFile, MsgBoxStyle.OkOnly);
                return;
            }

            L_program.L_СозданиеПапки();

            // The non-short-circuit | evaluates both tests. A null argument is treated like an
            // empty one, and either one stops the report before Excel is started.
            if ((mySub ?? "") == ("") | (myLesn ?? "") == (""))
            {
                cnBD.Close();
                Interaction.MsgBox("Не указан субъект или лесничество для формирования отчёта!!!", MsgBoxStyle.OkOnly);
                return;
            }

            // A single Excel instance serves every workbook this call produces. It is shut down at
            // the end of the try block.
            dynamic myEXL = Interaction.CreateObject("Excel.Application", "");
            if (myLesn == "*")
            {
                // Only the subject name is needed in this branch. The loop takes the first
                // matching row and ignores any others.
                strSQL = "SELECT Словарь_СубъектовРФ.НаименованиеСубъектаРФ FROM Словарь_СубъектовРФ " +
                    " WHERE ((Словарь_СубъектовРФ.КодСубъектаРФ)=?);";
                myOleDbCommand = new OleDbCommand(strSQL, cnBD);
                myOleDbCommand.Parameters.AddWithValue("?", mySub);
                L_program.rdr = myOleDbCommand.ExecuteReader();
                while (L_program.rdr.Read())
                {
                    mySubName = Conversions.ToString(L_program.rdr[0]);
                    break;
                }
                L_program.rdr.Close();

                My.MyProject.Forms.L_Выполнение_ПБ.Show();
                strSQL = "SELECT distinct Данные_15ГЛР.КодЛесничества, Словарь_Лесничеств.НаименованиеЛесничества " +
                    " FROM Данные_15ГЛР INNER JOIN Словарь_Лесничеств " +
                    " ON (Данные_15ГЛР.КодЛесничества = Словарь_Лесничеств.КодЛесничества) " +
                    " AND (Данные_15ГЛР.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ) " +
                    " WHERE (((Данные_15ГЛР.КодСубъектаРФ)=?));";
                rowCnt = 0;
                myOleDbCommand = new OleDbCommand(strSQL, cnBD);
                myOleDbCommand.Parameters.AddWithValue("?", mySub);
                L_program.rdr = myOleDbCommand.ExecuteReader();
                while (L_program.rdr.Read())
                {
                    rowCnt = rowCnt + 1;
                }
                L_program.rdr.Close();
                myOleDbCommand = new OleDbCommand(strSQL, cnBD);
                myOleDbCommand.Parameters.AddWithValue("?", mySub);
                // The same district query is run again. Each row of this reader yields one
                // workbook, and the reader stays open while that workbook is filled, because the
                // district code and name are read from its current row.
                L_program.rdr = myOleDbCommand.ExecuteReader();
                while (L_program.rdr.Read())
                {
                    dynamic wbr = myEXL.Workbooks;
                    // The template is reopened on every pass, so each district starts from a clean
                    // copy, and the previous copy is closed at the end of the pass.
                    dynamic wb = wbr.Open(strFile);
                    mdlПараметры.myWB = wb;
                    var mywb = myEXL.ActiveWorkbook;
                    mdlПараметры.myWS = mywb.Sheets["15-ГЛР"];
                    mdlПараметры.myWS.select();
                    // Header cells: row 12, column 5 gets the subject name, row 14, column 5 the
                    // district name, and row 9, column 7 the period chosen on the main form.
                    mdlПараметры.myWS.cells[12, 5].value = mySubName;
                    mdlПараметры.myWS.cells[14, 5].value = L_program.rdr[1];
                    mdlПараметры.myWS.cells[9, 7].value = My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text;


                    foreach (KeyValuePair<int, string> item in dic)
                    {

                        // The column name comes from the dictionary. The district and subject
                        // codes are embedded as quoted literals with each ' doubled. Because the
                        // activity catalogue is the left side of the join, every activity whose
                        // Выход is nonzero yields one row, ordered by activity code, even when the
                        // district has no data for it.
                        strSQL = string.Format(@"SELECT Sum(Данные_15ГЛР_1.{0}) AS [Sum-{0}] " +
                                " FROM Сп_ВидыМероприятий_15 LEFT JOIN " +
                                            "(SELECT Данные_15ГЛР.ОбъёмУстан, Данные_15ГЛР.ОбъёмВыполнение, Данные_15ГЛР.КодВидыМероприятий, Данные_15ГЛР.ОбъёмВыполнениеЛица " +
                                            " FROM Данные_15ГЛР " +
                                            " WHERE (((Данные_15ГЛР.КодЛесничества)='" + L_program.rdr[0].ToString().Replace("'", "''") + "') " +
                                            " AND ((Данные_15ГЛР.КодСубъектаРФ)='" + mySub.Replace("'", "''") + "'))) as Данные_15ГЛР_1 " +
                                            " ON Сп_ВидыМероприятий_15.КодВидыМероприятий = Данные_15ГЛР_1.КодВидыМероприятий " +
                                            " GROUP BY Сп_ВидыМероприятий_15.КодВидыМероприятий, Сп_ВидыМероприятий_15.Наименование, Сп_ВидыМероприятий_15.Выход " +
                                            " HAVING(((Сп_ВидыМероприятий_15.Выход) <> 0)) " +
                                            " ORDER BY Сп_ВидыМероприятий_15.КодВидыМероприятий;", item.Value);

                        L_program.CFRXLOut(mdlПараметры.myWS, strSQL, 20, item.Key);
                    }

                    // Month and day are not zero-padded, so a single-digit month or day adds just
                    // one digit to the folder name.
                    var formatYear = Conversions.ToString(DateAndTime.Year(DateAndTime.Now));
                    var formatMonth = Conversions.ToString(DateAndTime.Month(DateAndTime.Now));
                    var formatDay = Conversions.ToString(DateAndTime.Day(DateAndTime.Now));
                    var date = formatYear + "_" + formatMonth + "_" + formatDay;
                    // The file name joins the district name, after it passes through Кавычки and
                    // is trimmed, with the period text.
                    var pathFile = Directory.GetCurrentDirectory() + "\\Выходные_документы\\" + date +
                    "\\ФГИС_15_ГЛР_" +
                    Strings.Trim(Conversions.ToString(L_program.Кавычки(Conversions.ToString(L_program.rdr[1])))) +
                        "_" + My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text + ".xlsx";
                    // When the full path is longer than 218 characters, this district's report is
                    // not saved, but its workbook is still closed and the loop moves on to the
                    // next district.
                    if (Strings.Len(pathFile) > 218)
                    {
                        Interaction.MsgBox("Очень длинный путь установки программы!!! Отчёт не может быть сохранён!!!", MsgBoxStyle.OkOnly);
                    }
                    else
                    {
                        // Dir returns an empty string when no file matches, so a report with the
                        // same name from an earlier run is deleted before SaveAs writes the new
                        // one.
                        if (Dir(pathFile, FileAttribute.Normal) != "")
                        {
                            FileSystem.Kill(pathFile);
                        }
                        mdlПараметры.myWB.SaveAs(pathFile);

                    }


                    // close(false) discards any changes made after the save, so Excel is not left
                    // waiting on an unsaved workbook.
                    mdlПараметры.myWB.close(false);
                    mdlПараметры.myWS = null;
                    mdlПараметры.myWB = null;

                }

                My.MyProject.Forms.L_Выполнение_ПБ.Close();
            }
            else
            {
                // A single district gets a single workbook, opened once from the template.
                dynamic wbr = myEXL.Workbooks;
                dynamic wb = wbr.Open(strFile);
                mdlПараметры.myWB = wb;
                var mywb = myEXL.ActiveWorkbook;
                mdlПараметры.myWS = mywb.Sheets["15-ГЛР"];
                mdlПараметры.myWS.select();

                // Both names come from the catalogues in one joined query. If no row matches, both
                // stay empty and are written into the report as empty strings.
                strSQL = "Select Словарь_СубъектовРФ.НаименованиеСубъектаРФ, Словарь_Лесничеств.НаименованиеЛесничества " +
                    " FROM Словарь_СубъектовРФ " +
                    " INNER JOIN Словарь_Лесничеств " +
                    " On Словарь_СубъектовРФ.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ " +
                    " WHERE (((Словарь_СубъектовРФ.КодСубъектаРФ)=?) AND ((Словарь_Лесничеств.КодЛесничества)=?));";

                myOleDbCommand = new OleDbCommand(strSQL, cnBD);
                myOleDbCommand.Parameters.AddWithValue("?", mySub);
                myOleDbCommand.Parameters.AddWithValue("?", myLesn);
                L_program.rdr = myOleDbCommand.ExecuteReader();
                while (L_program.rdr.Read())
                {
                    mySubName = Conversions.ToString(L_program.rdr[0]);
                    mySubLesn = Conversions.ToString(L_program.rdr[1]);
                    break;
                }
                My.MyProject.Forms.L_Выполнение_ПБ.Show();
                L_program.rdr.Close();

                mdlПараметры.myWS.cells[12, 5].value = mySubName;
                mdlПараметры.myWS.cells[14, 5].value = mySubLesn;
                mdlПараметры.myWS.cells[9, 7].value = My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text;
                // The progress form's label shows which district is being filled.
                My.MyProject.Forms.L_Выполнение_ПБ.LabelFile.Text = "Заполняется отчёт по \r\n" + mySubLesn;

                strSQL = "SELECT ПериодОтчета.ДатаОтчета FROM ПериодОтчета;";
                myOleDbCommand = new OleDbCommand(strSQL, cnBD);
                L_program.rdr = myOleDbCommand.ExecuteReader();
                L_program.rdr.Close();

                mdlПараметры.myWS = mywb.Sheets["15-ГЛР"];
                mdlПараметры.myWS.select();

                foreach (KeyValuePair<int, string> item in dic)
                {
                    // Same summing query as in the all-districts branch, filtered here by the
                    // myLesn argument instead of a reader row.
                    strSQL = string.Format(@"SELECT Sum(Данные_15ГЛР_1.{0}) AS [Sum-{0}] " +
                            " FROM Сп_ВидыМероприятий_15 LEFT JOIN " +
                            " (SELECT Данные_15ГЛР.ОбъёмУстан, Данные_15ГЛР.ОбъёмВыполнение, Данные_15ГЛР.КодВидыМероприятий, Данные_15ГЛР.ОбъёмВыполнениеЛица " +
                            " FROM Данные_15ГЛР " +
                            " WHERE (((Данные_15ГЛР.КодЛесничества)='" + myLesn.Replace("'", "''") + "') " +
                            " AND ((Данные_15ГЛР.КодСубъектаРФ)='" + mySub.Replace("'", "''") + "'))) as Данные_15ГЛР_1 " +
                            " ON Сп_ВидыМероприятий_15.КодВидыМероприятий = Данные_15ГЛР_1.КодВидыМероприятий " +
                            " GROUP BY Сп_ВидыМероприятий_15.КодВидыМероприятий, Сп_ВидыМероприятий_15.Наименование, Сп_ВидыМероприятий_15.Выход " +
                            " HAVING(((Сп_ВидыМероприятий_15.Выход) <> 0)) " +
                            " ORDER BY Сп_ВидыМероприятий_15.КодВидыМероприятий;",
                            item.Value);

                    L_program.CFRXLOut(mdlПараметры.myWS, strSQL, 20, item.Key);
                }
                var formatYear = Conversions.ToString(DateAndTime.Year(DateAndTime.Now));
                var formatMonth = Conversions.ToString(DateAndTime.Month(DateAndTime.Now));
                var formatDay = Conversions.ToString(DateAndTime.Day(DateAndTime.Now));
                var date = formatYear + "_" + formatMonth + "_" + formatDay;
                // Unlike the all-districts branch, this path is saved without a length check.
                var pathFile = Directory.GetCurrentDirectory() + "\\Выходные_документы\\" + date +
                    "\\ФГИС_15_ГЛР_" +
                    Strings.Trim(Conversions.ToString(L_program.Кавычки(mySubLesn))) +
                        "_" + My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text + ".xlsx";
                if (Dir(pathFile, FileAttribute.Normal) != "")
                {
                    FileSystem.Kill(pathFile);
                }
                mdlПараметры.myWB.SaveAs(pathFile);

                mdlПараметры.myWB.close();
                mdlПараметры.myWS = null;
                mdlПараметры.myWB = null;
                My.MyProject.Forms.L_Выполнение_ПБ.Close();
            }
            // Excel is quit through COM, and then KillEXCEL_V(true) is called as well.
            myEXL.quit();
            myEXL = null;
            L_program.KillEXCEL_V(true);

            cnBD.Close();                             // закрываем подключение    
        }
        catch (Exception ex)
        {
            // SetProjectError and ClearProjectError bracket the handling so the Visual Basic Err
            // state reflects the exception while it is handled.
            ProjectData.SetProjectError(ex);
            cnBD.Close();                             // закрываем подключение 

            Interaction.MsgBox(ex.Message, MsgBoxStyle.OkOnly);
            // KillEXCEL_V(true) is also called here. The mdlПараметры workbook fields are not
            // reset on this path.
            L_program.KillEXCEL_V(true);
            ProjectData.ClearProjectError();
        }
    }
}
