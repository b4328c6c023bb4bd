// Stand-in for Microsoft Word's object model (Microsoft.Office.Interop.Word): Word is a host program that
// does not exist on this machine. Only the members that the add-in calls are here, working on an in-memory
// document (text, content controls, tables, custom XML parts, variables); .docx files go through Docx.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public enum WdContentControlType { wdContentControlRichText = 0, wdContentControlText = 1, wdContentControlPicture = 2, wdContentControlComboBox = 3, wdContentControlDropdownList = 4, wdContentControlBuildingBlockGallery = 5, wdContentControlDate = 6, wdContentControlGroup = 7, wdContentControlCheckBox = 8 }
    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdStory = 6 }
    public enum WdBreakType { wdSectionBreakNextPage = 2, wdLineBreak = 6, wdPageBreak = 7, wdColumnBreak = 8 }
    public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1, wdFindAsk = 2 }
    public enum WdLineSpacing { wdLineSpaceSingle = 0, wdLineSpace1pt5 = 1, wdLineSpaceDouble = 2, wdLineSpaceAtLeast = 3, wdLineSpaceExactly = 4, wdLineSpaceMultiple = 5 }
    public enum WdLineStyle { wdLineStyleNone = 0, wdLineStyleSingle = 1, wdLineStyleDot = 2, wdLineStyleDouble = 7, wdLineStyleOutset = 23, wdLineStyleInset = 24 }

    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);

    public class Application
    {
        public Application() { Documents = new Documents(this); Selection = new Selection(this); }
        public Documents Documents { get; private set; }
        public Document ActiveDocument { get; internal set; }
        public Selection Selection { get; private set; }
        /// <summary>
        /// Fixed here, while Word reports its installed version.
        /// </summary>
        public string Version { get { return "16.0"; } }
        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        internal void RaiseDocumentOpen(Document doc) { if (DocumentOpen != null) DocumentOpen(doc); }
    }

    public class Documents : IEnumerable
    {
        private readonly Application app;
        private readonly List<Document> docs = new List<Document>();
        private int created;
        internal Documents(Application app) { this.app = app; }
        public int Count { get { return docs.Count; } }

        /// <summary>
        /// All arguments are ignored, so no template is applied, unlike Word's Documents.Add.
        /// </summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            var doc = new Document(app) { FullName = "Dokument" + (++created) };
            docs.Add(doc);
            app.ActiveDocument = doc;
            return doc;
        }

        public Document Open(object FileName)
        {
            var doc = new Document(app) { FullName = Document.FullPath(FileName) };
            Docx.Load(doc, doc.FullName);
            doc.Saved = true;
            docs.Add(doc);
            app.ActiveDocument = doc;
            app.RaiseDocumentOpen(doc);
            return doc;
        }

        public IEnumerator GetEnumerator() { return docs.GetEnumerator(); }
    }

    public class Document
    {
        internal readonly System.Text.StringBuilder text = new System.Text.StringBuilder("\r");
        internal readonly List<Range> tracked = new List<Range>();
        internal readonly List<ContentControl> controls = new List<ContentControl>();
        internal readonly List<Table> tables = new List<Table>();

        internal Document(Application app)
        {
            Application = app;
            CustomXMLParts = new CustomXMLParts();
            Variables = new Variables();
            Fields = new Fields();
            BuiltInDocumentProperties = new DocumentProperties("Title", "Subject", "Author", "Keywords", "Comments");
            Saved = true;
        }

        public Application Application { get; private set; }
        public string FullName { get; internal set; }
        public bool Saved { get; set; }
        public CustomXMLParts CustomXMLParts { get; private set; }
        public Variables Variables { get; private set; }
        public Fields Fields { get; private set; }
        public DocumentProperties BuiltInDocumentProperties { get; private set; }
        public ContentControls ContentControls { get { return new ContentControls(this, controls.OrderBy(c => c.Range.Start).ThenByDescending(c => c.Range.End).ToList()); } }
        public Tables Tables { get { return new Tables(this); } }
        public Characters Characters { get { return new Characters(text.Length); } }
        /// <summary>
        /// Only the main text here. Word also lists the headers, footers, footnotes and other
        /// stories a document has.
        /// </summary>
        public IEnumerable StoryRanges { get { return new[] { Content }; } }
        public Range Content { get { return new Range(this, 0, text.Length); } }

        public Range Range(object Start = null, object End = null)
        {
            int s = Start is int ? (int)Start : 0, e = End is int ? (int)End : text.Length;
            return new Range(this, s, e);
        }

        /// <summary>
        /// FileFormat is ignored here and the file is always written as .docx, whereas Word saves
        /// in the format asked for.
        /// </summary>
        public void SaveAs(object FileName = null, object FileFormat = null) { SaveAs2(FileName, FileFormat); }

        public void SaveAs2(object FileName = null, object FileFormat = null)
        {
            string name = FullPath(FileName);
            Docx.Save(this, name);
            FullName = name;
            Saved = true;
        }

        /// <summary>Word takes '\\' and '/' alike as folder separators.</summary>
        internal static string FullPath(object FileName) { return Path.GetFullPath(((string)FileName).Replace('\\', Path.DirectorySeparatorChar)); }

        internal Range Track(int start, int end, bool selection = false)
        {
            var r = new Range(this, start, end) { IsSelection = selection };
            tracked.Add(r);
            return r;
        }

        /// <summary>
        /// Inserts text. The target grows, and so does what holds the position inside it (a table from its first cell
        /// on) and what encloses those; an empty control only touching pos at its edge stays outside. Ranges after
        /// pos move on.
        /// </summary>
        internal void Insert(int pos, string s, Range target = null)
        {
            if (s.Length == 0) return;
            text.Insert(pos, s);
            var grow = tracked.Where(r => !r.IsSelection && (r == target || (r.Start < pos && pos < r.End)
                || (tables.Any(t => t.Range == r) && r.Start <= pos && pos < r.End))).ToList();
            if (target != null && !grow.Contains(target)) grow.Add(target);
            grow.AddRange(tracked.Where(r => !r.IsSelection && !grow.Contains(r) && grow.Any(g => g.Start < g.End && r.Start <= g.Start && g.End <= r.End)).ToList());
            foreach (var r in tracked)
            {
                if (grow.Contains(r)) { r.End += s.Length; continue; }
                bool after = r.Start >= pos;
                if (after) r.Start += s.Length;
                if (after || r.End > pos) r.End += s.Length;
            }
            Saved = false;
        }

        internal void Delete(int start, int end)
        {
            end = Math.Min(end, text.Length - 1);
            if (end <= start) return;
            int len = end - start;
            controls.RemoveAll(c => start <= c.Range.Start && c.Range.End <= end && len > c.Range.End - c.Range.Start);
            tables.RemoveAll(t => start <= t.Range.Start && t.Range.End <= end);
            tracked.RemoveAll(r => !r.IsSelection && !controls.Any(c => c.Range == r) && !tables.Any(t => t.Range == r));
            text.Remove(start, len);
            Func<int, int> map = p => p <= start ? p : (p >= end ? p - len : start);
            foreach (var r in tracked) { r.Start = map(r.Start); r.End = map(r.End); }
            Saved = false;
        }

        internal void Replace(Range r, string s)
        {
            int start = r.Start;
            Delete(start, r.End);
            Insert(start, s, r);
        }

        internal ContentControl AddControl(WdContentControlType type, int start, int end)
        {
            var cc = new ContentControl(this, type, Track(start, end));
            controls.Add(cc);
            return cc;
        }

        internal Table AddTable(int start, int end, int rows, int columns)
        {
            var t = new Table(Track(start, end), rows, columns);
            tables.Add(t);
            return t;
        }
    }

    public class Characters { internal Characters(int count) { Count = count; } public int Count { get; private set; } }

    /// <summary>
    /// Updates nothing here and always returns 0, while Word recalculates the fields.
    /// </summary>
    public class Fields { public int Update() { return 0; } }

    public class Range
    {
        internal Range(Document doc, int start, int end) { Document = doc; Start = start; End = end; }
        internal bool IsSelection;
        public Document Document { get; private set; }
        public int Start { get; set; }
        public int End { get; set; }
        public string Text
        {
            get { return Document.text.ToString(Start, End - Start); }
            set { Document.Replace(this, value ?? ""); }
        }

        public bool InRange(Range range) { return Start >= range.Start && End <= range.End; }
        public void Select() { Document.Application.Selection.SetRange(Start, End); }

        public ContentControls ContentControls
        {
            get { return new ContentControls(Document, Document.ContentControls.Cast<ContentControl>().Where(c => Start < End && c.Range.Start >= Start && c.Range.End <= End).ToList()); }
        }

        public ContentControl ParentContentControl
        {
            get { return Document.ContentControls.Cast<ContentControl>().Where(c => c.Range.Start <= Start && End <= c.Range.End).LastOrDefault(); }
        }

        /// <summary>
        /// Always null here. In Word it gives the next story of the same type when there is one.
        /// </summary>
        public Range NextStoryRange { get { return null; } }

        /// <summary>The paragraphs that the range touches, each up to and with its '\r'.</summary>
        public IEnumerable<Paragraph> Paragraphs
        {
            get
            {
                string t = Document.text.ToString();
                var list = new List<Paragraph>();
                int p = Start == 0 ? 0 : t.LastIndexOf('\r', Start - 1) + 1;
                do
                {
                    int e = t.IndexOf('\r', p) + 1;
                    if (e == 0) e = t.Length;
                    list.Add(new Paragraph(new Range(Document, p, e)));
                    p = e;
                } while (p < End && p < t.Length);
                return list;
            }
        }

        private ParagraphFormat format;
        public ParagraphFormat ParagraphFormat { get { return format ?? (format = new ParagraphFormat()); } }
        private Borders borders;
        public Borders Borders { get { return borders ?? (borders = new Borders()); } }

        /// <summary>
        /// Unit and Count are ignored, and a collapsed range deletes nothing here, while Word
        /// deletes the next character in that case.
        /// </summary>
        public int Delete(object Unit = null, object Count = null)
        {
            int len = End - Start;
            Document.Delete(Start, End);
            return len;
        }
    }

    public class Paragraph { internal Paragraph(Range r) { Range = r; } public Range Range { get; private set; } }
    /// <summary>
    /// These values are only kept in memory here. They change nothing in the text and Docx.Save
    /// does not write them, while Word applies them.
    /// </summary>
    public class ParagraphFormat { public WdLineSpacing LineSpacingRule { get; set; } public float SpaceAfter { get; set; } public float SpaceBefore { get; set; } }
    public class Borders { public WdLineStyle OutsideLineStyle { get; set; } public WdLineStyle InsideLineStyle { get; set; } }

    public class Selection
    {
        private readonly Application app;
        private Range range;
        internal Selection(Application app) { this.app = app; Find = new Find(this); }

        /// <summary>The live selection of the active document.</summary>
        internal Range Live
        {
            get
            {
                var doc = app.ActiveDocument;
                if (range == null || range.Document != doc) range = doc.tracked.FirstOrDefault(r => r.IsSelection) ?? doc.Track(0, 0, true);
                return range;
            }
        }

        public Range Range { get { return new Range(Live.Document, Live.Start, Live.End); } }
        public Find Find { get; private set; }
        public int Start { get { return Live.Start; } }
        public int End { get { return Live.End; } }

        public void SetRange(int Start, int End)
        {
            int max = Live.Document.text.Length;
            Live.Start = Math.Max(0, Math.Min(Start, max));
            Live.End = Math.Max(Live.Start, Math.Min(End, max));
        }

        /// <summary>
        /// Always jumps to the start of the document and ignores Extend. Word's HomeKey goes to the
        /// start of the line unless Unit says otherwise.
        /// </summary>
        public int HomeKey(object Unit = null, object Extend = null) { SetRange(0, 0); return 0; }
        public void WholeStory() { SetRange(0, Live.Document.text.Length); }

        /// <summary>
        /// Unit is ignored here, so Count always counts characters. Word also deletes by word,
        /// sentence and other units.
        /// </summary>
        public int Delete(object Unit = null, object Count = null)
        {
            int s = Live.Start, e = Live.End;
            if (s == e) e = s + (Count is int ? (int)Count : 1);
            Live.Document.Delete(s, e);
            SetRange(s, s);
            return e - s;
        }

        public void TypeText(string Text)
        {
            int s = Live.Start;
            Live.Document.Delete(s, Live.End);
            Live.Document.Insert(s, Text);
            SetRange(s + Text.Length, s + Text.Length);
        }

        /// <summary>
        /// Every break type becomes a page break here, unlike Word, which inserts the line, column
        /// or section break asked for.
        /// </summary>
        public void InsertBreak(object Type = null) { TypeText("\f"); }

        /// <summary>
        /// Range, ConfirmConversions, Link and Attachment are ignored, so the whole file is always
        /// inserted, unlinked. Word can insert only a named range or bookmark, or link the file.
        /// </summary>
        public void InsertFile(string FileName, object Range = null, object ConfirmConversions = null, object Link = null, object Attachment = null)
        {
            var doc = Live.Document;
            var source = new Document(app);
            Docx.Load(source, Document.FullPath(FileName));
            string s = source.text.ToString();
            if (s.EndsWith("\r") && !source.tracked.Any(r => r.End == s.Length)) s = s.Substring(0, s.Length - 1);
            int pos = Live.Start;
            doc.Delete(pos, Live.End);
            doc.Insert(pos, s);
            foreach (var c in source.controls)
            {
                var cc = doc.AddControl(c.Type, c.Range.Start + pos, c.Range.End + pos);
                cc.Tag = c.Tag; cc.Title = c.Title;
            }
            foreach (var t in source.tables) doc.AddTable(t.Range.Start + pos, t.Range.End + pos, t.Rows, t.Columns);
            SetRange(pos + s.Length, pos + s.Length);
        }
    }

    public class Find
    {
        private readonly Selection selection;
        internal Find(Selection selection) { this.selection = selection; }
        public string Text { get; set; }
        public bool Forward { get; set; }
        public bool Format { get; set; }
        public WdFindWrap Wrap { get; set; }
        public void ClearFormatting() { }

        /// <summary>
        /// Only FindText (or Text) and the Wrap property count here. The search is case-sensitive
        /// and runs forward from the end of the selection, with no replace, whole-word or wildcard
        /// matching. Word honours MatchCase, ReplaceWith, Replace and the other arguments.
        /// </summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            string what = FindText as string ?? Text;
            if (string.IsNullOrEmpty(what)) return false;
            string all = selection.Live.Document.text.ToString();
            int i = all.IndexOf(what, selection.End, StringComparison.Ordinal);
            if (i < 0 && this.Wrap == WdFindWrap.wdFindContinue) i = all.IndexOf(what, StringComparison.Ordinal);
            if (i < 0) return false;
            selection.SetRange(i, i + what.Length);
            return true;
        }
    }

    public class ContentControls : IEnumerable
    {
        private readonly Document doc;
        private readonly List<ContentControl> list;
        internal ContentControls(Document doc, List<ContentControl> list) { this.doc = doc; this.list = list; }
        public int Count { get { return list.Count; } }
        public ContentControl this[object Index] { get { return list[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

        /// <summary>A new control at the selection (Range missing) or around the given range.</summary>
        public ContentControl Add(WdContentControlType Type = WdContentControlType.wdContentControlRichText, object Range = null)
        {
            var sel = doc.Application.Selection;
            var r = Range as Range ?? sel.Range;
            var cc = doc.AddControl(Type, r.Start, r.End);
            if (!(Range is Range)) sel.SetRange(r.End, r.End);
            return cc;
        }
    }

    public class ContentControl
    {
        private readonly Document doc;
        internal ContentControl(Document doc, WdContentControlType type, Range range)
        {
            this.doc = doc; Type = type; Range = range; XMLMapping = new XMLMapping(this);
            ID = Guid.NewGuid().GetHashCode().ToString();
        }
        public string ID { get; private set; }
        public string Tag { get; set; }
        public string Title { get; set; }
        public WdContentControlType Type { get; set; }
        public Range Range { get; private set; }
        public XMLMapping XMLMapping { get; private set; }
        public string PlaceholderText { get; private set; }
        public bool ShowingPlaceholderText { get; internal set; }

        public void SetPlaceholderText(object BuildingBlock = null, Range Range = null, object Text = null)
        {
            PlaceholderText = Text as string;
            if (this.Range.Start == this.Range.End || ShowingPlaceholderText)
            {
                doc.Replace(this.Range, PlaceholderText ?? "");
                ShowingPlaceholderText = true;
            }
        }

        internal void Show(string value)
        {
            doc.Replace(Range, value);
            ShowingPlaceholderText = false;
        }
    }

    /// <summary>Word's data binding: the control shows the text of the node that the XPath selects.</summary>
    public class XMLMapping
    {
        private readonly ContentControl control;
        internal XMLMapping(ContentControl control) { this.control = control; }
        /// <summary>
        /// PrefixMapping is ignored and the node's text is copied into the control once. In Word
        /// the binding stays live, so later changes to the XML part show in the control.
        /// </summary>
        public bool SetMapping(string XPath, string PrefixMapping = "", CustomXMLPart Source = null)
        {
            XPathExpression.Compile(XPath); // an XPath that is not valid throws, as in Word
            var parts = Source != null ? new List<CustomXMLPart> { Source } : control.Range.Document.CustomXMLParts.Cast<CustomXMLPart>().ToList();
            foreach (var part in parts)
            {
                var node = part.Xml.SelectSingleNode(XPath);
                if (node == null) continue;
                control.Show(node.InnerText);
                return true;
            }
            return false;
        }
    }

    public class Tables : IEnumerable
    {
        private readonly Document doc;
        internal Tables(Document doc) { this.doc = doc; }
        public IEnumerator GetEnumerator() { return doc.tables.OrderBy(t => t.Range.Start).ToList().GetEnumerator(); }

        /// <summary>Puts an empty table in place of the range: each cell ends with '\a', each row with '\r'.</summary>
        public Table Add(Range Range, int NumRows, int NumColumns, object DefaultTableBehavior = null, object AutoFitBehavior = null)
        {
            string cells = string.Concat(Enumerable.Repeat(string.Concat(Enumerable.Repeat("\a", NumColumns)) + "\r", NumRows));
            int start = Range.Start;
            doc.Delete(start, Range.End);
            doc.Insert(start, cells, Range);
            return doc.AddTable(start, start + cells.Length, NumRows, NumColumns);
        }
    }

    public class Table
    {
        internal Table(Range range, int rows, int columns) { Range = range; Rows = rows; Columns = columns; }
        public Range Range { get; private set; }
        internal int Rows, Columns;
    }

    public class Variables : IEnumerable
    {
        private readonly List<Variable> list = new List<Variable>();
        public int Count { get { return list.Count; } }
        public Variable Add(string Name, object Value = null)
        {
            var v = new Variable(list) { Name = Name, Value = Value as string };
            list.Add(v);
            return v;
        }
        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }
    }

    public class Variable
    {
        private readonly List<Variable> owner;
        internal Variable(List<Variable> owner) { this.owner = owner; }
        public string Name { get; internal set; }
        public string Value { get; set; }
        public void Delete() { owner.Remove(this); }
    }
}

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }

    public class CustomXMLParts : IEnumerable
    {
        internal readonly List<CustomXMLPart> parts = new List<CustomXMLPart>();
        public int Count { get { return parts.Count; } }

        public CustomXMLPart Add(string XML = "", object SchemaCollection = null)
        {
            var part = new CustomXMLPart(this, XML);
            parts.Add(part);
            return part;
        }

        /// <summary>By index, as COM does: deleting while enumerating skips the next part instead of throwing.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < parts.Count; i++) yield return parts[i];
        }
    }

    public class CustomXMLPart
    {
        private readonly CustomXMLParts owner;
        internal CustomXMLPart(CustomXMLParts owner, string xml)
        {
            this.owner = owner; XML = xml;
            Xml = new XmlDocument();
            Xml.LoadXml(xml);
        }
        public string XML { get; private set; }
        internal XmlDocument Xml;
        public void Delete() { owner.parts.Remove(this); }
    }

    public class DocumentProperty
    {
        public string Name { get; internal set; }
        public dynamic Value { get; set; }
    }

    public class DocumentProperties : IEnumerable
    {
        private readonly List<DocumentProperty> list;
        internal DocumentProperties(params string[] names) { list = names.Select(n => new DocumentProperty { Name = n, Value = "" }).ToList(); }
        /// <summary>
        /// Only the five names given at construction exist, and lookup is by name only: any other
        /// name throws here. Word has many more built-in properties and also accepts an index.
        /// </summary>
        public DocumentProperty this[object Index] { get { return list.First(p => p.Name == (string)Index); } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }
}
