// Stand-in for Syncfusion.XlsIO (Excel files), written from this project's callers; it is not the vendor's
// code. Each call is handed on to ClosedXML, which writes a real .xlsx file:
// - A workbook is an XLWorkbook, a worksheet an IXLWorksheet; the author, comments, company and creation date
//   are the workbook's document properties.
// - XlsIO's named styles have no ClosedXML counterpart: a style keeps its font settings and a cell given the
//   style takes them on (bold, italic) when it is given it.
// - SetValueRowCol writes numbers as numbers, bool as bool, DateTime and TimeSpan as dates and times, enums by
//   name, null as a blank cell and anything else as its text; NaN and infinite numbers, which a cell cannot
//   hold, as the error #NUM!.
// - ExcelVersion is only kept: ClosedXML writes one (.xlsx) format.

using System;
using System.Collections.Generic;
using System.Globalization;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// The entry point: gives the Excel application and closes its workbooks when disposed.
    /// </summary>
    public class ExcelEngine : IDisposable
    {
        private readonly ExcelApplication application = new ExcelApplication();

        /// <summary>
        /// Gets the Excel application.
        /// </summary>
        public IApplication Excel
        {
            get { return this.application; }
        }

        /// <summary>
        /// Closes the workbooks that are still open.
        /// </summary>
        public void Dispose()
        {
            this.application.CloseAll();
        }
    }

    /// <summary>
    /// The application and its collection of workbooks.
    /// </summary>
    internal sealed class ExcelApplication : IApplication, IWorkbooks
    {
        private readonly List<Workbook> workbooks = new List<Workbook>();

        public ExcelVersion DefaultVersion { get; set; }

        public IWorkbooks Workbooks
        {
            get { return this; }
        }

        public IWorkbook Create(string[] names)
        {
            var workbook = new Workbook(new XLWorkbook());
            foreach (string name in names)
            {
                workbook.Worksheets.Create(name);
            }

            this.workbooks.Add(workbook);
            return workbook;
        }

        public void CloseAll()
        {
            foreach (Workbook workbook in this.workbooks)
            {
                workbook.Close();
            }

            this.workbooks.Clear();
        }
    }

    /// <summary>
    /// A workbook: an XLWorkbook, its document properties, styles and worksheets.
    /// </summary>
    internal sealed class Workbook : IWorkbook, IBuiltInDocumentProperties, IStyles, IWorksheets
    {
        private readonly XLWorkbook workbook;
        private readonly Dictionary<string, Style> styles = new Dictionary<string, Style>();
        private bool closed;

        public Workbook(XLWorkbook workbook)
        {
            this.workbook = workbook;
        }

        public string Author
        {
            get { return this.workbook.Properties.Author; }
            set { this.workbook.Properties.Author = value; }
        }

        public string Comments
        {
            get { return this.workbook.Properties.Comments; }
            set { this.workbook.Properties.Comments = value; }
        }

        public string Company
        {
            get { return this.workbook.Properties.Company; }
            set { this.workbook.Properties.Company = value; }
        }

        public DateTime CreationDate
        {
            get { return this.workbook.Properties.Created; }
            set { this.workbook.Properties.Created = value; }
        }

        public IBuiltInDocumentProperties BuiltInDocumentProperties
        {
            get { return this; }
        }

        public IStyles Styles
        {
            get { return this; }
        }

        public IWorksheets Worksheets
        {
            get { return this; }
        }

        public int Count
        {
            get { return this.workbook.Worksheets.Count; }
        }

        public IStyle Add(string name)
        {
            var style = new Style();
            this.styles.Add(name, style);
            return style;
        }

        public IWorksheet Create(string name)
        {
            return new Worksheet(this.workbook.AddWorksheet(name));
        }

        public void Remove(string name)
        {
            this.workbook.Worksheets.Delete(name);
        }

        public void SaveAs(string fileName)
        {
            this.workbook.SaveAs(fileName);
        }

        public void Close()
        {
            if (!this.closed)
            {
                this.closed = true;
                this.workbook.Dispose();
            }
        }
    }

    /// <summary>
    /// A cell style: its font settings.
    /// </summary>
    internal sealed class Style : IStyle, IFont
    {
        public IFont Font
        {
            get { return this; }
        }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        /// <summary>
        /// Gives the font settings to the cells of a range.
        /// </summary>
        public void ApplyTo(IXLRange range)
        {
            range.Style.Font.Bold = this.Bold;
            range.Style.Font.Italic = this.Italic;
        }
    }

    /// <summary>
    /// A worksheet: an IXLWorksheet and the styles its cells were given.
    /// </summary>
    internal sealed class Worksheet : IWorksheet
    {
        private readonly IXLWorksheet worksheet;

        public Worksheet(IXLWorksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public IRange Range
        {
            get { return new Range(this, this.worksheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber)); }
        }

        /// <summary>
        /// Gets the styles given to ranges, by range address.
        /// </summary>
        public Dictionary<string, Style> CellStyles { get; } = new Dictionary<string, Style>();

        public IXLWorksheet Sheet
        {
            get { return this.worksheet; }
        }

        public void SetValueRowCol(object value, int iRow, int iColumn)
        {
            this.worksheet.Cell(iRow, iColumn).Value = ToCellValue(value);
        }

        public void AutofitColumn(int iColumn)
        {
            this.worksheet.Column(iColumn).AdjustToContents();
        }

        private static XLCellValue ToCellValue(object value)
        {
            switch (value)
            {
                case null:
                    return Blank.Value;
                case string text:
                    return text;
                case bool flag:
                    return flag;
                case DateTime dateTime:
                    return dateTime;
                case TimeSpan timeSpan:
                    return timeSpan;
                case Enum enumValue:
                    return enumValue.ToString();
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                case ulong _:
                case float _:
                case double _:
                case decimal _:
                    double number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    if (double.IsNaN(number) || double.IsInfinity(number))
                    {
                        return XLError.NumberInvalid;
                    }

                    return number;
                default:
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// A range of cells of a worksheet.
    /// </summary>
    internal sealed class Range : IRange
    {
        private readonly Worksheet worksheet;
        private readonly IXLRange range;

        public Range(Worksheet worksheet, IXLRange range)
        {
            this.worksheet = worksheet;
            this.range = range;
        }

        public IRange this[int row, int column]
        {
            get { return new Range(this.worksheet, this.worksheet.Sheet.Cell(row, column).AsRange()); }
        }

        public IStyle CellStyle
        {
            get
            {
                // A range that was never given a style gives null here, unlike XlsIO, whose ranges
                // always give a style. Styles are looked up by the exact address string, so a
                // single cell inside a larger styled range also gives null.
                this.worksheet.CellStyles.TryGetValue(this.range.RangeAddress.ToString(), out Style style);
                return style;
            }

            set
            {
                var style = (Style)value;
                this.worksheet.CellStyles[this.range.RangeAddress.ToString()] = style;
                style.ApplyTo(this.range);
            }
        }
    }
}
