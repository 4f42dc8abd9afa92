// Stands in for Microsoft Excel's automation library (Microsoft.Office.Interop.Excel): in-memory workbooks with only
// the members the project calls. There is one running instance; it shows no windows.
// A workbook or template file is plain UTF-8 text holding the cells of each sheet:
//   a line "[name]" starts a sheet;
//   each cell holding a value follows as a line "address<TAB>value" (e.g. "B3<TAB>{Name}"),
//   a cell with a hyperlink as "address<TAB>value<TAB>#sub address" (e.g. "A4<TAB>2 tasks<TAB>#'Late'!A1").
// Line breaks in a value are written "\r" and "\n". Values are read back as text; formatting (bold, column widths) is kept in memory only.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPasteType
    {
        xlPasteAll
    }

    public enum XlPasteSpecialOperation
    {
        xlPasteSpecialOperationNone
    }

    public interface _Application
    {
        bool Visible { get; set; }
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        void Save(object Filename);
    }

    public interface Application : _Application
    {
    }

    public class ApplicationClass : Application
    {
        private Workbooks workbooks;
        // the cells last copied, by their offset from the copied range's top left cell
        internal Dictionary<(int, int), Cell> clipboard = new Dictionary<(int, int), Cell>();

        public ApplicationClass()
        {
            workbooks = new Workbooks(this);
        }

        public bool Visible { get; set; }

        public Workbooks Workbooks
        {
            get { return workbooks; }
        }

        /// <summary>
        /// The workbook opened last, null when none is open.
        /// </summary>
        public Workbook ActiveWorkbook
        {
            get { return workbooks.Count == 0 ? null : workbooks[workbooks.Count]; }
        }

        /// <summary>
        /// Writes the active workbook to the file.
        /// </summary>
        public void Save(object Filename)
        {
            ActiveWorkbook.Write((string)Filename);
        }
    }

    public class Workbooks : ItemList<Workbook>
    {
        private ApplicationClass app;

        internal Workbooks(ApplicationClass app) : base(new List<Workbook>())
        {
            this.app = app;
        }

        public Workbook Open(string Filename)
        {
            Workbook book = new Workbook(app, Path.GetFullPath(Filename));
            items.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        internal ApplicationClass app;
        private string path;
        internal List<Worksheet> sheets = new List<Worksheet>();
        internal Worksheet active;

        internal Workbook(ApplicationClass app, string path)
        {
            this.app = app;
            this.path = path;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    sheets.Add(new Worksheet(this, line.Substring(1, line.Length - 2)));
                }
                else if (parts.Length > 1)
                {
                    int column = parts[0].TakeWhile(char.IsLetter).Aggregate(0, (n, c) => n * 26 + char.ToUpper(c) - 'A' + 1);
                    int row = int.Parse(parts[0].Substring(parts[0].TakeWhile(char.IsLetter).Count()));
                    sheets.Last().cells[(row, column)] = new Cell { value = parts[1], link = parts.Length > 2 ? parts[2].Substring(1) : null };
                }
            }
            active = sheets.FirstOrDefault();
        }

        public string Name
        {
            get { return Path.GetFileName(path); }
        }

        public string FullName
        {
            get { return path; }
        }

        public Sheets Sheets
        {
            get { return new Sheets(this); }
        }

        public Sheets Worksheets
        {
            get { return new Sheets(this); }
        }

        public object ActiveSheet
        {
            get { return active; }
        }

        public void SaveCopyAs(object Filename)
        {
            Write((string)Filename);
        }

        public void Close(object SaveChanges)
        {
            if (true.Equals(SaveChanges))
            {
                Write(path);
            }
            app.Workbooks.items.Remove(this);
        }

        internal void Write(string file)
        {
            List<string> lines = new List<string>();
            foreach (Worksheet sheet in sheets)
            {
                lines.Add("[" + sheet.Name + "]");
                lines.AddRange(sheet.cells.Where(c => c.Value.value != null).OrderBy(c => c.Key)
                    .Select(c => Address(c.Key.Item1, c.Key.Item2) + "\t" + c.Value.ToString().Replace("\r", "\\r").Replace("\n", "\\n") + (c.Value.link == null ? "" : "\t#" + c.Value.link)));
            }
            File.WriteAllLines(file, lines);
        }

        private static string Address(int row, int column)
        {
            string letters = "";
            for (; column > 0; column = (column - 1) / 26)
            {
                letters = (char)('A' + (column - 1) % 26) + letters;
            }
            return letters + row;
        }
    }

    /// <summary>
    /// As Excel's, enumerates its sheets untyped.
    /// </summary>
    public class Sheets : IEnumerable
    {
        private Workbook book;
        private List<Worksheet> items;

        internal Sheets(Workbook book)
        {
            this.book = book;
            items = book.sheets;
        }

        public IEnumerator GetEnumerator()
        {
            return items.ToList().GetEnumerator();
        }

        /// <summary>
        /// The sheet of that name or one-based position.
        /// </summary>
        public object this[object Index]
        {
            // Sheet names are matched case-sensitively here, unlike Excel, which finds "Sheet1" by
            // "sheet1"; a missing name throws from First.
            get { return Index is int ? items[(int)Index - 1] : items.First(s => s.Name == (string)Index); }
        }

        /// <summary>
        /// A new sheet before the active one, which it becomes.
        /// </summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            // Before, After, Count and Type are ignored, so this always adds one sheet before the
            // active sheet. Excel places it by Before or After and adds Count sheets.
            int n = items.Count + 1;
            while (items.Any(s => s.Name == "Sheet" + n))
            {
                n++;
            }
            Worksheet sheet = new Worksheet(book, "Sheet" + n);
            items.Insert(book.active == null ? 0 : items.IndexOf(book.active), sheet);
            book.active = sheet;
            return sheet;
        }
    }

    internal class Cell
    {
        internal object value;
        internal string link;
        internal Font font = new Font();

        public override string ToString()
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        internal Workbook book;
        internal Dictionary<(int, int), Cell> cells = new Dictionary<(int, int), Cell>();

        internal Worksheet(Workbook book, string name)
        {
            this.book = book;
            Name = name;
        }

        public string Name { get; set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, MaxRows, MaxColumns); }
        }

        /// <summary>
        /// From the first to the last row and column holding a value.
        /// </summary>
        public Range UsedRange
        {
            get
            {
                var used = cells.Where(c => c.Value.value != null).Select(c => c.Key).ToList();
                return used.Count == 0 ? new Range(this, 1, 1, 1, 1)
                    : new Range(this, used.Min(k => k.Item1), used.Min(k => k.Item2), used.Max(k => k.Item1), used.Max(k => k.Item2));
            }
        }

        internal Cell CellAt(int row, int column)
        {
            Cell cell;
            if (!cells.TryGetValue((row, column), out cell))
            {
                cell = cells[(row, column)] = new Cell();
            }
            return cell;
        }

        public void Activate()
        {
            book.active = this;
        }

        public void Select(object Replace)
        {
            book.active = this;
        }
    }

    /// <summary>
    /// The cells from (row1, column1) to (row2, column2) of a sheet; single cell members read its top left cell.
    /// </summary>
    public class Range : IEnumerable
    {
        private Worksheet sheet;
        private int row1;
        private int column1;
        private int row2;
        private int column2;

        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2)
        {
            this.sheet = sheet;
            this.row1 = row1;
            this.column1 = column1;
            this.row2 = row2;
            this.column2 = column2;
        }

        public object Value2
        {
            // Reads only the top left cell, even for a range of many cells. Excel returns a
            // two-dimensional array for such a range.
            get { return First.value; }
            set { First.value = "".Equals(value) ? null : value; }
        }

        public int Row
        {
            get { return row1; }
        }

        public int Column
        {
            get { return column1; }
        }

        public Font Font
        {
            get { return First.font; }
        }

        internal Cell First
        {
            get { return sheet.CellAt(row1, column1); }
        }

        public Range EntireRow
        {
            get { return new Range(sheet, row1, 1, row2, Worksheet.MaxColumns); }
        }

        public Range EntireColumn
        {
            get { return new Range(sheet, 1, column1, Worksheet.MaxRows, column2); }
        }

        public Range Cells
        {
            get { return this; }
        }

        /// <summary>
        /// The cell at a one-based row and column from this range's top left cell.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return new Range(sheet, row1 + (int)RowIndex - 1, column1 + (int)ColumnIndex - 1, row1 + (int)RowIndex - 1, column1 + (int)ColumnIndex - 1); }
        }

        public RangeOffset Offset
        {
            get { return new RangeOffset(sheet, row1, column1, row2, column2); }
        }

        public Hyperlinks Hyperlinks
        {
            get { return new Hyperlinks(); }
        }

        /// <summary>
        /// Column widths are not kept.
        /// </summary>
        public void AutoFit()
        {
        }

        public void Select()
        {
            sheet.Activate();
        }

        /// <summary>
        /// Copies the cells to the application's clipboard.
        /// </summary>
        public void Copy(object Destination)
        {
            // Destination is ignored, so this always fills the clipboard. Excel copies straight
            // into Destination when one is given.
            sheet.book.app.clipboard = sheet.cells.Where(c => Contains(c.Key))
                .ToDictionary(c => (c.Key.Item1 - row1, c.Key.Item2 - column1), c => new Cell { value = c.Value.value, link = c.Value.link, font = c.Value.font });
        }

        /// <summary>
        /// Replaces the cells from this range's top left cell on by the clipboard's.
        /// </summary>
        public void PasteSpecial(XlPasteType Paste, XlPasteSpecialOperation Operation, object SkipBlanks, object Transpose)
        {
            // Paste, Operation, SkipBlanks and Transpose are ignored. Blank clipboard cells still
            // clear the target cells, unlike Excel with SkipBlanks true.
            var clipboard = sheet.book.app.clipboard;
            int rows = clipboard.Keys.Select(k => k.Item1 + 1).DefaultIfEmpty(0).Max();
            int columns = clipboard.Keys.Select(k => k.Item2 + 1).DefaultIfEmpty(0).Max();
            foreach (var key in sheet.cells.Keys.Where(k => k.Item1 >= row1 && k.Item1 < row1 + rows && k.Item2 >= column1 && k.Item2 < column1 + columns).ToList())
            {
                sheet.cells.Remove(key);
            }
            foreach (var c in clipboard)
            {
                sheet.cells[(row1 + c.Key.Item1, column1 + c.Key.Item2)] = new Cell { value = c.Value.value, link = c.Value.link, font = c.Value.font };
            }
        }

        /// <summary>
        /// Removes the cells, moving those below up.
        /// </summary>
        public void Delete(object Shift)
        {
            // Shift is ignored, so cells always move up. Excel moves them left when asked, or
            // picks a direction from the range's shape.
            int height = row2 - row1 + 1;
            var moved = sheet.cells.Where(c => c.Key.Item2 >= column1 && c.Key.Item2 <= column2 && c.Key.Item1 >= row1).ToList();
            foreach (var c in moved)
            {
                sheet.cells.Remove(c.Key);
            }
            foreach (var c in moved.Where(c => c.Key.Item1 > row2))
            {
                sheet.cells[(c.Key.Item1 - height, c.Key.Item2)] = c.Value;
            }
        }

        private bool Contains((int, int) key)
        {
            return key.Item1 >= row1 && key.Item1 <= row2 && key.Item2 >= column1 && key.Item2 <= column2;
        }

        /// <summary>
        /// Each cell, row by row; cells beyond the sheet's last used row and column are empty and left out.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            var used = sheet.cells.Keys.ToList();
            // Excel yields every cell of the range. Here enumeration stops at the sheet's last
            // keyed row and column, so Cells gives no empty tail.
            int lastRow = System.Math.Min(row2, used.Select(k => k.Item1).DefaultIfEmpty(row1).Max());
            int lastColumn = System.Math.Min(column2, used.Select(k => k.Item2).DefaultIfEmpty(column1).Max());
            List<Range> all = new List<Range>();
            for (int r = row1; r <= lastRow; r++)
            {
                for (int c = column1; c <= lastColumn; c++)
                {
                    all.Add(new Range(sheet, r, c, r, c));
                }
            }
            return all.GetEnumerator();
        }
    }

    /// <summary>
    /// Range.Offset[rows, columns]: the range moved by that many rows and columns.
    /// </summary>
    public class RangeOffset
    {
        private Worksheet sheet;
        private int row1;
        private int column1;
        private int row2;
        private int column2;

        internal RangeOffset(Worksheet sheet, int row1, int column1, int row2, int column2)
        {
            this.sheet = sheet;
            this.row1 = row1;
            this.column1 = column1;
            this.row2 = row2;
            this.column2 = column2;
        }

        public Range this[object RowOffset, object ColumnOffset]
        {
            get { return new Range(sheet, row1 + (int)RowOffset, column1 + (int)ColumnOffset, row2 + (int)RowOffset, column2 + (int)ColumnOffset); }
        }
    }

    public class Font
    {
        public bool Bold { get; set; }
    }

    public class Hyperlinks
    {
        /// <summary>
        /// Shows the text in the anchor cell and links it to the sub address (only links inside the workbook are used).
        /// </summary>
        public void Add(object Anchor, string Address, object SubAddress, object ScreenTip, object TextToDisplay)
        {
            Range cell = (Range)Anchor;
            cell.Value2 = TextToDisplay;
            cell.First.link = (string)SubAddress;
        }
    }
}
