namespace _0_ГЛР_ОИП_24;

using System;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

[StandardModule]
internal sealed class L_program
{
    public static OleDbDataReader rdr;     // общий для отчётов читатель запросов

    [STAThread]
    public static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(My.MyProject.Forms.frmMain);
    }

    // Создаёт папку Выходные_документы\<год>_<месяц>_<день> в текущей директории
    public static void L_СозданиеПапки()
    {
        Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\Выходные_документы\\" +
            Conversions.ToString(DateAndTime.Year(DateAndTime.Now)) + "_" +
            Conversions.ToString(DateAndTime.Month(DateAndTime.Now)) + "_" +
            Conversions.ToString(DateAndTime.Day(DateAndTime.Now)));
    }

    // Выводит результат запроса на лист: строку i результата в строку iRow + i, поле j в колонку
    // iCol + j. Запрос идёт через своё подключение, L_program.rdr остаётся как был.
    public static void CFRXLOut(object myWS, string strSQL, int iRow, int iCol)
    {
        dynamic ws = myWS;
        OleDbConnection cnBD = new OleDbConnection();
        cnBD.ConnectionString = string.Format(mdlПараметры.strConnBD, mdlПараметры.strBD);
        cnBD.Open();
        try
        {
            OleDbDataReader dr = new OleDbCommand(strSQL, cnBD).ExecuteReader();
            for (int i = 0; dr.Read(); i++)
            {
                for (int j = 0; j < dr.FieldCount; j++)
                {
                    ws.cells[iRow + i, iCol + j].value = dr[j];
                }
            }
            dr.Close();
        }
        finally
        {
            cnBD.Close();
        }
    }

    // Убирает двойные кавычки из наименования, чтобы оно могло стоять в имени файла
    public static string Кавычки(string strName)
    {
        return strName.Replace("\"", "");
    }

    // Завершает процессы Excel, оставшиеся после автоматизации: при blnСкрытые - только те, что без окна
    public static void KillEXCEL_V(bool blnСкрытые)
    {
        foreach (Process p in Process.GetProcessesByName("EXCEL"))
        {
            if (!blnСкрытые || p.MainWindowHandle == IntPtr.Zero)
            {
                p.Kill();
            }
        }
    }
}
