// Stands in for Microsoft PowerPoint 2007's automation library (Microsoft.Office.Interop.PowerPoint): in-memory
// presentations with only the members the project calls; its version is "12.0" unless set. There is one running instance;
// it shows no windows, and its clipboard holds text only (nothing pastes images).
// A presentation or template file is plain UTF-8 text:
//   a line "[Slide]" starts a slide;
//   a table row is a line "|cell|cell|...|" ("\r" and "\n" written for line breaks); consecutive rows make one table;
//   any other non-empty line is a text shape holding that text ("\r" and "\n" written for its line breaks).
// Positions and formatting are not kept: shapes are laid out top to bottom in file order on a 720 x 540 point
// slide, each 720 points wide, a text shape 40 points high, a table as high as its rows.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Each collection wrapper (Presentations, Slides, Shapes, Rows, CellRange) is built over its
    /// owner's own list, so adding or removing through a wrapper changes the owner directly. A
    /// table keeps its column widths on the Table and its row heights on each Row, and a table
    /// shape's Width and Height are computed from them.
    /// </summary>
    public enum PpSlideLayout
    {
        ppLayoutBlank
    }

    public enum PpSaveAsFileType
    {
        ppSaveAsPresentation,
        ppSaveAsDefault
    }

    public enum PpBorderType
    {
        ppBorderTop,
        ppBorderLeft,
        ppBorderBottom,
        ppBorderRight
    }

    public enum PpWindowState
    {
        ppWindowNormal,
        ppWindowMinimized
    }

    public interface _Application
    {
        MsoTriState Visible { get; set; }
        PpWindowState WindowState { get; set; }
        Presentations Presentations { get; }
        string Version { get; }
        void Quit();
    }

    public interface Application : _Application
    {
    }

    public class ApplicationClass : Application
    {
        internal static string clipboard = "";
        private Presentations presentations = new Presentations(new List<Presentation>());

        public MsoTriState Visible { get; set; }

        public PpWindowState WindowState { get; set; }

        public Presentations Presentations
        {
            get { return presentations; }
        }

        public string Version { get; set; } = "12.0";

        /// <summary>
        /// Closes every presentation.
        /// </summary>
        public void Quit()
        {
            presentations.items.Clear();
        }
    }

    public class Presentations : ItemList<Presentation>
    {
        internal Presentations(List<Presentation> items) : base(items)
        {
        }

        /// <summary>
        /// ReadOnly, Untitled and WithWindow are ignored here, whereas PowerPoint opens the file
        /// read-only, untitled or windowless as they ask; the file is parsed as the text format and
        /// the presentation joins the open list.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            Presentation presentation = new Presentation(this);
            presentation.Load(FileName);
            items.Add(presentation);
            return presentation;
        }

        public Presentation Add(MsoTriState WithWindow)
        {
            Presentation presentation = new Presentation(this);
            items.Add(presentation);
            return presentation;
        }
    }

    public class Presentation
    {
        private Presentations owner;
        internal List<Slide> slides = new List<Slide>();
        private PageSetup pageSetup = new PageSetup();

        internal Presentation(Presentations owner)
        {
            this.owner = owner;
        }

        internal void Load(string file)
        {
            float top = 0;
            Table table = null;
            foreach (string line in File.ReadAllLines(file).Where(l => l.Length > 0))
            {
                if (line == "[Slide]" || slides.Count == 0)
                {
                    slides.Add(new Slide(this));
                    top = 0;
                }
                Shapes shapes = slides.Last().Shapes;
                if (line.Length > 1 && line.StartsWith("|") && line.EndsWith("|"))
                {
                    string[] cells = line.Substring(1, line.Length - 2).Split('|');
                    if (table == null)
                    {
                        table = shapes.AddTable(1, cells.Length, 0, top, pageSetup.SlideWidth, 0).Table;
                    }
                    else
                    {
                        table.Rows.Add();
                    }
                    Row row = table.rows.Last();
                    for (int c = 0; c < cells.Length && c < row.cells.Count; c++)
                    {
                        row.cells[c].Shape.TextFrame.TextRange.Text = cells[c];
                    }
                    top = shapes.items.Last().Top + shapes.items.Last().Height;
                    continue;
                }
                table = null;
                if (line != "[Slide]")
                {
                    shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 0, top, pageSetup.SlideWidth, 40).TextFrame.TextRange.Text = line.Replace("\\r", "\r").Replace("\\n", "\n");
                    top += 40;
                }
            }
        }

        public Slides Slides
        {
            get { return new Slides(this); }
        }

        public PageSetup PageSetup
        {
            get { return pageSetup; }
        }

        /// <summary>
        /// FileFormat and EmbedTrueTypeFonts are ignored here, whereas PowerPoint writes a
        /// presentation file in the chosen format. Each slide becomes a "[Slide]" line followed by
        /// its shapes' text or table rows, and formatting, positions and backgrounds are lost.
        /// </summary>
        public void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
        {
            List<string> lines = new List<string>();
            foreach (Slide slide in slides)
            {
                lines.Add("[Slide]");
                foreach (Shape shape in slide.Shapes)
                {
                    if (shape.table != null)
                    {
                        lines.AddRange(shape.table.rows.Select(r => "|" + string.Join("|", r.cells.Select(c => c.Shape.TextFrame.TextRange.Text.Replace("\r", "\\r").Replace("\n", "\\n"))) + "|"));
                    }
                    else
                    {
                        lines.Add(shape.TextFrame.TextRange.Text.Replace("\r", "\\r").Replace("\n", "\\n"));
                    }
                }
            }
            File.WriteAllLines(FileName, lines);
        }

        public void Close()
        {
            owner.items.Remove(this);
        }

        /// <summary>
        /// The stand-in shows no windows.
        /// </summary>
        public void NewWindow()
        {
        }
    }

    public class PageSetup
    {
        public float SlideWidth
        {
            get { return 720; }
        }

        public float SlideHeight
        {
            get { return 540; }
        }
    }

    public class Slides : ItemList<Slide>
    {
        private Presentation presentation;

        internal Slides(Presentation presentation) : base(presentation.slides)
        {
            this.presentation = presentation;
        }

        public Slide Add(int Index, PpSlideLayout Layout)
        {
            Slide slide = new Slide(presentation);
            items.Insert(Index - 1, slide);
            return slide;
        }
    }

    public class Slide
    {
        private Presentation presentation;
        private List<Shape> shapes = new List<Shape>();
        private Shape background = new Shape();

        internal Slide(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public Shapes Shapes
        {
            get { return new Shapes(this, shapes); }
        }

        public int SlideIndex
        {
            get { return presentation.slides.IndexOf(this) + 1; }
        }

        public Shape Background
        {
            get { return background; }
        }
    }

    public class Shapes : ItemList<Shape>
    {
        private Slide slide;

        internal Shapes(Slide slide, List<Shape> items) : base(items)
        {
            this.slide = slide;
        }

        /// <summary>
        /// Type is ignored here, whereas PowerPoint draws the chosen auto shape; every shape is a
        /// plain text frame with the given position and size.
        /// </summary>
        public Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height)
        {
            Shape shape = new Shape { parent = slide, frame = new TextFrame(), Left = Left, Top = Top, width = Width, height = Height };
            items.Add(shape);
            return shape;
        }

        /// <summary>
        /// Columns share the width; rows share the height, each at least as high as its text.
        /// </summary>
        public Shape AddTable(int NumRows, int NumColumns, float Left, float Top, float Width, float Height)
        {
            Table table = new Table();
            table.widths.AddRange(Enumerable.Repeat(Width / NumColumns, NumColumns));
            for (int r = 0; r < NumRows; r++)
            {
                table.rows.Add(new Row(table, NumColumns, Height / NumRows));
            }
            Shape shape = new Shape { parent = slide, table = table, Left = Left, Top = Top };
            items.Add(shape);
            return shape;
        }

        /// <summary>
        /// The clipboard holds no pictures: nothing is pasted and the range returned is empty.
        /// </summary>
        public ShapeRange Paste()
        {
            return new ShapeRange();
        }
    }

    public class Shape
    {
        internal object parent;
        internal TextFrame frame;
        internal Table table;
        internal float width;
        internal float height;
        private FillFormat fill = new FillFormat();

        public MsoTriState HasTable
        {
            get { return table != null ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
        }

        public MsoTriState HasTextFrame
        {
            get { return frame != null ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
        }

        public TextFrame TextFrame
        {
            get { return frame; }
        }

        public Table Table
        {
            get { return table; }
        }

        public object Parent
        {
            get { return parent; }
        }

        public FillFormat Fill
        {
            get { return fill; }
        }

        public float Left { get; set; }

        public float Top { get; set; }

        /// <summary>
        /// A table is as wide as its columns; setting its width scales them.
        /// </summary>
        public float Width
        {
            get { return table != null ? table.widths.Sum() : width; }
            set
            {
                if (table == null)
                {
                    width = value;
                    return;
                }
                float scale = value / table.widths.Sum();
                for (int c = 0; c < table.widths.Count; c++)
                {
                    table.widths[c] *= scale;
                }
            }
        }

        internal float Height
        {
            get { return table != null ? table.rows.Sum(r => r.Height) : height; }
        }
    }

    public class ShapeRange
    {
        public float Top { get; private set; }

        public void IncrementTop(float Increment)
        {
            Top += Increment;
        }
    }

    public class TextFrame
    {
        private TextRange range = new TextRange();

        public TextRange TextRange
        {
            get { return range; }
        }

        public MsoTriState HasText
        {
            get { return range.Text.Length > 0 ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
        }
    }

    public class TextRange
    {
        private string text = "";
        private Font font = new Font();

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        public Font Font
        {
            get { return font; }
        }

        public void Copy()
        {
            ApplicationClass.clipboard = text;
        }

        public void Paste()
        {
            text = ApplicationClass.clipboard;
        }
    }

    public class Font
    {
        private ColorFormat color = new ColorFormat();

        public MsoTriState Bold { get; set; }

        public MsoTriState Italic { get; set; }

        public MsoTriState Subscript { get; set; }

        public MsoTriState Superscript { get; set; }

        public string Name { get; set; }

        public float Size { get; set; } = 18;

        public ColorFormat Color
        {
            get { return color; }
        }
    }

    public class ColorFormat
    {
        public int RGB { get; set; }
    }

    public class FillFormat
    {
        private ColorFormat backColor = new ColorFormat();
        private ColorFormat foreColor = new ColorFormat();

        public ColorFormat BackColor
        {
            get { return backColor; }
        }

        public ColorFormat ForeColor
        {
            get { return foreColor; }
        }
    }

    public class LineFormat
    {
        private ColorFormat backColor = new ColorFormat();

        public ColorFormat BackColor
        {
            get { return backColor; }
        }

        public ColorFormat ForeColor { get; set; } = new ColorFormat();

        public MsoLineStyle Style { get; set; }

        public float Transparency { get; set; }

        public MsoTriState Visible { get; set; }

        public float Weight { get; set; }
    }

    public class Table
    {
        internal List<Row> rows = new List<Row>();
        internal List<float> widths = new List<float>();

        public Rows Rows
        {
            get { return new Rows(this); }
        }

        public Columns Columns
        {
            get { return new Columns(this); }
        }

        public Cell Cell(int Row, int Column)
        {
            return rows[Row - 1].cells[Column - 1];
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
        /// A row at the end, as high as the last one.
        /// </summary>
        public Row Add()
        {
            Row row = new Row(table, table.widths.Count, items.Count == 0 ? 0 : items.Last().height);
            items.Add(row);
            return row;
        }
    }

    public class Columns : ItemList<Column>
    {
        private Table table;

        internal Columns(Table table) : base(Enumerable.Range(0, table.widths.Count).Select(c => new Column(table, c)).ToList())
        {
            this.table = table;
        }

        /// <summary>
        /// A column at the right, as wide as the last one.
        /// </summary>
        public Column Add()
        {
            table.widths.Add(table.widths.LastOrDefault());
            foreach (Row row in table.rows)
            {
                row.cells.Add(new Cell());
            }
            return new Column(table, table.widths.Count - 1);
        }
    }

    public class Row
    {
        private Table table;
        internal List<Cell> cells = new List<Cell>();
        internal float height;

        internal Row(Table table, int columns, float height)
        {
            this.table = table;
            this.height = height;
            for (int c = 0; c < columns; c++)
            {
                cells.Add(new Cell());
            }
        }

        public CellRange Cells
        {
            get { return new CellRange(cells); }
        }

        /// <summary>
        /// At least the height of its text: its lines in the font's size, with the cell's margins.
        /// </summary>
        public float Height
        {
            get { return System.Math.Max(height, cells.Max(c => c.Shape.TextFrame.TextRange.Text.Split('\r', '\n').Length * c.Shape.TextFrame.TextRange.Font.Size * 1.2f + 7.2f)); }
            set { height = value; }
        }

        public void Delete()
        {
            table.rows.Remove(this);
        }
    }

    public class Column
    {
        private Table table;
        private int index;

        internal Column(Table table, int index)
        {
            this.table = table;
            this.index = index;
        }

        public CellRange Cells
        {
            get { return new CellRange(table.rows.Select(r => r.cells[index]).ToList()); }
        }

        public float Width
        {
            get { return table.widths[index]; }
            set { table.widths[index] = value; }
        }
    }

    public class CellRange : ItemList<Cell>
    {
        internal CellRange(List<Cell> items) : base(items)
        {
        }
    }

    public class Cell
    {
        private Shape shape = new Shape { frame = new TextFrame() };
        private Borders borders = new Borders();

        public Shape Shape
        {
            get { return shape; }
        }

        public Borders Borders
        {
            get { return borders; }
        }
    }

    public class Borders
    {
        private Dictionary<PpBorderType, LineFormat> lines = new Dictionary<PpBorderType, LineFormat>();

        public LineFormat this[PpBorderType BorderType]
        {
            get
            {
                if (!lines.ContainsKey(BorderType))
                {
                    lines[BorderType] = new LineFormat();
                }
                return lines[BorderType];
            }
        }
    }
}
