// Stand-in for Excel automation: Interaction.CreateObject("Excel.Application") makes this class
// where there is no COM. It has only the members the reports call, spelt as they call them, and
// hands on to ClosedXML to open a template and save the workbook that was filled.
namespace _0_ГЛР_ОИП_24.Excel;

using System;
using System.Dynamic;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

[ProgId("Excel.Application")]
public sealed class Application
{
    public Application()
    {
        Workbooks = new Workbooks(this);
    }

    public Workbooks Workbooks { get; }

    public Workbook ActiveWorkbook { get; internal set; }

    public void quit()
    {
        ActiveWorkbook = null;
    }
}

public sealed class Workbooks
{
    private readonly Application application;

    internal Workbooks(Application application)
    {
        this.application = application;
    }

    public Workbook Open(string Filename)
    {
        application.ActiveWorkbook = new Workbook(new XLWorkbook(Filename));
        return application.ActiveWorkbook;
    }
}

// A DynamicObject, so that wb.Sheets[name] through dynamic reaches the indexer that gives a sheet.
public sealed class Workbook : DynamicObject
{
    private readonly XLWorkbook book;

    internal Workbook(XLWorkbook book)
    {
        this.book = book;
    }

    public Worksheet this[string name] => new Worksheet(book.Worksheet(name));

    public override bool TryGetMember(GetMemberBinder binder, out object result)
    {
        result = this;
        return binder.Name == "Sheets";
    }

    public void SaveAs(string Filename)
    {
        book.SaveAs(Filename);
    }

    public void close(bool SaveChanges = false)
    {
        if (SaveChanges)
        {
            book.Save();
        }
        book.Dispose();
    }
}

public sealed class Worksheet
{
    private readonly IXLWorksheet sheet;

    internal Worksheet(IXLWorksheet sheet)
    {
        this.sheet = sheet;
    }

    public Range cells => new Range(sheet, null);

    public void select()
    {
        sheet.Select();
    }
}

public sealed class Range
{
    private readonly IXLWorksheet sheet;
    private readonly IXLCell cell;

    internal Range(IXLWorksheet sheet, IXLCell cell)
    {
        this.sheet = sheet;
        this.cell = cell;
    }

    public Range this[int row, int column] => new Range(sheet, sheet.Cell(row, column));

    // A Null value leaves the cell empty.
    public object value
    {
        set => cell.Value = value is DBNull ? Blank.Value : XLCellValue.FromObject(value);
    }
}
