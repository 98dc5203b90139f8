// Stand-in for Syncfusion.XlsIO (Excel files), written from this project's callers; it is not the vendor's
// code. These are the parts of the XlsIO interfaces the project calls; the classes beside them hand each call on
// to ClosedXML, which writes the .xlsx file.

using System;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// The Excel file format version.
    /// </summary>
    public enum ExcelVersion
    {
        /// <summary>
        /// Excel 2013 (.xlsx).
        /// </summary>
        Excel2013
    }

    /// <summary>
    /// The Excel application of an <see cref="ExcelEngine"/>.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Gets or sets the version of new workbooks.
        /// </summary>
        ExcelVersion DefaultVersion { get; set; }

        /// <summary>
        /// Gets the workbooks.
        /// </summary>
        IWorkbooks Workbooks { get; }
    }

    /// <summary>
    /// The workbooks of the application.
    /// </summary>
    public interface IWorkbooks
    {
        /// <summary>
        /// Creates a workbook with one worksheet of each name.
        /// </summary>
        /// <param name="names">The names of the worksheets.</param>
        /// <returns>The workbook.</returns>
        IWorkbook Create(string[] names);
    }

    /// <summary>
    /// A workbook.
    /// </summary>
    public interface IWorkbook
    {
        /// <summary>
        /// Gets or sets the author.
        /// </summary>
        string Author { get; set; }

        /// <summary>
        /// Gets the built-in document properties.
        /// </summary>
        IBuiltInDocumentProperties BuiltInDocumentProperties { get; }

        /// <summary>
        /// Gets the cell styles.
        /// </summary>
        IStyles Styles { get; }

        /// <summary>
        /// Gets the worksheets.
        /// </summary>
        IWorksheets Worksheets { get; }

        /// <summary>
        /// Saves the workbook as a file.
        /// </summary>
        /// <param name="fileName">The file to write.</param>
        void SaveAs(string fileName);

        /// <summary>
        /// Closes the workbook.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// The built-in document properties of a workbook.
    /// </summary>
    public interface IBuiltInDocumentProperties
    {
        /// <summary>
        /// Gets or sets the author.
        /// </summary>
        string Author { get; set; }

        /// <summary>
        /// Gets or sets the comments.
        /// </summary>
        string Comments { get; set; }

        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        string Company { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        DateTime CreationDate { get; set; }
    }

    /// <summary>
    /// The cell styles of a workbook.
    /// </summary>
    public interface IStyles
    {
        /// <summary>
        /// Adds a style.
        /// </summary>
        /// <param name="name">The name of the style.</param>
        /// <returns>The style.</returns>
        IStyle Add(string name);
    }

    /// <summary>
    /// A cell style.
    /// </summary>
    public interface IStyle
    {
        /// <summary>
        /// Gets the font.
        /// </summary>
        IFont Font { get; }
    }

    /// <summary>
    /// The font of a cell style.
    /// </summary>
    public interface IFont
    {
        /// <summary>
        /// Gets or sets a value indicating whether the font is bold.
        /// </summary>
        bool Bold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the font is italic.
        /// </summary>
        bool Italic { get; set; }
    }

    /// <summary>
    /// The worksheets of a workbook.
    /// </summary>
    public interface IWorksheets
    {
        /// <summary>
        /// Gets the number of worksheets.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Adds a worksheet.
        /// </summary>
        /// <param name="name">The name of the worksheet.</param>
        /// <returns>The worksheet.</returns>
        IWorksheet Create(string name);

        /// <summary>
        /// Removes a worksheet.
        /// </summary>
        /// <param name="name">The name of the worksheet.</param>
        void Remove(string name);
    }

    /// <summary>
    /// A worksheet.
    /// </summary>
    public interface IWorksheet
    {
        /// <summary>
        /// Gets the range of the whole worksheet; its indexer gives single cells.
        /// </summary>
        IRange Range { get; }

        /// <summary>
        /// Writes a value into a cell.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="iRow">The row (1-based).</param>
        /// <param name="iColumn">The column (1-based).</param>
        void SetValueRowCol(object value, int iRow, int iColumn);

        /// <summary>
        /// Fits the width of a column to its contents.
        /// </summary>
        /// <param name="iColumn">The column (1-based).</param>
        void AutofitColumn(int iColumn);
    }

    /// <summary>
    /// A range of cells.
    /// </summary>
    public interface IRange
    {
        /// <summary>
        /// Gets the cell at a row and column of the worksheet.
        /// </summary>
        /// <param name="row">The row (1-based).</param>
        /// <param name="column">The column (1-based).</param>
        /// <returns>The cell.</returns>
        IRange this[int row, int column] { get; }

        /// <summary>
        /// Gets or sets the style of the cells.
        /// </summary>
        IStyle CellStyle { get; set; }
    }
}
