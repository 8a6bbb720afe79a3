/*
 * Builds the 9-ГЛР forest report as Excel workbooks from an OleDb database by filling a template
 * sheet with header names and summed figures. The single method opens the connection, checks for
 * the template file and the inputs, then starts Excel through late-bound COM. When the district is
 * "*", it reads every district that has 9-ГЛР data for the subject and writes one workbook for
 * each; otherwise it fills one workbook for the given district. Each workbook is opened from the
 * template, filled cell by cell through L_program.CFRXLOut with one SQL sum per cell, saved under
 * a dated output folder and closed. The work relies on shared state in mdlПараметры (myWB, myWS,
 * connection settings) and on the shared reader L_program.rdr.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace _0_ГЛР_ОИП_24
{
    internal sealed partial class L_Отчёты
    {
        /// <summary>
        /// mySub is the subject code and myLesn is a district code, or "*" for all districts of
        /// that subject; both are compared as strings, and an empty value for either ends the run
        /// with a message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void L_Форма_9_ФГИС_лесн(string mySub, string myLesn)
        {
            //Создание подключения к БД
            OleDbConnection objCmdSelect = new OleDbConnection();
            // The connection string is built by inserting the database path mdlПараметры.strBD
            // into the format string mdlПараметры.strConnBD.
            objCmdSelect.ConnectionString = string.Format(mdlПараметры.strConnBD, mdlПараметры.strBD);
            // Open is called before the try block, so a failure to connect is not caught here and
            // the exception goes to the caller.
            objCmdSelect.Open();
            //Перечень видов использования, для которых заполняются графы 8-16 формы ФГИС
            Dictionary<int, string> describeObject1 = new Dictionary<int, string>()
            {
                {2, "ДревесинаГа"},
                {3, "Древесина"},
                {7, "ДревОст"},
                {9, "Живица"},
                {12, "НедрРес"},
                {13, "ПищРес"},
                {15, "Охота"},
                {17, "СелХоз"},
                {18, "Наука"},
                {19, "Рекреац"},
                {20, "ЛеснПлант"},
                {21, "ПлодЯгод"},
                {22, "Геолог"},
                {23, "Водохран"},
                {24, "ЛинОбъект"},
                {25, "ДревИные"},
                {26, "Религия"},
                {27, "Саженцы"},
                {29, "ИныеВиды"}
            };
            try
            {
                string strSQL = "";
                int iCol = 1;
                OleDbCommand objCmdSelectME = new OleDbCommand();

                string strNameSubject = "";
                string strNameLesn = "";

                //Проверка наличия файла шаблона
                string strPathShablon = Directory.GetCurrentDirectory();
                string strFileNameTemplate = "09-ГЛР_шаблон.xlsx";
                string strFileNameTemplateX = strPathShablon + @"\Шаблоны\" + strFileNameTemplate;
                // FileSystem.Dir returns an empty string when no normal file matches the path, so
                // an empty result means the template is missing and the method returns before
                // Excel is started.
                if (Operators.CompareString(FileSystem.Dir(strFileNameTemplateX, FileAttribute.Normal), "", false) == 0)
                {
                    objCmdSelect.Close();
                    Interaction.MsgBox("В текущей директории не найден файл шаблона " + strFileNameTemplate);
                    return;
                }

                string strFileNameForm = "";

                // The output folder step runs before the input check, so it also runs when the
                // subject or district turns out to be empty.
                L_program.L_СозданиеПапки();

                // The single | evaluates both comparisons; if either string is empty, the
                // connection is closed and the method returns without starting Excel.
                if (Operators.CompareString(mySub, "", false) == 0 | Operators.CompareString(myLesn, "", false) == 0)
                {
                    objCmdSelect.Close();
                    Interaction.MsgBox("Не указан субъект или лесничество для формирования отчёта!!!");
                    return;
                }

                //Запускаем Excel 
                dynamic objExcel = Interaction.CreateObject("Excel.Application");
                //Дата (год_месяц_день) группирования выходных файлов
                string strDateXLSX = Conversions.ToString(DateAndTime.Year(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Month(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Day(DateAndTime.Now));

                //если выбраны субъект - отдельный файл на каждое лесничество
                if (Operators.CompareString(myLesn, "*", false) == 0)
                {
                    //Находим название субъекта РФ
                    strSQL = "SELECT Словарь_СубъектовРФ.НаименованиеСубъектаРФ " +
                             "FROM Словарь_СубъектовРФ " +
                             " WHERE ((Словарь_СубъектовРФ.КодСубъектаРФ)=?);";
                    objCmdSelectME = new OleDbCommand(strSQL, objCmdSelect);
                    objCmdSelectME.Parameters.AddWithValue("?", mySub);
                    L_program.rdr = objCmdSelectME.ExecuteReader();
                    while (L_program.rdr.Read())
                    {
                        // Only the first matching row is used; if the subject code has no row,
                        // strNameSubject stays empty and the header cell is written blank.
                        strNameSubject = Conversions.ToString(L_program.rdr[0]);
                        break;
                    }
                    L_program.rdr.Close();

                    My.MyProject.Forms.L_Выполнение_ПБ.Show();

                    strSQL = "SELECT DISTINCT Данные_9ГЛР.КодЛесничества, Словарь_Лесничеств.НаименованиеЛесничества " +
                             " FROM Данные_9ГЛР INNER JOIN Словарь_Лесничеств ON (Данные_9ГЛР.КодЛесничества = Словарь_Лесничеств.КодЛесничества) AND (Данные_9ГЛР.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ) " +
                             " WHERE (((Данные_9ГЛР.КодСубъектаРФ)=?));";
                    //--------------------------
                    int i = 0;
                    // This first pass over the same query only counts the district rows into i;
                    // the second reader below does the actual filling.
                    objCmdSelectME = new OleDbCommand(strSQL, objCmdSelect);
                    objCmdSelectME.Parameters.AddWithValue("?", mySub);
                    L_program.rdr = objCmdSelectME.ExecuteReader();
                    while (L_program.rdr.Read())
                    {
                        i = checked(i + 1);
                    }
                    L_program.rdr.Close();
                    //--------------------------
                    objCmdSelectME = new OleDbCommand(strSQL, objCmdSelect);
                    objCmdSelectME.Parameters.AddWithValue("?", mySub);
                    L_program.rdr = objCmdSelectME.ExecuteReader();
                    // Each district row gets its own workbook, opened fresh from the template. The
                    // outer L_program.rdr stays open for the whole loop body, and the file name at
                    // the end reads rdr[1] from it again, so it must still be on this district's
                    // row at that point.
                    while (L_program.rdr.Read())
                    {
                        //Открываем Excel
                        mdlПараметры.myWB = objExcel.Workbooks.Open(strFileNameTemplateX);
                        mdlПараметры.myWS = objExcel.ActiveWorkbook.Sheets["9-ГЛР"];
                        mdlПараметры.myWS.select();
                        //Заполняем шапку ФГИС
                        myLesn = Conversions.ToString(L_program.rdr[0]);
                        // myLesn is overwritten with the district code from rdr[0], and that value
                        // is what the sum queries below filter on.
                        strNameLesn = Conversions.ToString(L_program.rdr[1]);
                        // Header cells: row 13 column 9 gets the subject name, row 15 column 9 and
                        // row 19 column 1 get the district name, and row 10 column 9 gets the
                        // report period chosen on the main form.
                        mdlПараметры.myWS.cells[13, 9].value = strNameSubject;
                        mdlПараметры.myWS.cells[15, 9].value = strNameLesn;
                        mdlПараметры.myWS.cells[19, 1].value = strNameLesn;
                        mdlПараметры.myWS.cells[10, 9].value = My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text;
                        //--------------------

                        mdlПараметры.myWS.select();
                        // Each key is a worksheet column and each value is the data column summed
                        // into it. Because keys such as 4, 5 or 28 are absent, those columns keep
                        // whatever the template holds.
                        foreach (KeyValuePair<int, string> pair in describeObject1)
                        {
                            //Заполнение колонок
                            iCol = 1;

                            // Rights codes 1, 2 and 3 go to rows 20, 21 and 22 (row 19 plus iCol).
                            // For example, key 3 with iCol 2 sums column Древесина for rights code
                            // '2' into row 21, column 3.
                            do
                            {
                                // The column name is inserted through {0} both in Sum and in the
                                // alias, and the district code has each single quote doubled so it
                                // can sit inside a quoted SQL literal. The rights code is compared
                                // as text, '1' to '3'.
                                strSQL = string.Format("SELECT Sum(Данные_9ГЛР.{0}) AS [Sum-{0}] " +
                                " FROM Данные_9ГЛР " +
                                " HAVING (((Данные_9ГЛР.КодВидПраваПользования)='" + Conversions.ToString(iCol) + "') AND ((Данные_9ГЛР.КодЛесничества)='" + myLesn.Replace("'", "''") + "'));", pair.Value);
                                L_program.CFRXLOut(mdlПараметры.myWS, strSQL, 19 + iCol, pair.Key);
                                iCol = checked(iCol + 1);
                            }
                            while (iCol <= 3);
                            // Row 23 combines rights codes '4' and '5' through the WHERE clause,
                            // while the district filter stays in HAVING.
                            strSQL = string.Format("SELECT Sum(Данные_9ГЛР.{0}) AS [Sum-{0}] " +
                                " FROM Данные_9ГЛР " +
                                " where ((Данные_9ГЛР.КодВидПраваПользования)='4') or ((Данные_9ГЛР.КодВидПраваПользования)='5') HAVING ( ((Данные_9ГЛР.КодЛесничества)='" + myLesn.Replace("'", "''") + "'));", pair.Value);
                            L_program.CFRXLOut(mdlПараметры.myWS, strSQL, 23, pair.Key);
                            // Row 24 sums the column over all rights codes for the district.
                            strSQL = string.Format("SELECT Sum(Данные_9ГЛР.{0}) AS [Sum-{0}] " +
                            " FROM  Данные_9ГЛР " +
                            " HAVING (((Данные_9ГЛР.КодЛесничества)='" + myLesn.Replace("'", "''") + "'));", pair.Value);
                            L_program.CFRXLOut(mdlПараметры.myWS, strSQL, 24, pair.Key);
                        }

                        // The whole district name goes into the file name, so districts whose
                        // names share a beginning get files of their own.
                        strFileNameForm = Conversions.ToString(Directory.GetCurrentDirectory() + @"\Выходные_документы\" + strDateXLSX + @"\ФГИС_09-ГЛР_" + L_program.Кавычки(Conversions.ToString(L_program.rdr[1])) + "_" + My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text + ".xlsx");

                        // Paths longer than 218 characters are not saved. The workbook is still
                        // closed below without saving, and the loop moves on to the next district.
                        if (Strings.Len(strFileNameForm) > 218)
                        {
                            Interaction.MsgBox("Очень длинный путь установки программы!!! Отчёт не может быть сохранён!!!");
                        }
                        else
                        {
                            //При наличии одноименного файла - удаляем его
                            if (Operators.CompareString(FileSystem.Dir(strFileNameForm, FileAttribute.Normal), "", false) != 0)
                            {
                                // An existing file with the same name is deleted first, so SaveAs
                                // writes a new file in its place.
                                FileSystem.Kill(strFileNameForm);
                            }
                            mdlПараметры.myWB.SaveAs(strFileNameForm);
                        }
                        // Closing with false discards any unsaved changes, including those in a
                        // workbook that was skipped for its long path.
                        mdlПараметры.myWB.close(false);
                        // The shared sheet and workbook references are cleared so the next
                        // district opens its own copy of the template.
                        mdlПараметры.myWS = null;
                        mdlПараметры.myWB = null;
                    }
                    //Закрываем окно прогресса
                    My.MyProject.Forms.L_Выполнение_ПБ.Close();
                }
                //если выбрано одно лесничество (или их перечень)
                else
                {
                    //Открываем Excel
                    mdlПараметры.myWB = objExcel.Workbooks.Open(strFileNameTemplateX);
                    mdlПараметры.myWS = objExcel.ActiveWorkbook.Sheets["9-ГЛР"];
                    //Находим название субъекта РФ и лесничества
                    strSQL = "Select Словарь_СубъектовРФ.НаименованиеСубъектаРФ, Словарь_Лесничеств.НаименованиеЛесничества " +
                             " FROM Словарь_СубъектовРФ INNER JOIN Словарь_Лесничеств On Словарь_СубъектовРФ.КодСубъектаРФ = Словарь_Лесничеств.КодСубъектаРФ " +
                             " WHERE (((Словарь_СубъектовРФ.КодСубъектаРФ)=?) AND ((Словарь_Лесничеств.КодЛесничества)=?));";
                    objCmdSelectME = new OleDbCommand(strSQL, objCmdSelect);
                    objCmdSelectME.Parameters.AddWithValue("?", mySub);
                    objCmdSelectME.Parameters.AddWithValue("?", myLesn);
                    L_program.rdr = objCmdSelectME.ExecuteReader();
                    // Only the first row of the subject and district join is used; with no match,
                    // both names stay empty, which leaves the header blank and puts an empty name
                    // into the file name.
                    while (L_program.rdr.Read())
                    {
                        strNameSubject = Conversions.ToString(L_program.rdr[0]);
                        strNameLesn = Conversions.ToString(L_program.rdr[1]);
                        break;
                    }

                    // The progress window is shown before the reader is closed; the label text set
                    // below names the district being filled.
                    My.MyProject.Forms.L_Выполнение_ПБ.Show();

                    L_program.rdr.Close();

                    mdlПараметры.myWS.cells[13, 9].value = strNameSubject;
                    mdlПараметры.myWS.cells[15, 9].value = strNameLesn;
                    mdlПараметры.myWS.cells[19, 1].value = strNameLesn;
                    mdlПараметры.myWS.cells[10, 9].value = My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text;
                    // The label text puts the district name on a second line below the fixed
                    // caption.
                    My.MyProject.Forms.L_Выполнение_ПБ.LabelFile.Text = "Заполняется отчёт по " + "\r\n" + strNameLesn;
                    strSQL = "SELECT ПериодОтчета.ДатаОтчета " +
                             " FROM ПериодОтчета;";
                    objCmdSelectME = new OleDbCommand(strSQL, objCmdSelect);
                    // This reader is opened but never read, and is closed before the sums.
                    L_program.rdr = objCmdSelectME.ExecuteReader();
                    L_program.rdr.Close();

                    mdlПараметры.myWS.select();
                    // This loop fills the same cells as the subject branch: rows 20 to 22 for
                    // rights codes 1 to 3, row 23 for codes 4 and 5, and row 24 for all codes,
                    // each in the column given by the dictionary key.
                    foreach (KeyValuePair<int, string> pair in describeObject1)
                    {
                        //Заполнение колонок
                        iCol = 1;

                        do
                        {
                            strSQL = string.Format("SELECT Sum(Данные_9ГЛР.{0}) AS [Sum-{0}] " +
                            " FROM Данные_9ГЛР " +
                            " HAVING (((Данные_9ГЛР.КодВидПраваПользования)='" + Conversions.ToString(iCol) + "') AND ((Данные_9ГЛР.КодЛесничества)='" + myLesn.Replace("'", "''") + "'));", pair.Value);
                            L_program.CFRXLOut(mdlПараметры.myWS, strSQL, 19 + iCol, pair.Key);
                            iCol = checked(iCol + 1);
                        }
                        while (iCol <= 3);
                        strSQL = string.Format("SELECT Sum(Данные_9ГЛР.{0}) AS [Sum-{0}] " +
                            " FROM Данные_9ГЛР " +
                            " where ((Данные_9ГЛР.КодВидПраваПользования)='4') or ((Данные_9ГЛР.КодВидПраваПользования)='5') HAVING ( ((Данные_9ГЛР.КодЛесничества)='" + myLesn.Replace("'", "''") + "'));", pair.Value);
                        L_program.CFRXLOut(mdlПараметры.myWS, strSQL, 23, pair.Key);
                        strSQL = string.Format("SELECT Sum(Данные_9ГЛР.{0}) AS [Sum-{0}] " +
                        " FROM  Данные_9ГЛР " +
                        " HAVING (((Данные_9ГЛР.КодЛесничества)='" + myLesn.Replace("'", "''") + "'));", pair.Value);
                        L_program.CFRXLOut(mdlПараметры.myWS, strSQL, 24, pair.Key);

                    }

                    //Сохраняем результирующий файл Excel с именем лесничества
                    strFileNameForm = Conversions.ToString(Directory.GetCurrentDirectory() + @"\Выходные_документы\" + strDateXLSX + @"\ФГИС_09-ГЛР_" + L_program.Кавычки(strNameLesn) + "_" + My.MyProject.Forms.frmMain.cmbox_ПериодОтчета.Text + ".xlsx");
                    //При наличии одноименного файла - удаляем его
                    if (Operators.CompareString(FileSystem.Dir(strFileNameForm, FileAttribute.Normal), "", false) != 0)
                    {
                        FileSystem.Kill(strFileNameForm);
                    }
                    // In this branch there is no path length check, so the save is attempted
                    // whatever the length.
                    mdlПараметры.myWB.SaveAs(strFileNameForm);
                    //Закрываем книгу
                    mdlПараметры.myWB.close();
                    mdlПараметры.myWS = null;
                    mdlПараметры.myWB = null;
                    My.MyProject.Forms.L_Выполнение_ПБ.Close();
                }

                //Закрываем фоновый Excel
                objExcel.quit();
                objExcel = null;
                L_program.KillEXCEL_V(true);

                objCmdSelect.Close();

                // The folder name in the message is rebuilt from the current date in the same
                // year_month_day form, without zero padding, as strDateXLSX.
                Interaction.MsgBox("Файлы сохранены в папку " + Directory.GetCurrentDirectory() + @"\Выходные_документы\" + Conversions.ToString(DateAndTime.Year(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Month(DateAndTime.Now)) + "_" + Conversions.ToString(DateAndTime.Day(DateAndTime.Now)));
            }
            catch (Exception exception)
            {
                // On any exception the connection is closed, the message text is shown, and
                // L_program.KillEXCEL_V(true) is called; workbooks that are open and the progress
                // window are left as they are.
                ProjectData.SetProjectError(exception);
                objCmdSelect.Close();
                Interaction.MsgBox(exception.Message);
                L_program.KillEXCEL_V(true);
                ProjectData.ClearProjectError();
            }
        }

    }
}
