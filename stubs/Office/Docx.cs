// Stand-in for Word's .docx reading and writing: the in-memory document of the Word stand-in to and from a real
// .docx (DocumentFormat.OpenXml): paragraphs, page breaks, tables, content controls (tag, title, type),
// the Subject property and document variables (w:docVars).
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    internal static class Docx
    {
        private class Node
        {
            public int Start, End;
            public ContentControl Control;
            public Table Table;
            public List<Node> Children = new List<Node>();
        }

        public static void Save(Document doc, string path)
        {
            string t = doc.text.ToString();
            var nodes = doc.controls.Select(c => new Node { Start = c.Range.Start, End = c.Range.End, Control = c })
                .Concat(doc.tables.Select(x => new Node { Start = x.Range.Start, End = x.Range.End, Table = x }))
                .OrderBy(n => n.Start).ThenByDescending(n => n.End).ThenBy(n => n.Table == null ? 0 : 1).ToList();
            var roots = new List<Node>();
            var stack = new Stack<Node>();
            foreach (var n in nodes)
            {
                while (stack.Count > 0 && !(n.Start >= stack.Peek().Start && n.End <= stack.Peek().End)) stack.Pop();
                (stack.Count > 0 ? stack.Peek().Children : roots).Add(n);
                stack.Push(n);
            }
            // Only text, paragraphs, page breaks, tables and content controls are written here.
            // Word keeps character and paragraph formatting, headers and the other parts of a
            // .docx as well.
            var body = new W.Body();
            Blocks(body, t, 0, t.Length, roots);
            using (var pkg = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = pkg.AddMainDocumentPart();
                main.Document = new W.Document(body);
                var vars = doc.Variables.Cast<Variable>().Select(v => new W.DocumentVariable { Name = v.Name, Val = v.Value }).ToList();
                if (vars.Count > 0) main.AddNewPart<DocumentSettingsPart>().Settings = new W.Settings(new W.DocumentVariables(vars));
                // Subject is the only built-in property written here, while Word saves the other
                // document properties too.
                pkg.PackageProperties.Subject = (string)doc.BuiltInDocumentProperties["Subject"].Value;
            }
        }

        private static bool IsBlock(string t, Node n)
        {
            return n.Table != null || n.Children.Any(c => c.Table != null) || t.IndexOf('\r', n.Start, n.End - n.Start) >= 0;
        }

        private static void Blocks(OpenXmlElement parent, string t, int a, int b, List<Node> children)
        {
            W.Paragraph p = null;
            int pos = a;
            foreach (var n in children.Where(n => IsBlock(t, n)))
            {
                Inline(parent, ref p, t, pos, n.Start, children);
                if (p != null) { parent.Append(p); p = null; }
                if (n.Table != null) parent.Append(TableXml(t, n));
                else
                {
                    var content = new W.SdtContentBlock();
                    Blocks(content, t, n.Start, n.End, n.Children);
                    parent.Append(new W.SdtBlock(Props(n.Control), content));
                }
                pos = n.End;
            }
            Inline(parent, ref p, t, pos, b, children);
            if (p != null) parent.Append(p);
        }

        /// <summary>Text between a and b as runs; '\r' closes a paragraph, inline controls become w:sdt runs.</summary>
        private static void Inline(OpenXmlElement parent, ref W.Paragraph p, string t, int a, int b, List<Node> children)
        {
            int i = a;
            while (i < b)
            {
                var n = children.FirstOrDefault(c => c.Start == i && c.End <= b && !IsBlock(t, c) && c.End > c.Start)
                    ?? children.FirstOrDefault(c => c.Start == i && c.End == i && !IsBlock(t, c));
                if (p == null) p = new W.Paragraph();
                if (n != null)
                {
                    var content = new W.SdtContentRun();
                    W.Paragraph inner = new W.Paragraph();
                    Inline(content, ref inner, t, n.Start, n.End, n.Children);
                    content.Append(inner.ChildElements.Select(e => e.CloneNode(true)));
                    p.Append(new W.SdtRun(Props(n.Control), content));
                    children = children.Where(c => c != n).ToList();
                    i = n.End;
                    continue;
                }
                char ch = t[i];
                if (ch == '\r') { parent.Append(p); p = null; i++; continue; }
                int next = i;
                while (next < b && "\r\f\a".IndexOf(t[next]) < 0 && !children.Any(c => c.Start == next && next > i)) next++;
                if (next > i) p.Append(new W.Run(new W.Text(t.Substring(i, next - i)) { Space = SpaceProcessingModeValues.Preserve }));
                else
                {
                    if (ch == '\f') p.Append(new W.Run(new W.Break { Type = W.BreakValues.Page }));
                    next = i + 1;
                }
                i = next;
            }
        }

        private static W.Table TableXml(string t, Node n)
        {
            // Every table gets single borders on all sides and columns 2000 twips wide, whatever
            // it had. Word writes each table's own borders and widths.
            var table = new W.Table(new W.TableProperties(new W.TableBorders(
                new W.TopBorder { Val = W.BorderValues.Single }, new W.BottomBorder { Val = W.BorderValues.Single },
                new W.LeftBorder { Val = W.BorderValues.Single }, new W.RightBorder { Val = W.BorderValues.Single },
                new W.InsideHorizontalBorder { Val = W.BorderValues.Single }, new W.InsideVerticalBorder { Val = W.BorderValues.Single })));
            var grid = new W.TableGrid();
            for (int c = 0; c < n.Table.Columns; c++) grid.Append(new W.GridColumn { Width = "2000" });
            table.Append(grid);
            int pos = n.Start;
            while (pos < n.End)
            {
                int rowEnd = t.IndexOf('\r', pos);
                if (rowEnd < 0 || rowEnd > n.End) rowEnd = n.End;
                var row = new W.TableRow();
                while (pos < rowEnd)
                {
                    int cellEnd = t.IndexOf('\a', pos);
                    if (cellEnd < 0 || cellEnd > rowEnd) cellEnd = rowEnd;
                    var cell = new W.TableCell();
                    W.Paragraph p = new W.Paragraph();
                    Inline(cell, ref p, t, pos, cellEnd, n.Children.Where(c => c.Start >= pos && c.End <= cellEnd).ToList());
                    cell.Append(p);
                    row.Append(cell);
                    pos = cellEnd + 1;
                }
                table.Append(row);
                pos = rowEnd + 1;
            }
            return table;
        }

        private static W.SdtProperties Props(ContentControl c)
        {
            var props = new W.SdtProperties();
            if (c.Title != null) props.Append(new W.SdtAlias { Val = c.Title });
            if (c.Tag != null) props.Append(new W.Tag { Val = c.Tag });
            props.Append(new W.SdtId { Val = Math.Abs(c.ID.GetHashCode()) });
            if (c.ShowingPlaceholderText) props.Append(new W.ShowingPlaceholder());
            if (c.Type == WdContentControlType.wdContentControlText) props.Append(new W.SdtContentText());
            return props;
        }

        public static void Load(Document doc, string path)
        {
            using (var pkg = WordprocessingDocument.Open(path, false))
            {
                doc.text.Clear();
                ReadBlocks(doc, pkg.MainDocumentPart.Document.Body.ChildElements);
                if (doc.text.Length == 0 || doc.text[doc.text.Length - 1] != '\r') doc.text.Append('\r');
                var settings = pkg.MainDocumentPart.DocumentSettingsPart;
                var vars = settings == null || settings.Settings == null ? null : settings.Settings.GetFirstChild<W.DocumentVariables>();
                if (vars != null)
                    foreach (var v in vars.Elements<W.DocumentVariable>()) doc.Variables.Add(v.Name, v.Val.Value);
                doc.BuiltInDocumentProperties["Subject"].Value = pkg.PackageProperties.Subject ?? "";
            }
        }

        private static void ReadBlocks(Document doc, IEnumerable<OpenXmlElement> elements)
        {
            foreach (var el in elements)
            {
                if (el is W.Paragraph) { ReadInline(doc, el.ChildElements); doc.text.Append('\r'); }
                else if (el is W.Table)
                {
                    int s = doc.text.Length, rows = 0, cols = 0;
                    foreach (var row in el.Elements<W.TableRow>())
                    {
                        rows++;
                        cols = Math.Max(cols, row.Elements<W.TableCell>().Count());
                        foreach (var cell in row.Elements<W.TableCell>())
                        {
                            bool first = true;
                            foreach (var p in cell.Elements<W.Paragraph>())
                            {
                                // Several paragraphs in one cell are joined by a space into one
                                // run of text here, whereas Word keeps them as separate paragraphs
                                // in the cell.
                                if (!first) doc.text.Append(' ');
                                ReadInline(doc, p.ChildElements);
                                first = false;
                            }
                            doc.text.Append('\a');
                        }
                        doc.text.Append('\r');
                    }
                    doc.AddTable(s, doc.text.Length, rows, cols);
                }
                else if (el is W.SdtBlock)
                {
                    int s = doc.text.Length;
                    var content = el.GetFirstChild<W.SdtContentBlock>();
                    if (content != null) ReadBlocks(doc, content.ChildElements);
                    Control(doc, el.GetFirstChild<W.SdtProperties>(), s);
                }
            }
        }

        private static void ReadInline(Document doc, IEnumerable<OpenXmlElement> elements)
        {
            foreach (var el in elements)
            {
                if (el is W.Run)
                {
                    foreach (var c in el.ChildElements)
                    {
                        // Only text, tabs and breaks are read from a run. Other run content, such
                        // as pictures, is dropped here, while Word keeps it.
                        if (c is W.Text) doc.text.Append(c.InnerText);
                        else if (c is W.TabChar) doc.text.Append('\t');
                        else if (c is W.Break) doc.text.Append(((W.Break)c).Type != null && ((W.Break)c).Type.Value == W.BreakValues.Page ? '\f' : '\v');
                    }
                }
                else if (el is W.SdtRun)
                {
                    int s = doc.text.Length;
                    var content = el.GetFirstChild<W.SdtContentRun>();
                    if (content != null) ReadInline(doc, content.ChildElements);
                    Control(doc, el.GetFirstChild<W.SdtProperties>(), s);
                }
                else if (el is W.Hyperlink || el is W.SimpleField) ReadInline(doc, el.ChildElements);
            }
        }

        private static void Control(Document doc, W.SdtProperties props, int start)
        {
            if (props == null) return;
            // Only plain text and rich text are told apart. Date, drop-down, check box and other
            // control types come back as rich text here, unlike Word.
            var type = props.GetFirstChild<W.SdtContentText>() != null ? WdContentControlType.wdContentControlText : WdContentControlType.wdContentControlRichText;
            var cc = doc.AddControl(type, start, doc.text.Length);
            var tag = props.GetFirstChild<W.Tag>();
            var alias = props.GetFirstChild<W.SdtAlias>();
            cc.Tag = tag == null ? null : tag.Val.Value;
            cc.Title = alias == null ? null : alias.Val.Value;
            cc.ShowingPlaceholderText = props.GetFirstChild<W.ShowingPlaceholder>() != null;
        }
    }
}
