/*
 * Stand-in for NetOffice.WordApi, not the real library and not a rebuilt Word: documents keep
 * their text, variables, custom properties and custom XML parts in memory, ranges are spans of
 * that text, and the host program raises Word's events through Application's Raise* methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using NetOffice.OfficeApi;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi.Enums
{
    public enum WdSaveFormat { wdFormatDocument = 0, wdFormatTemplate = 1, wdFormatText = 2, wdFormatRTF = 6, wdFormatXMLDocument = 12 }
    public enum WdStoryType { wdMainTextStory = 1, wdFootnotesStory = 2, wdEndnotesStory = 3, wdCommentsStory = 4 }
    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdStory = 6 }
    public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1, wdFindAsk = 2 }
    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }
    public enum WdLineSpacing { wdLineSpaceSingle = 0, wdLineSpace1pt5 = 1, wdLineSpaceDouble = 2, wdLineSpaceAtLeast = 3, wdLineSpaceExactly = 4, wdLineSpaceMultiple = 5 }
    public enum WdLanguageID { wdEnglishUS = 1033, wdFarsi = 1065 }
}

namespace NetOffice.WordApi.Events { static class NamespaceMarker { } }
namespace NetOffice.WordApi.Behind { static class NamespaceMarker { } }

namespace NetOffice.WordApi
{
    public delegate void Application_DocumentChangeEventHandler();
    public delegate void Application_DocumentOpenEventHandler(Document Doc);
    public delegate void Application_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void Application_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
    public delegate void Application_WindowSelectionChangeEventHandler(Selection Sel);

    /// <summary>What one Word process holds; every Application wrapper of it shares this.</summary>
    class WordState
    {
        public readonly List<Document> Documents = new List<Document>();
        public Document Active;
        public bool Quit;
        public Application_DocumentChangeEventHandler DocumentChange;
        public Application_DocumentOpenEventHandler DocumentOpen;
        public Application_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public Application_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public Application_WindowSelectionChangeEventHandler WindowSelectionChange;
    }

    public class _Application : COMObject
    {
        public _Application() { }
        public _Application(ICOMObject parentObject, object comProxy) : base(parentObject, comProxy) { }
        /// <summary>
        /// Fixed at "16.0" here, whatever the host.
        /// </summary>
        public string Version => "16.0";
    }

    public class Application : _Application
    {
        readonly WordState state;
        public Application() { state = new WordState(); UnderlyingObject = this; }
        public Application(ICOMObject parentObject, object comProxy) : base(parentObject, comProxy)
        {
            state = (comProxy as Application)?.state ?? throw new ArgumentException("not a Word application", nameof(comProxy));
        }

        public event Application_DocumentChangeEventHandler DocumentChangeEvent { add => state.DocumentChange += value; remove => state.DocumentChange -= value; }
        public event Application_DocumentOpenEventHandler DocumentOpenEvent { add => state.DocumentOpen += value; remove => state.DocumentOpen -= value; }
        public event Application_DocumentBeforeCloseEventHandler DocumentBeforeCloseEvent { add => state.DocumentBeforeClose += value; remove => state.DocumentBeforeClose -= value; }
        public event Application_DocumentBeforeSaveEventHandler DocumentBeforeSaveEvent { add => state.DocumentBeforeSave += value; remove => state.DocumentBeforeSave -= value; }
        public event Application_WindowSelectionChangeEventHandler WindowSelectionChangeEvent { add => state.WindowSelectionChange += value; remove => state.WindowSelectionChange -= value; }

        public Documents Documents => new Documents(this, state.Documents);
        public Document ActiveDocument => state.Active;
        public Window ActiveWindow => state.Active?.ActiveWindow;
        public Selection Selection => state.Active?.ActiveWindow.Selection;
        public UndoRecord UndoRecord { get; } = new UndoRecord();
        public Options Options { get; } = new Options();
        public bool IsQuit => state.Quit;
        public CommandBars CommandBars { get; } = new CommandBars();
        /// <summary>
        /// Only sets a flag: documents stay open and no close handlers run, unlike Word, which
        /// closes each document.
        /// </summary>
        public void Quit() => state.Quit = true;

        /// <summary>Opens a document holding the text given, the way File, Open does.</summary>
        public Document Open(string text, string path = "", WdSaveFormat format = WdSaveFormat.wdFormatXMLDocument)
        {
            var doc = new Document(this, text, path, (int)format);
            state.Documents.Add(doc);
            state.Active = doc;
            state.DocumentOpen?.Invoke(doc);
            state.DocumentChange?.Invoke();
            return doc;
        }

        internal void RaiseBeforeSave(Document doc, ref bool cancel) { bool ui = false; state.DocumentBeforeSave?.Invoke(doc, ref ui, ref cancel); }

        /// <summary>Closes a document unless a handler cancels; the handlers run first.</summary>
        public bool Close(Document doc)
        {
            bool cancel = false;
            state.DocumentBeforeClose?.Invoke(doc, ref cancel);
            if (cancel) return false;
            state.Documents.Remove(doc);
            // The last document left becomes active, or none once the list is empty.
            state.Active = state.Documents.LastOrDefault();
            state.DocumentChange?.Invoke();
            return true;
        }

        public void RaiseSelectionChange() => state.WindowSelectionChange?.Invoke(Selection);
    }

    public class Documents : COMList<Document>
    {
        public Documents(Application app, List<Document> docs) : base(docs) { }
    }

    public class _Document : COMObject
    {
        public _Document() { }
        public _Document(ICOMObject parentObject, object comProxy) : base(parentObject, comProxy) { }
        public virtual Window ActiveWindow { get; }
        public virtual int SaveFormat { get; }
    }

    public class Document : _Document
    {
        class DocState
        {
            public Application App;
            public string Text = "";
            public string Path = "";
            public int SaveFormat;
            public bool Saved = true, ReadOnly;
            public readonly List<Variable> Variables = new List<Variable>();
            public readonly DocumentProperties Properties = new DocumentProperties();
            public readonly List<CustomXMLPart> Parts = new List<CustomXMLPart>();
            public Window Window;
            public int SaveCount;
        }
        readonly DocState s;

        internal Document(Application app, string text, string path, int format)
        {
            s = new DocState { App = app, Text = text ?? "", Path = path ?? "", SaveFormat = format };
            s.Window = new Window(this);
            UnderlyingObject = this;
        }
        public Document(ICOMObject parentObject, object comProxy) : base(parentObject, comProxy)
        {
            s = (comProxy as Document)?.s ?? throw new ArgumentException("not a Word document", nameof(comProxy));
        }

        public override bool Equals(object obj) => obj is Document d && d.s == s;
        public override int GetHashCode() => s.GetHashCode();

        internal string TextValue { get => s.Text; set { s.Text = value; s.Saved = false; } }
        /// <summary>
        /// With no path the name is plain "Document", where Word numbers new documents.
        /// </summary>
        public string Name => string.IsNullOrEmpty(s.Path) ? "Document" : System.IO.Path.GetFileName(s.Path);
        public string Path => string.IsNullOrEmpty(s.Path) ? "" : System.IO.Path.GetDirectoryName(s.Path);
        public string FullName => string.IsNullOrEmpty(s.Path) ? Name : s.Path;
        public override int SaveFormat => s.SaveFormat;
        /// <summary>
        /// Each call gives a fresh list of one "Normal" style, not the document's styles.
        /// </summary>
        public COMList<Style> Styles => new COMList<Style>(new List<Style> { new Style() });
        public bool Saved { get => s.Saved; set => s.Saved = value; }
        public bool ReadOnly { get => s.ReadOnly; set => s.ReadOnly = value; }
        public int SaveCount => s.SaveCount;
        public bool TrackRevisions { get; set; }
        public bool ShowRevisions { get; set; }
        public bool ShowSpellingErrors { get; set; }
        public bool ShowGrammaticalErrors { get; set; }
        public bool SpellingChecked { get; set; }
        public bool GrammarChecked { get; set; }
        public override Window ActiveWindow => s.Window;
        public Variables Variables => new Variables(this, s.Variables);
        public object CustomDocumentProperties => s.Properties;
        public CustomXMLParts CustomXMLParts => new CustomXMLParts(this, s.Parts);
        public Range Content => new Range(this, 0, s.Text.Length);
        public Range Range(object Start = null, object End = null) => new Range(this, Start == null ? 0 : Convert.ToInt32(Start), End == null ? s.Text.Length : Convert.ToInt32(End));
        public Paragraphs Paragraphs => Content.Paragraphs;
        /// <summary>
        /// A small XML of the text and the custom XML parts, not the Flat OPC package Word returns.
        /// </summary>
        public string WordOpenXML => new XElement("document", new XElement("body", s.Text),
            new XElement("customXml", s.Parts.Select(p => XElement.Parse(p.XML)))).ToString();

        /// <summary>Saves: the before-save handlers run first and may cancel.</summary>
        public void Save()
        {
            bool cancel = false;
            s.App?.RaiseBeforeSave(this, ref cancel);
            if (cancel) return;
            // Saving only counts and marks the document saved; nothing is written to disk.
            s.SaveCount++;
            s.Saved = true;
        }
    }

    public class Window : COMObject
    {
        internal Window(Document doc) { Document = doc; Selection = new Selection(doc); }
        public Document Document { get; }
        public Selection Selection { get; }
        public string Caption => Document.Name;
        /// <summary>
        /// Always 0 here, where Word gives the window's handle.
        /// </summary>
        public int Hwnd => 0;
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Any point gives the whole text; GetPoint gives zeros and ScrollIntoView does nothing.
        /// </summary>
        public Range RangeFromPoint(int x, int y) => Document.Content;
        public void GetPoint(out int left, out int top, out int width, out int height, object obj) { left = top = width = height = 0; }
        public void ScrollIntoView(object obj, bool start = true) { }
    }

    public class Variable : COMObject
    {
        readonly List<Variable> owner;
        internal Variable(List<Variable> owner) { this.owner = owner; }
        public string Name { get; set; }
        public string Value { get; set; }
        public void Delete() => owner.Remove(this);
    }

    public class Variables : COMList<Variable>
    {
        readonly Document doc;
        internal Variables(Document doc, List<Variable> items) : base(items) { this.doc = doc; }
        public Variable Add(string Name, object Value = null)
        {
            var v = new Variable(Items) { Name = Name, Value = Value?.ToString() };
            Items.Add(v);
            doc.Saved = false;
            return v;
        }
    }

    public class CustomXMLNode : COMObject
    {
        public string Text { get; internal set; }
    }

    public class CustomXMLPart : COMObject
    {
        readonly List<CustomXMLPart> owner;
        internal CustomXMLPart(List<CustomXMLPart> owner, string xml) { this.owner = owner; XML = xml; }
        public string XML { get; }
        public string NamespaceURI => XElement.Parse(XML).Name.NamespaceName;
        public void Delete() => owner.Remove(this);

        public CustomXMLNode SelectSingleNode(string XPath)
        {
            var result = XDocument.Parse(XML).XPathEvaluate(XPath);
            var first = (result as System.Collections.IEnumerable)?.Cast<XObject>().FirstOrDefault();
            if (first == null) return null;
            return new CustomXMLNode { Text = first is XAttribute a ? a.Value : ((XElement)first).Value };
        }
    }

    public class CustomXMLParts : COMList<CustomXMLPart>
    {
        readonly Document doc;
        readonly List<CustomXMLPart> store;
        /// <summary>
        /// A filtered list keeps the document's full store, so Add on a SelectByNamespace result
        /// still adds to the document.
        /// </summary>
        internal CustomXMLParts(Document doc, List<CustomXMLPart> items, List<CustomXMLPart> store = null) : base(items) { this.doc = doc; this.store = store ?? items; }
        public CustomXMLPart Add(string XML = null, object SchemaCollection = null)
        {
            var part = new CustomXMLPart(store, XML);
            store.Add(part);
            doc.Saved = false;
            return part;
        }
        public CustomXMLParts SelectByNamespace(string NamespaceURI) =>
            new CustomXMLParts(doc, store.Where(p => p.NamespaceURI == NamespaceURI).ToList(), store);
    }

    public class Font : COMObject
    {
        public string Name { get; set; } = "B Nazanin";
        public float Size { get; set; } = 12;
    }

    public class Style : COMObject
    {
        public string NameLocal { get; set; } = "Normal";
    }

    public class UndoRecord : COMObject
    {
        public bool IsRecordingCustomRecord { get; private set; }
        public void StartCustomRecord(string Name = null) => IsRecordingCustomRecord = true;
        public void EndCustomRecord() => IsRecordingCustomRecord = false;
    }

    public class Options : COMObject
    {
        public bool Overtype { get; set; }
    }

    public class Fields : COMObject
    {
        public int Count => 0;
    }

    public class OMaths : COMObject
    {
        public int Count => 0;
    }

    public class Find : COMObject
    {
        readonly Range range;
        internal Find(Range range) { this.range = range; }
        public bool Execute2007(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null)
        {
            string find = FindText?.ToString() ?? "";
            // Only a plain substring test: case, whole-word and wildcard options and Wrap are
            // ignored, and the range is not moved to the match as Word does.
            bool found = find.Length > 0 && range.Text.Contains(find);
            // Only wdReplaceAll replaces, every match within the range; wdReplaceOne changes
            // nothing here.
            if (found && Replace is WdReplace r && r == WdReplace.wdReplaceAll)
                range.Text = range.Text.Replace(find, ReplaceWith?.ToString() ?? "");
            return found;
        }
    }

    /// <summary>A span [Start, End) of a document's text.</summary>
    public class Range : COMObject
    {
        internal readonly Document Doc;
        int start, end;
        internal Range(Document doc, int start, int end) { Doc = doc; SetRange(start, end); }

        int Length => Doc.TextValue.Length;
        public int Start { get => start; set { start = Math.Max(0, Math.Min(value, Length)); if (end < start) end = start; } }
        public int End { get => end; set { end = Math.Max(0, Math.Min(value, Length)); if (start > end) start = end; } }
        public void SetRange(int Start, int End) { start = Math.Max(0, Math.Min(Start, Length)); end = Math.Max(start, Math.Min(End, Length)); }

        public string Text
        {
            get => Doc.TextValue.Substring(start, end - start);
            // Other Range objects keep their numbers after an edit, where Word shifts them.
            // Example: "xyz" into 0-2 of "ab cd" gives "xyz cd" and this range 0-3.
            set { Doc.TextValue = Doc.TextValue.Substring(0, start) + (value ?? "") + Doc.TextValue.Substring(end); end = start + (value ?? "").Length; }
        }
        public Range Duplicate => new Range(Doc, start, end);
        public Document Document => Doc;
        public WdStoryType StoryType => WdStoryType.wdMainTextStory;
        /// <summary>
        /// Each Range gets its own Font and Style objects, so a change made through one range is
        /// not seen through another and does not touch the text, unlike Word.
        /// </summary>
        public Font Font { get; } = new Font();
        public object Style { get; set; } = new Style();
        public WdLanguageID LanguageID { get; set; } = WdLanguageID.wdFarsi;
        public OMaths OMaths { get; } = new OMaths();
        public Find Find => new Find(this);
        public Fields Fields { get; } = new Fields();
        public void Select() => Doc.ActiveWindow.Selection.SetRange(start, end);
        public COMList<Range> Words
        {
            get
            {
                var words = new List<Range>();
                // Splits at spaces only, each word keeping its trailing space: "ab cd" gives "ab "
                // and "cd"; punctuation stays with its word, unlike Word.
                for (int i = start; i < end;)
                {
                    int to = i;
                    while (to < end && Doc.TextValue[to] != ' ') to++;
                    words.Add(new Range(Doc, i, Math.Min(to + 1, end)));
                    i = to + 1;
                }
                return new COMList<Range>(words);
            }
        }
        public bool InRange(Range range) => range.Doc.Equals(Doc) && start >= range.start && end <= range.end;

        public Characters Characters => new Characters(Enumerable.Range(start, end - start).Select(i => new Range(Doc, i, i + 1)).ToList());

        public Paragraphs Paragraphs
        {
            get
            {
                var list = new List<Paragraph>();
                string text = Doc.TextValue;
                int from = 0;
                while (from <= text.Length)
                {
                    // Splits at '\r', each paragraph keeping its mark; text with no '\r' is one
                    // paragraph without one.
                    int cut = text.IndexOf('\r', from);
                    int to = cut < 0 ? text.Length : cut + 1;
                    if (to > start && from < Math.Max(end, start + 1) || (from == to && from == start))
                        list.Add(new Paragraph(new Range(Doc, from, to)));
                    if (cut < 0) break;
                    from = to;
                }
                return new Paragraphs(list);
            }
        }

        int UnitEnd(WdUnits unit, int from, int direction)
        {
            string text = Doc.TextValue;
            if (unit == WdUnits.wdCharacter) return from + direction;
            // Sentences, lines and the whole story all move by space-delimited words here, unlike
            // Word.
            char stop = unit == WdUnits.wdParagraph ? '\r' : ' ';
            int i = from;
            if (direction > 0) { while (i < text.Length && text[i] != stop) i++; return Math.Min(i + 1, text.Length); }
            i--; while (i > 0 && text[i - 1] != stop) i--; return Math.Max(i, 0);
        }

        public int Move(WdUnits Unit = WdUnits.wdCharacter, int Count = 1)
        {
            int pos = Count >= 0 ? end : start, moved = 0;
            for (; moved < Math.Abs(Count); moved++)
            {
                int next = UnitEnd(Unit, pos, Math.Sign(Count));
                if (next == pos || next < 0 || next > Length) break;
                pos = next;
            }
            SetRange(pos, pos);
            return Count >= 0 ? moved : -moved;
        }

        public int MoveEnd(WdUnits Unit = WdUnits.wdCharacter, int Count = 1)
        {
            int before = end;
            End = Unit == WdUnits.wdCharacter ? end + Count : UnitEnd(Unit, end, Math.Sign(Count));
            return end - before;
        }

        public Range Next(WdUnits Unit = WdUnits.wdCharacter, int Count = 1)
        {
            if (end >= Length) return null;
            int to = end;
            for (int i = 0; i < Count; i++) to = Math.Min(UnitEnd(Unit, to, 1), Length);
            int from = to;
            from = UnitEnd(Unit, to, -1) < end ? end : UnitEnd(Unit, to, -1);
            return new Range(Doc, end, Math.Max(end, to));
        }

        public Range Previous(WdUnits Unit = WdUnits.wdCharacter, int Count = 1)
        {
            if (start <= 0) return null;
            int from = start;
            for (int i = 0; i < Count; i++) from = Math.Max(UnitEnd(Unit, from, -1), 0);
            return new Range(Doc, from, start);
        }
    }

    public class Characters : COMList<Range>
    {
        internal Characters(List<Range> items) : base(items) { }
        public Range First => Items.FirstOrDefault();
        public Range Last => Items.LastOrDefault();
    }

    public class ParagraphFormat : COMObject
    {
        public WdLineSpacing LineSpacingRule { get; set; } = WdLineSpacing.wdLineSpaceSingle;
        public float LineSpacing { get; set; } = 12;
    }

    public class Paragraph : COMObject
    {
        internal Paragraph(Range range) { Range = range; }
        public Range Range { get; }
        public WdLineSpacing LineSpacingRule { get; set; } = WdLineSpacing.wdLineSpaceSingle;
        public float LineSpacing { get; set; } = 12;
        public float SpaceBefore { get; set; }
        public float SpaceAfter { get; set; }
        public ParagraphFormat Format { get; } = new ParagraphFormat();
    }

    public class Paragraphs : COMList<Paragraph>
    {
        internal Paragraphs(List<Paragraph> items) : base(items) { }
        public Paragraph First => Items.FirstOrDefault();
        public Paragraph Last => Items.LastOrDefault();
    }

    public class Selection : COMObject
    {
        readonly Document doc;
        internal Selection(Document doc) { this.doc = doc; }
        /// <summary>
        /// Start and End are not clamped to the text; Select does nothing.
        /// </summary>
        public int Start { get; set; }
        public int End { get; set; }
        public Range Range => new Range(doc, Start, End);
        public Document Document => doc;
        public string Text => Range.Text;
        public void SetRange(int Start, int End) { this.Start = Start; this.End = End; }
        public void Select() { }
    }

    public class CustomTaskPane : OfficeApi.CustomTaskPane { }
}
