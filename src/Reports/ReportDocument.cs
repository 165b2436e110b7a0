/*
 * Lays out report markup into pages of rows and cells. Build stores the area, font and pen width
 * and calls Update, which walks the top-level elements and turns paragraphs, headings, images and
 * tables into Row objects on the current page. Every row passes through DoOptionalPageBreakForRow
 * before AddRow; that method ends the page and starts a new one when the row would reach the
 * footer. CreatePage and FinishPage wrap each page with a caption row, a blank row and a footer,
 * and buildY, buildPage and actualFootRow act as the shared layout cursor. A page area height of
 * zero turns off breaks, caption and footer, giving one page as tall as its content.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;

namespace Reports
{
    public class ReportDocument
    {
        public List<ReportPage> Pages;
        public RectangleF PageArea;
        public GraphicsUnit m_graphicsUnit;
        private Font m_font;
        public float m_fontSize;
        public float m_lineHeight;
        public float m_penWidth;
        public string Caption;
        /// <summary>
        /// Directory prefixes for image files, tried in list order.
        /// </summary>
        public List<string> Paths;

        /// <summary>
        /// Vertical position for the next row on the page being built, in the chosen graphics unit.
        /// </summary>
        private float buildY;
        private ReportPage buildPage;
        /// <summary>
        /// Footer of the current page. CreatePage creates it, DoOptionalPageBreakForRow reserves
        /// its height, and FinishPage appends it.
        /// </summary>
        private Row actualFootRow;

        private XmlNode m_xmlNode;

        /// <summary>
        /// Measurement surface for text widths and heights.
        /// </summary>
        private Graphics g;

        public ReportDocument(GraphicsUnit graphicsUnit)
        {
            Pages = new List<ReportPage>();
            m_graphicsUnit = graphicsUnit;
            Paths = new List<string>();

            // A 1x1 bitmap is enough to obtain a Graphics whose PageUnit matches the report, so
            // measurements come back in the same unit as the page area.
            Bitmap b = new Bitmap(1, 1);
            g = Graphics.FromImage(b);
            g.PageUnit = m_graphicsUnit;

            Caption = "";
        }

        /// <summary>
        /// Berechnet die Druckseiten.
        /// </summary>
        /// <param name="area">Druckbarer Bereich (Höhe 0 = keine Seitenumbrüche)</param>
        /// <param name="font">Schriftart</param>
        /// <param name="penWidth">Liniendicke</param>
        /// <param name="xmlNode">XmlNode des Berichts</param>
        /// <param name="onlyShortText">Nur Kurztexte ausgeben</param>
        public void Build(RectangleF area, Font font, float penWidth, XmlNode xmlNode, bool onlyShortText)
        {
            PageArea = area;
            m_font = font;
            // Measuring "fg" captures both ascender and descender, and rows get 20 % more than
            // that, e.g. a measured 4.0 gives a line height of 4.8.
            SizeF size = g.MeasureString("fg", font);
            m_fontSize = size.Height;
            m_lineHeight = size.Height * 1.2f;
            m_penWidth = penWidth;

            m_xmlNode = xmlNode;

            // All pages are rebuilt from scratch on every call.
            Update(onlyShortText);
        }

        /// <summary>
        /// A single full-width cell. Text wider than the page is cut when drawn, so callers must
        /// break lines themselves.
        /// </summary>
        private void AddTextRow(string text, float height, Font font, string link)
        {
            Row r = new Row();
            r.Height = height;

            Col c = new Col();
            c.Width = PageArea.Width;
            c.Text = text;
            c.TextFont = font;
            c.Link = link;
            r.AddCol(c);

            DoOptionalPageBreakForRow(r);
            AddRow(r);
        }

        /// <summary>
        /// The quarter-line gap is added even when no image file is found.
        /// </summary>
        private void AddImage(XmlNode n)
        {
            AddSpacing(m_lineHeight / 4);

            // Bild
            Image image = null;

            // Dateiname
            XmlNode fileNode = n.Attributes.GetNamedItem("file");
            if (fileNode != null)
            {
                int i = 0;
                // The first prefix whose concatenated path exists wins. The prefix is joined
                // without adding a separator, so it must end with one.
                while (image == null && i < Paths.Count)
                {
                    string path = fileNode.Value;
                    if (System.IO.File.Exists(Paths[i] + path))
                    {
                        image = new Bitmap(Paths[i] + path);
                    }
                    i++;
                }
            }

            if (image != null)
            {
                Row r = new Row();
                // The bitmap's height is used as the row height without conversion.
                r.Height = image.Height;

                Col c = new Col();
                c.Width = PageArea.Width;
                c.Image = image;
                r.AddCol(c);

                DoOptionalPageBreakForRow(r);
                AddRow(r);
            }
        }

        /// <summary>
        /// Breaks the text into rows that fit the page width, greedily word by word, treating runs
        /// of spaces as separate parts. scale enlarges both the font and the line height, e.g. 1.4
        /// for headings.
        /// </summary>
        private void AddFloatText(XmlNode floatTextNode, float scale, FontStyle style)
        {
            AddSpacing(m_lineHeight * scale / 4);

            Font f = new Font(m_font.FontFamily, m_font.Size * scale, style, m_font.Unit);
            string text = floatTextNode.InnerText;
            // Link
            string link = "";
            XmlNode linkNode = floatTextNode.Attributes.GetNamedItem("link");
            if (linkNode != null)
            {
                link = linkNode.Value;
            }

            string rest = "";
            string part = "";
            int i = 0;
            while (i < text.Length)
            {
                part = "";

                if (text[i] == ' ')
                {
                    while (i < text.Length && text[i] == ' ')
                    {
                        part += text[i++];
                    }

                    // Only the text gathered so far is measured, without the spaces. If it is
                    // already too wide, as after a single over-long word, it is written out and
                    // the spaces are dropped, so they do not start the next row.
                    SizeF size = g.MeasureString(rest, f);
                    if (size.Width > PageArea.Width)
                    {
                        AddTextRow(rest, m_lineHeight * scale, f, link);
                        rest = "";
                    }
                    else
                    {
                        rest += part;
                    }
                }
                else if (text[i] != ' ')
                {
                    while (i < text.Length && text[i] != ' ')
                    {
                        part += text[i++];
                    }

                    // A single word wider than the page is still put on its own row and is cut
                    // with an ellipsis when drawn; an empty rest is not written before it.
                    SizeF size = g.MeasureString(rest + part, f);
                    // Example: if rest is "alpha " and "alpha beta" is too wide, "alpha " becomes
                    // a row and "beta" starts the next one.
                    if (size.Width > PageArea.Width && rest.Length > 0)
                    {
                        AddTextRow(rest, m_lineHeight * scale, f, link);
                        rest = part;
                    }
                    else
                    {
                        rest += part;
                    }
                }
            }

            // Rest ausgeben
            // Always writes the last row, so an empty text still takes one line of height.
            AddTextRow(rest, m_lineHeight * scale, f, link);
        }

        /// <summary>
        /// Header cells take their widths by position and use the regular font and a grey
        /// background, whether the children are c or ch.
        /// </summary>
        private void AddTableHeader(XmlNode tableHeaderNode, List<float> colWidths, float border) 
        {
            Font f = m_font;

            Row r = new Row();
            r.Height = m_lineHeight;
            r.TopBorder = border;
            r.BottomBorder = border;
            for (int i = 0; i < tableHeaderNode.ChildNodes.Count; i++)
            {
                Col c = new Col();
                c.Width = colWidths[i];
                c.Text = tableHeaderNode.ChildNodes[i].InnerText;
                c.TextFont = f;
                c.LeftBorder = border;
                c.RightBorder = border;

                c.BackColor = Color.FromArgb(230, 230, 230);

                r.AddCol(c);
            }

            DoOptionalPageBreakForRow(r);
            AddRow(r);
        }

        /// <summary>
        /// A spacing row that would cause a break is dropped after the break, so a new page never
        /// starts with a gap.
        /// </summary>
        private void AddSpacing(float height)
        {
            Row r = new Row();
            r.Height = height;

            Col c = new Col();
            c.Width = PageArea.Width;
            r.AddCol(c);

            if (!DoOptionalPageBreakForRow(r))
            {
                AddRow(r);
            }
        }

        /// <summary>
        /// Breaks when the row's bottom would pass the top of the footer. With Top 10, Height 200
        /// and a footer of 6, the limit is 204; at buildY 200 a row of 6 would end at 206, so it
        /// moves to a new page. The height test comes first, so actualFootRow is not read when
        /// breaking is off and no footer exists.
        /// </summary>
        private bool DoOptionalPageBreakForRow(Row row)
        {
            bool isPageBreakDone = false;
            if ((PageArea.Height > 0) &&
                (buildY + row.Height > PageArea.Height + PageArea.Top - actualFootRow.Height))
            {
                FinishPage();
                CreatePage();
                isPageBreakDone = true;
            }

            return isPageBreakDone;
        }

        /// <summary>
        /// Makes two passes over the rows: the first sizes every column from its widest cell text,
        /// the second emits the rows.
        /// </summary>
        private void AddTable(XmlNode tableNode)
        {
            AddSpacing(m_lineHeight / 4);

            Font f = m_font;
            bool showBorder = true;
            XmlNode showBorderNode = tableNode.Attributes.GetNamedItem("showBorder");
            if (showBorderNode != null)
            {
                // A value that does not parse sets showBorder to false, so borders appear only
                // with a valid "true" or with no attribute.
                bool.TryParse(showBorderNode.Value, out showBorder);
            }

            float border = 0;
            if (showBorder)
            {
                border = m_penWidth;
            }

            //
            // Spaltenbreiten
            //
            List<float> colWidths = new List<float>();
            foreach (XmlNode n in tableNode)
            {
                if (n.Name == "r" || n.Name == "h")
                {
                    //
                    // Gesamtbreite berechnen
                    //
                    int i = 0;
                    foreach (XmlNode cn in n.ChildNodes)
                    {
                        if (cn.Name == "c" || cn.Name == "ch")
                        {
                            // Vergößern falls Spalte "Neu"
                            if (i >= colWidths.Count)
                            {
                                colWidths.Add(0);
                            }
                            // Ist Kopf oder Spalte
                            SizeF size;
                            // A column keeps its widest measured text plus one line height of
                            // padding, with ch text measured in bold.
                            if (cn.Name == "c")
                            {
                                size = g.MeasureString(cn.InnerText, f);
                            }
                            else
                            {
                                using Font bold = new Font(f, FontStyle.Bold);
                                size = g.MeasureString(cn.InnerText, bold);
                            }
                            // Breite übertragen falls gößer als bisher gesetzt
                            colWidths[i] = Math.Max(colWidths[i], size.Width + m_lineHeight);
                            i++;
                        }
                    }
                }
            }

            // Letzte Spalte den RESTLICHEN Platz zuordnen.
            if (colWidths.Count > 0)
            {
                // Breite der Zeichenfläche
                float rest = PageArea.Width;
                // Alle Spalten vom Rest abziehen.
                foreach (float colWidth in colWidths)
                {
                    rest -= colWidth;
                }
                // The last column absorbs the remaining width. On a page 180 wide with columns 40
                // and 60, rest is 80 and the last column becomes 140. If the columns are already
                // wider than the page, rest is negative and the last column shrinks.
                colWidths[colWidths.Count - 1] += rest;
            }

            // Einzelne Zeilen der Tabelle ausgeben
            XmlNode tableHeaderNode = null;
            foreach (XmlNode n in tableNode)
            {
                // Kopf
                if (n.Name == "h")
                {
                    // The latest header is remembered so it can be repeated after a page break.
                    tableHeaderNode = n;
                    AddTableHeader(tableHeaderNode, colWidths, border);
                }
                // Row
                else if (n.Name == "r")
                {
                    Row r = new Row();
                    r.Height = m_lineHeight;
                    r.TopBorder = border;
                    r.BottomBorder = border;
                    for (int i = 0; i < n.ChildNodes.Count; i++)
                    {
                        Font ff = f;
                        // Ist Kopfspalte ?
                        if (n.ChildNodes[i].Name == "ch")
                        {
                            // ch cells in ordinary rows are bold, unlike cells in the header.
                            ff = new Font(f, FontStyle.Bold);
                        }
                        Col c = new Col();
                        c.Width = colWidths[i];
                        c.Text = n.ChildNodes[i].InnerText;
                        c.TextFont = ff;
                        c.LeftBorder = border;
                        c.RightBorder = border;
                        r.AddCol(c);
                    }

                    // After a break, the header is written first on the new page, then the row
                    // that did not fit.
                    if (DoOptionalPageBreakForRow(r))
                    {
                        if (tableHeaderNode != null)
                        {
                            AddTableHeader(tableHeaderNode, colWidths, border);
                        }
                    }
                    AddRow(r);
                }
            }
        }

        /// <summary>
        /// Rows join a page only here; this sets the row's owner and advances the cursor.
        /// </summary>
        private void AddRow(Row row)
        {
            row.OwnerPage = buildPage;
            buildPage.Rows.Add(row);
            buildY += row.Height;
        }

        private void CreatePage()
        {
            // Page numbers count from 1 in order of creation, since Update clears the list first.
            buildPage = new ReportPage(PageArea, Pages.Count + 1);
            buildPage.OwnerDocument = this;
            Pages.Add(buildPage);
            buildY = PageArea.Top;

            if (PageArea.Height > 0)
            {
                Font f = m_font;

                // Kopfzeile
                Row caption = new Row();
                // The caption row splits the width in half: the caption on the left, the build
                // time on the right.
                caption.Height = m_lineHeight;
                Col c0 = new Col();
                c0.Width = PageArea.Width / 2;
                c0.Text = Caption;
                c0.TextFont = f;
                caption.AddCol(c0);
                Col c1 = new Col();
                c1.Width = PageArea.Width / 2;
                c1.Text = DateTime.Now.ToString();
                c1.HAlign = HAlign.right;
                c1.TextFont = f;
                caption.AddCol(c1);
                // A blank row two font heights tall follows the caption.
                AddRow(caption);

                // Leerzeile
                AddRow(new Row() { Height = m_fontSize * 2 });

                // Fußzeile
                actualFootRow = new Row();
                actualFootRow.Height = m_lineHeight;
                Col c3 = new Col();
                c3.Width = PageArea.Width;
                // Col.Draw fills in these placeholders when the page is rendered.
                c3.Text = @"Seite  @page@ / @pages@";
                c3.HAlign = HAlign.center;
                c3.TextFont = f;
                actualFootRow.AddCol(c3);
            }
        }

        private void FinishPage()
        {
            // A filler row pushes the footer to the bottom. With Height 200, Top 10, footer 6 and
            // buildY 150, the filler is 54 high and the footer ends at 210, the bottom of the
            // area.
            if (PageArea.Height > 0)
            {
                // Zeilen so einstellen, dass Fußzeile ganz unten
                AddRow(new Row() { Height = PageArea.Height - buildY + PageArea.Top - actualFootRow.Height });
                AddRow(actualFootRow);
            }
            // Without breaks this records the real content height; with breaks it equals
            // PageArea.Height.
            buildPage.Area.Height = buildY - PageArea.Top;
        }

        private void Update(bool onlyShortText)
        {
            Pages.Clear();

            // Neue Druckseite hinzufügen
            if (m_xmlNode != null)
            {
                // Titel aus dem Argument holen
                XmlNode caption = m_xmlNode.Attributes.GetNamedItem("caption");
                // A missing caption attribute clears any caption left from an earlier build.
                if (caption != null)
                {
                    Caption = caption.Value;
                }
                else
                {
                    Caption = "";
                }

                CreatePage();

                //
                // Berichtstext generieren.
                //
                foreach (XmlNode n in m_xmlNode.ChildNodes)
                {
                    // Kurztext
                    if (n.Name == "s")
                    {
                        // Short texts are printed in italics whatever onlyShortText is; every
                        // other element is skipped when it is set.
                        AddFloatText(n, 1f, FontStyle.Italic);
                    }

                    if (!onlyShortText)
                    {
                        // Absatz
                        if (n.Name == "p")
                        {
                            AddFloatText(n, 1f, FontStyle.Regular);
                        }
                        // Absatz Fett
                        else if (n.Name == "ph")
                        {
                            AddFloatText(n, 1f, FontStyle.Bold);
                        }
                        // Überschrift
                        else if (n.Name == "h")
                        {
                            // A top-level h is a heading at 1.4 times the font size, not a table
                            // header.
                            AddFloatText(n, 1.4f, FontStyle.Regular);
                        }

                        // Bild
                        else if (n.Name == "i")
                        {
                            AddImage(n);
                        }

                        // Tabelle
                        else if (n.Name == "t")
                        {
                            AddTable(n);
                        }

                        // Neue Seite
                        else if (n.Name == "page")
                        {
                            // An explicit page element ends the current page, footer included, and
                            // starts another.
                            FinishPage();
                            CreatePage();
                        }
                    }
                }

                // Closes the last page, so every CreatePage has a matching FinishPage.
                FinishPage();
            }
        }
    }
}
