// Stands in for Microsoft Word's automation library (Microsoft.Office.Interop.Word): in-memory documents with only
// the members the project calls. There is one running instance; it shows no windows.
// A document or template file is plain UTF-8 text, one line per block:
//   a paragraph is a line of text; in it a field is written "{code}", e.g. "{ MERGEFIELD Name }",
//   and a hyperlink to a bookmark "[text](#bookmark)";
//   a table row is a line "|cell|cell|...|", a cell holding text, fields and hyperlinks as a paragraph does;
//   consecutive rows make one table; line breaks within a paragraph or cell are written "\r" and "\n";
//   a page break is a line holding only a form feed;
//   a bookmark is a line "#name" just before the paragraph or table it marks.
// Formatting is not written: table formats are not kept, bold text only in memory.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public enum WdGoToItem
    {
        wdGoToPage
    }

    public enum WdGoToDirection
    {
        wdGoToLast
    }

    public enum WdUnits
    {
        wdStory
    }

    public enum WdBreakType
    {
        wdPageBreak
    }

    public enum WdAutoFitBehavior
    {
        wdAutoFitWindow
    }

    public enum WdTableFormat
    {
        wdTableFormatElegant,
        wdTableFormatProfessional,
        wdTableFormatWeb1
    }

    public interface _Application
    {
        bool Visible { get; set; }
        Documents Documents { get; }
        Window ActiveWindow { get; }
        Selection Selection { get; }
    }

    public interface Application : _Application
    {
    }

    public class ApplicationClass : Application
    {
        private Documents documents = new Documents(new List<Document>());

        public bool Visible { get; set; }

        public Documents Documents
        {
            get { return documents; }
        }

        /// <summary>
        /// The window of the document opened last, null when none is open.
        /// </summary>
        public Window ActiveWindow
        {
            get { return documents.Count == 0 ? null : documents[documents.Count].ActiveWindow; }
        }

        public Selection Selection
        {
            get { return ActiveWindow.Selection; }
        }
    }

    public class Documents : ItemList<Document>
    {
        internal Documents(List<Document> items) : base(items)
        {
        }

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            Document doc = new Document((string)FileName);
            doc.path = (string)FileName;
            items.Add(doc);
            return doc;
        }

        /// <summary>
        /// A new, unnamed document holding the template's content.
        /// </summary>
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            Document doc = new Document((string)Template);
            items.Add(doc);
            return doc;
        }
    }

    public class Document
    {
        private static readonly Regex inline = new Regex(@"\{([^{}]*)\}|\[([^\]]*)\]\(#([^)]*)\)");

        // paragraphs (Content) and tables, in order; the last block is always a paragraph
        internal List<object> blocks = new List<object>();
        internal Dictionary<string, object> bookmarks = new Dictionary<string, object>();
        internal string path;
        private Window window;

        internal Document(string template)
        {
            Table table = null;
            string mark = null;
            foreach (string line in File.ReadAllLines(template))
            {
                if (line.StartsWith("#"))
                {
                    mark = line.Substring(1);
                    table = null;
                    continue;
                }
                object block;
                if (line.Length > 1 && line.StartsWith("|") && line.EndsWith("|"))
                {
                    if (table == null)
                    {
                        table = new Table(this);
                        blocks.Add(table);
                    }
                    Row row = new Row(table);
                    row.cells.AddRange(line.Substring(1, line.Length - 2).Split('|').Select(c => new Cell(row, Parse(c))));
                    table.rows.Add(row);
                    block = table;
                }
                else
                {
                    table = null;
                    block = Parse(line);
                    blocks.Add(block);
                }
                if (mark != null)
                {
                    bookmarks[mark] = block;
                    mark = null;
                }
            }
            if (!(blocks.LastOrDefault() is Content))
            {
                blocks.Add(new Content());
            }
            window = new Window(new Selection(new Range(this, (Content)blocks[0], 0, 0)));
        }

        private Content Parse(string text)
        {
            Content content = new Content();
            int at = 0;
            foreach (Match m in inline.Matches(text))
            {
                content.Add(text.Substring(at, m.Index - at));
                content.Add(m.Groups[1].Success ? (object)new Field(this, m.Groups[1].Value) : new Hyperlink(m.Groups[2].Value, m.Groups[3].Value));
                at = m.Index + m.Length;
            }
            content.Add(text.Substring(at));
            return content;
        }

        public Window ActiveWindow
        {
            get { return window; }
        }

        public Bookmarks Bookmarks
        {
            get { return new Bookmarks(this); }
        }

        public Hyperlinks Hyperlinks
        {
            get { return new Hyperlinks(); }
        }

        public Tables Tables
        {
            get { return new Tables(this, blocks.OfType<Table>().ToList()); }
        }

        public Fields Fields
        {
            get { return new Fields(blocks.SelectMany(Contents).SelectMany(c => c.items.OfType<Field>()).ToList()); }
        }

        internal static IEnumerable<Content> Contents(object block)
        {
            Table table = block as Table;
            return table == null ? new[] { (Content)block } : table.rows.SelectMany(r => r.cells).Select(c => c.content);
        }

        /// <summary>
        /// Only the last page is asked for: the range at the start of the first paragraph after the last page break.
        /// </summary>
        public Range GoTo(ref object What, ref object Which, ref object Count, ref object Name)
        {
            int lastBreak = blocks.FindLastIndex(b => b is Content && ((Content)b).Text == "\f");
            return new Range(this, (Content)blocks.Skip(lastBreak + 1).First(b => b is Content), 0, 0);
        }

        /// <summary>
        /// Puts a block (a table, a page break or, for null, nothing) in place of a paragraph's range, splitting the
        /// paragraph there; the selection goes to the start of the paragraph's second part.
        /// </summary>
        internal void Insert(Range range, object block)
        {
            Content before = range.content;
            int index = blocks.IndexOf(before);
            if (index < 0)
            {
                throw new System.NotSupportedException("The Word stand-in only puts tables and breaks in paragraphs.");
            }
            before.items.RemoveRange(range.start, range.end - range.start);
            Content after = new Content();
            after.items.AddRange(before.items.Skip(range.start));
            before.items.RemoveRange(range.start, before.items.Count - range.start);
            if (block != null && before.items.Count == 0)
            {
                blocks.RemoveAt(index);
            }
            else
            {
                index++;
            }
            blocks.InsertRange(index, block == null ? new[] { after } : new[] { block, after });
            window.Selection.range = new Range(this, after, 0, 0);
        }

        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            path = (string)FileName;
            Save();
        }

        public void Save()
        {
            List<string> lines = new List<string>();
            foreach (object block in blocks)
            {
                lines.AddRange(bookmarks.Where(b => b.Value == block).Select(b => "#" + b.Key));
                Table table = block as Table;
                if (table == null)
                {
                    lines.Add(string.Concat(((Content)block).items).Replace("\r", "\\r").Replace("\n", "\\n"));
                }
                else
                {
                    lines.AddRange(table.rows.Select(r => "|" + string.Join("|", r.cells.Select(c => string.Concat(c.content.items).Replace("\r", "\\r").Replace("\n", "\\n"))) + "|"));
                }
            }
            File.WriteAllLines(path, lines);
        }
    }

    /// <summary>
    /// The text, fields and hyperlinks of one paragraph or one table cell.
    /// </summary>
    internal class Content
    {
        internal List<object> items = new List<object>();
        internal Font font = new Font();

        internal Content(params object[] items)
        {
            this.items.AddRange(items);
        }

        internal void Add(object item)
        {
            if (!"".Equals(item))
            {
                items.Add(item);
            }
        }

        internal string Text
        {
            get { return TextOf(items); }
        }

        /// <summary>
        /// The text as read: a field shows no result (none is merged), a hyperlink its display text.
        /// </summary>
        internal static string TextOf(IEnumerable<object> items)
        {
            return string.Concat(items.Select(i => i is Field ? "" : i is Hyperlink ? ((Hyperlink)i).text : i));
        }
    }

    public class Window
    {
        private Selection selection;

        internal Window(Selection selection)
        {
            this.selection = selection;
        }

        public Selection Selection
        {
            get { return selection; }
        }
    }

    public class Selection
    {
        internal Range range;

        internal Selection(Range range)
        {
            this.range = range;
        }

        public Range Range
        {
            get { return range; }
        }

        /// <summary>
        /// Only the whole story is used as unit: moves to the end of the document.
        /// </summary>
        public void EndKey(ref object Unit, ref object Extend)
        {
            Content last = (Content)range.doc.blocks.Last();
            range = new Range(range.doc, last, last.items.Count, last.items.Count);
        }

        public void TypeText(string Text)
        {
            range.Text = Text;
            range.start = range.end;
        }

        public void TypeParagraph()
        {
            range.doc.Insert(range, null);
        }
    }

    /// <summary>
    /// Items [start, end) of a paragraph or cell, or a whole table or row, or the code of a field.
    /// </summary>
    public class Range
    {
        internal Document doc;
        internal Content content;
        internal int start;
        internal int end;
        internal Table table;
        internal Row row;
        internal Field code;

        internal Range(Document doc, Content content, int start, int end)
        {
            this.doc = doc;
            this.content = content;
            this.start = start;
            this.end = end;
        }

        internal Range(Document doc)
        {
            this.doc = doc;
        }

        public string Text
        {
            get { return code != null ? code.code : Content.TextOf(content.items.Skip(start).Take(end - start)); }
            set { Replace(value); }
        }

        public Font Font
        {
            get { return content.font; }
        }

        public Fields Fields
        {
            get
            {
                IEnumerable<object> items = content != null ? content.items.Skip(start).Take(end - start)
                    : (table != null ? Document.Contents(table) : row.cells.Select(c => c.content)).SelectMany(c => c.items);
                return new Fields(items.OfType<Field>().ToList());
            }
        }

        internal void Replace(object item)
        {
            content.items.RemoveRange(start, end - start);
            end = start;
            if (!"".Equals(item))
            {
                content.items.Insert(start, item);
                end++;
            }
        }

        public void InsertAfter(string Text)
        {
            content.items.Insert(end, Text);
            end++;
        }

        /// <summary>
        /// Only page breaks are used.
        /// </summary>
        public void InsertBreak(ref object Type)
        {
            doc.Insert(this, new Content("\f"));
        }
    }

    public class Font
    {
        public int Bold { get; set; }
    }

    public class Field
    {
        private Document doc;
        internal string code;

        internal Field(Document doc, string code)
        {
            this.doc = doc;
            this.code = code;
        }

        public Range Code
        {
            get { return new Range(doc) { code = this }; }
        }

        public void Select()
        {
            Content owner = doc.blocks.SelectMany(Document.Contents).First(c => c.items.Contains(this));
            int index = owner.items.IndexOf(this);
            doc.ActiveWindow.Selection.range = new Range(doc, owner, index, index + 1);
        }

        public override string ToString()
        {
            return "{" + code + "}";
        }
    }

    public class Fields : ItemList<Field>
    {
        internal Fields(List<Field> items) : base(items)
        {
        }
    }

    public class Hyperlink
    {
        internal string text;
        internal string subAddress;

        internal Hyperlink(string text, string subAddress)
        {
            this.text = text;
            this.subAddress = subAddress;
        }

        public override string ToString()
        {
            return "[" + text + "](#" + subAddress + ")";
        }
    }

    public class Hyperlinks
    {
        /// <summary>
        /// Replaces the anchor's content with a link to a bookmark of the document (only such links are used).
        /// </summary>
        public void Add(object Anchor, ref object Address, ref object SubAddress, ref object ScreenTip, ref object TextToDisplay, ref object Target)
        {
            Range range = (Range)Anchor;
            range.Replace(new Hyperlink(TextToDisplay as string ?? range.Text, (string)SubAddress));
        }
    }

    public class Bookmarks
    {
        private Document doc;

        internal Bookmarks(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// Marks the table, row's table or paragraph the range lies in.
        /// </summary>
        public void Add(string Name, ref object Range)
        {
            Range range = (Range)Range;
            doc.bookmarks[Name] = range.table ?? (range.row != null ? range.row.table : (object)range.content);
        }
    }

    public class Tables : ItemList<Table>
    {
        private Document doc;

        internal Tables(Document doc, List<Table> items) : base(items)
        {
            this.doc = doc;
        }

        /// <summary>
        /// An empty table in place of the range, which lies in a paragraph.
        /// </summary>
        public Table Add(Range Range, int NumRows, int NumColumns, ref object DefaultTableBehavior, ref object AutoFitBehavior)
        {
            Table table = new Table(doc);
            for (int r = 0; r < NumRows; r++)
            {
                table.rows.Add(new Row(table, NumColumns));
            }
            doc.Insert(Range, table);
            return table;
        }
    }

    public class Table
    {
        internal Document doc;
        internal List<Row> rows = new List<Row>();

        internal Table(Document doc)
        {
            this.doc = doc;
        }

        public Rows Rows
        {
            get { return new Rows(this); }
        }

        public Range Range
        {
            get { return new Range(doc) { table = this }; }
        }

        /// <summary>
        /// Table formats are not kept.
        /// </summary>
        public void AutoFormat(ref object Format, ref object ApplyBorders, ref object ApplyShading, ref object ApplyFont,
            ref object ApplyColor, ref object ApplyHeadingRows, ref object ApplyLastRow, ref object ApplyFirstColumn,
            ref object ApplyLastColumn, ref object AutoFit)
        {
        }
    }

    public class Rows : ItemList<Row>
    {
        private Table table;

        internal Rows(Table table) : base(table.rows)
        {
            this.table = table;
        }

        /// <summary>
        /// An empty row before the given row (or the row of the given range), at the end when none is given.
        /// </summary>
        public Row Add(ref object BeforeRow)
        {
            Row before = BeforeRow as Row ?? (BeforeRow is Range ? ((Range)BeforeRow).row : null);
            Row row = new Row(table, items.Max(r => r.cells.Count));
            items.Insert(before == null ? items.Count : items.IndexOf(before), row);
            return row;
        }
    }

    public class Row
    {
        internal Table table;
        internal List<Cell> cells = new List<Cell>();

        internal Row(Table table, int columns = 0)
        {
            this.table = table;
            for (int c = 0; c < columns; c++)
            {
                cells.Add(new Cell(this, new Content()));
            }
        }

        public Cells Cells
        {
            get { return new Cells(cells); }
        }

        public Range Range
        {
            get { return new Range(table.doc) { row = this }; }
        }

        public void Select()
        {
            table.doc.ActiveWindow.Selection.range = Range;
        }

        public void Delete()
        {
            table.rows.Remove(this);
        }
    }

    public class Cells : ItemList<Cell>
    {
        internal Cells(List<Cell> items) : base(items)
        {
        }
    }

    public class Cell
    {
        private Row row;
        internal Content content;

        internal Cell(Row row, Content content)
        {
            this.row = row;
            this.content = content;
        }

        public Range Range
        {
            get { return new Range(row.table.doc, content, 0, content.items.Count); }
        }
    }
}
