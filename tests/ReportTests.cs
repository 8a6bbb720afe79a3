/*
 * The tests check the saved workbooks with ClosedXML: file names, header cells and summed columns.
 * Run builds a fresh folder for each test, with a database seeded from schema.sql plus Rows and a
 * copy of the templates. It clicks a report button on an STA thread while a timer collects the
 * text of every message box. Saved lists what landed in today's output folder, and Column reads a
 * vertical run of cells.
 */
namespace _0_ГЛР_ОИП_24.Tests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ClosedXML.Excel;
using Mono.Data.Sqlite;
using Xunit;

// Each test runs the program as a user does: the main window's fields and buttons, with a database
// made from БД/schema.sql and the templates in a folder of the test's own as the current directory.
public class ReportTests
{
    /// <summary>
    /// Region 01 has districts 1 and 2 with data and district 3 with none. Region 02's district 7
    /// carries large values that must never show up in 01's sums. Region 03's two names are
    /// identical through their first 40 characters. The quotes in district 2's name must vanish
    /// from its file name. Activity 2 has the flag 0 and values of 99 that must appear nowhere.
    /// </summary>
    private const string Rows =
        "INSERT INTO Словарь_СубъектовРФ VALUES ('01', 'Республика Адыгея'), ('02', 'Другой субъект');" +
        "INSERT INTO Словарь_Лесничеств VALUES ('01', '1', 'Майкопское'), ('01', '2', 'Гиагинское \"Лес\"'), ('01', '3', 'Без данных'), ('02', '7', 'Чужое'), ('03', '31', 'Лесничество Государственного учреждения Северное'), ('03', '32', 'Лесничество Государственного учреждения Южное');" +
        "INSERT INTO Данные_9ГЛР (КодСубъектаРФ, КодЛесничества, КодВидПраваПользования, Древесина, Охота) VALUES " +
        "('01', '1', '1', 10, 1), ('01', '1', '1', 5, 2), ('01', '1', '2', 7, 3), ('01', '1', '4', 1, 4), ('01', '1', '5', 2, 5), ('01', '1', '6', 100, 6), ('01', '2', '3', 9, 9), ('02', '7', '1', 50, 50), ('03', '31', '1', 1, 1), ('03', '32', '1', 2, 2);" +
        "INSERT INTO Сп_ВидыМероприятий_15 VALUES ('1', 'Рубки ухода', 1), ('2', 'Не выводится', 0), ('3', 'Посадки', 1);" +
        "INSERT INTO Данные_15ГЛР VALUES ('01', '1', '1', 10, 8, 2), ('01', '1', '1', 1, 1, 1), ('01', '1', '2', 99, 99, 99), ('01', '1', '3', 5, 4, 1), ('01', '2', '3', 7, 6, 5), ('02', '7', '1', 50, 50, 50);";

    /// <summary>
    /// No zero padding (for example 2024_3_5), the same shape L_program.L_СозданиеПапки gives the
    /// folder, since both read the current date.
    /// </summary>
    private static readonly string Day = DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day;

    [Fact]
    public void Form9_OneDistrict_SavesHeaderAndSumsByRightOfUse()
    {
        var (dir, messages) = Run(9, "01", "1");

        // The file name is the form prefix, the district name and the period "2024" typed into the
        // combo box.
        Assert.Equal(new[] { "ФГИС_09-ГЛР_Майкопское_2024.xlsx" }, Saved(dir));
        // Form 9 ends with exactly one message, the folder notice; form 15's test expects none at
        // all.
        Assert.StartsWith("Файлы сохранены в папку", messages.Single());
        using var book = new XLWorkbook(Path.Combine(dir, "Выходные_документы", Day, "ФГИС_09-ГЛР_Майкопское_2024.xlsx"));
        var ws = book.Worksheet("9-ГЛР");
        // The region name goes to row 13, the district name to row 15 and again to row 19 column
        // 1, and the period to row 10.
        Assert.Equal("Республика Адыгея", ws.Cell(13, 9).GetString());
        Assert.Equal("Майкопское", ws.Cell(15, 9).GetString());
        Assert.Equal("Майкопское", ws.Cell(19, 1).GetString());
        Assert.Equal("2024", ws.Cell(10, 9).GetString());
        // Древесина in column 3, Охота in column 15: codes 1, 2, 3 in rows 20-22, 4 and 5 in row 23, all in row 24
        Assert.Equal(new[] { "15", "7", "", "3", "125" }, Column(ws, 3, 20, 5));
        // Code 6 counts only in the total row: 10+5+7+1+2+100 = 125 and 1+2+3+4+5+6 = 21. Row 22
        // is empty because district 1 has no code 3 row.
        Assert.Equal(new[] { "3", "3", "", "9", "21" }, Column(ws, 15, 20, 5));
        Assert.Equal("", ws.Cell(20, 2).GetString());
    }

    [Fact]
    public void Form15_OneDistrict_SavesHeaderAndSumsByActivity()
    {
        var (dir, messages) = Run(15, "01", "1");

        Assert.Empty(messages);
        Assert.Equal(new[] { "ФГИС_15_ГЛР_Майкопское_2024.xlsx" }, Saved(dir));
        using var book = new XLWorkbook(Path.Combine(dir, "Выходные_документы", Day, "ФГИС_15_ГЛР_Майкопское_2024.xlsx"));
        var ws = book.Worksheet("15-ГЛР");
        Assert.Equal("Республика Адыгея", ws.Cell(12, 5).GetString());
        Assert.Equal("Майкопское", ws.Cell(14, 5).GetString());
        Assert.Equal("2024", ws.Cell(9, 7).GetString());
        // activities 1 and 3 (Выход <> 0) in rows 20 and 21; activity 2 is left out
        Assert.Equal(new[] { "11", "5", "" }, Column(ws, 10, 20, 3));
        Assert.Equal(new[] { "9", "4", "" }, Column(ws, 12, 20, 3));
        Assert.Equal(new[] { "3", "1", "" }, Column(ws, 15, 20, 3));
    }

    [Theory]
    [InlineData(9, "ФГИС_09-ГЛР_", "9-ГЛР", 15, 9, 3, 22)]
    [InlineData(15, "ФГИС_15_ГЛР_", "15-ГЛР", 14, 5, 10, 21)]
    public void EveryDistrict_SavesOneWorkbookPerDistrictWithData(int form, string prefix, string sheet, int nameRow, int nameColumn, int column, int rowWithData)
    {
        var (dir, _) = Run(form, "01", "*");

        // District 3 has no data rows and gets no file, and region 02 is not touched. Ordinal
        // order puts Г before М.
        Assert.Equal(new[] { prefix + "Гиагинское Лес_2024.xlsx", prefix + "Майкопское_2024.xlsx" }, Saved(dir));
        using var book = new XLWorkbook(Path.Combine(dir, "Выходные_документы", Day, prefix + "Гиагинское Лес_2024.xlsx"));
        var ws = book.Worksheet(sheet);
        Assert.Equal("Гиагинское \"Лес\"", ws.Cell(nameRow, nameColumn).GetString());
        // this district's own sum, and nothing carried over from Майкопское in row 20
        Assert.NotEqual("", ws.Cell(rowWithData, column).GetString());
        // District 2's figures sit in row 22 for form 9 (Древесина 9) and row 21 for form 15 (7),
        // so row 20 must stay blank.
        Assert.Equal("", ws.Cell(20, column).GetString());
    }

    [Fact]
    public void Form9_EveryDistrict_NamesSharingTheirBeginning_SaveAFileEach()
    {
        var (dir, _) = Run(9, "03", "*");

        // Two files are expected, so the two districts are kept apart even though their names
        // differ only after character 40.
        Assert.Equal(new[] { "ФГИС_09-ГЛР_Лесничество Государственного учреждения Северное_2024.xlsx", "ФГИС_09-ГЛР_Лесничество Государственного учреждения Южное_2024.xlsx" }, Saved(dir));
    }

    [Theory]
    [InlineData(9)]
    [InlineData(15)]
    public void EmptyDistrict_ShowsMessageAndSavesNothing(int form)
    {
        var (dir, messages) = Run(form, "01", "");

        // An empty district code gives exactly this one warning and no output folder.
        Assert.Equal(new[] { "Не указан субъект или лесничество для формирования отчёта!!!" }, messages);
        Assert.Empty(Saved(dir));
    }

    [Theory]
    [InlineData(9, "09-ГЛР_шаблон.xlsx")]
    [InlineData(15, "15-ГЛР_шаблон.xlsx")]
    public void MissingTemplate_ShowsMessageAndSavesNothing(int form, string template)
    {
        var (dir, messages) = Run(form, "01", "1", template);

        // The template named in the data row is left out of the copied Шаблоны folder.
        Assert.Equal(new[] { "В текущей директории не найден файл шаблона " + template }, messages);
        Assert.Empty(Saved(dir));
    }

    [Theory]
    [InlineData(9)]
    [InlineData(15)]
    public void EveryDistrict_PathOver218Characters_ShowsMessageForEachAndSavesNothing(int form)
    {
        // A suffix of 200 characters on the folder name pushes the output path past 218
        // characters.
        var (dir, messages) = Run(form, "01", "*", folderSuffix: new string('x', 200));

        // One warning for each district with data, 1 and 2; only this text is counted, so other
        // messages are not ruled out.
        Assert.Equal(2, messages.Count(m => m == "Очень длинный путь установки программы!!! Отчёт не может быть сохранён!!!"));
        Assert.Empty(Saved(dir));
    }

    /// <summary>
    /// GetString returns "" for an empty cell, which is how the expected arrays mark a missing sum.
    /// </summary>
    private static string[] Column(IXLWorksheet ws, int column, int firstRow, int count) =>
        Enumerable.Range(firstRow, count).Select(row => ws.Cell(row, column).GetString()).ToArray();

    private static string[] Saved(string dir)
    {
        string folder = Path.Combine(dir, "Выходные_документы", Day);
        // Returns an empty array when the dated folder was never created, and sorts ordinally so
        // expected arrays can be written in a fixed order.
        return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray() : new string[0];
    }

    // Makes the test's folder, fills the main window and clicks the form's button on a UI thread of
    // its own; message boxes are read and closed as they open.
    private static (string dir, List<string> messages) Run(int form, string region, string district, string withoutTemplate = null, string folderSuffix = "")
    {
        // The GUID gives each test a folder of its own, so no test sees another's database or
        // output.
        string dir = Path.Combine(Path.GetTempPath(), "glr-" + Guid.NewGuid().ToString("N") + folderSuffix);
        Directory.CreateDirectory(Path.Combine(dir, "БД"));
        string program = AppDomain.CurrentDomain.BaseDirectory;
        CopyFolder(Path.Combine(program, "Шаблоны"), Path.Combine(dir, "Шаблоны"), withoutTemplate);
        // The file gets the path mdlПараметры.strBD builds, БД\ГЛР.accdb under the current
        // directory, but is written by SQLite, which is what this program's OleDbConnection opens.
        using (var cn = new SqliteConnection("Data Source=" + Path.Combine(dir, "БД", "ГЛР.accdb")))
        {
            cn.Open();
            new SqliteCommand(File.ReadAllText(Path.Combine(program, "БД", "schema.sql")) + Rows, cn).ExecuteNonQuery();
        }
        var messages = new List<string>();
        Exception error = null;
        var thread = new Thread(() =>
        {
            try
            {
                // The database, the templates and the dated output folder are all resolved from
                // the current directory.
                Directory.SetCurrentDirectory(dir);
                // The timer ticks through the message loop, and a modal message box keeps that
                // loop running. So CloseMessageBoxes can read and close each box while the report
                // waits on it.
                using var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) => CloseMessageBoxes(messages);
                timer.Start();
                // The default instance is recreated once disposed, and Close below disposes it, so
                // each test starts with a new window.
                var main = My.MyProject.Forms.frmMain;
                // PerformClick raises Click only when the button can be selected, which requires
                // the form to be shown.
                main.Show();
                main.cmbox_ПериодОтчета.Text = "2024";
                main.txt_КодСубъектаРФ.Text = region;
                main.txt_КодЛесничества.Text = district;
                (form == 9 ? main.btn_Форма9 : main.btn_Форма15).PerformClick();
                main.Close();
            }
            catch (Exception ex)
            {
                // An exception here would otherwise be lost with the thread; it is kept and turned
                // into a failure after Join.
                error = ex;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        Assert.Null(error);
        return (dir, messages);
    }

    private static void CloseMessageBoxes(List<string> messages)
    {
        // ToList takes a copy first because closing a box changes Application.OpenForms during the
        // loop.
        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
        {
            // The text comes from the box's non-public msgbox_text field by reflection.
            messages.Add((string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
            box.Close();
        }
    }

    private static void CopyFolder(string from, string to, string except)
    {
        Directory.CreateDirectory(to);
        // The exclusion compares bare file names; a null except copies every template.
        foreach (string file in Directory.GetFiles(from).Where(f => Path.GetFileName(f) != except))
        {
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
    }
}
