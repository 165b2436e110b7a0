/*
 * One cell of a laid-out report page. It holds width, borders, text or image, font, background and
 * an optional link, and paints itself at the position its row passes in. Page-number, page-count
 * and version placeholders are resolved only at drawing time, through the owning row, page and
 * document, which must all be linked by then.
 */
using System;
using System.Drawing;
using System.Reflection;

namespace Reports
{
    public class Col
    {
        /// <summary>
        /// Set by Row.AddCol; Draw reads the row height and the page through it.
        /// </summary>
        public Row OwnerRow;

        /// <summary>
        /// Widths are summed across a row in Row.Draw and ReportPage.Indicate to find each cell's
        /// left edge.
        /// </summary>
        public float Width;
        public float LeftBorder;
        public float RightBorder;
        public string Text;
        public Image Image;

        public Font TextFont;
        public Color BackColor;

        public string Link;
        public HAlign HAlign;

        /// <summary>
        /// Standardkonstruktor.
        /// </summary>
        public Col()
        {
            BackColor = Color.White;
            Text = "";
            Link = "";
            this.HAlign = Reports.HAlign.left;
        }

        #region Rendern

        /// <summary>
        /// A cell whose link matches the page's current link, set by ReportPage.Indicate, is filled
        /// light grey instead of its own background. An empty link never highlights.
        /// </summary>
        public void Draw(Graphics g, float x, float y)
        {
            Color backColor = BackColor;
            if (Link != "" && Link == OwnerRow.OwnerPage.Link)
            {
                backColor = Color.FromArgb(220, 220, 220);
            }

            RectangleF area = new RectangleF(x, y, Width, OwnerRow.Height);
            using SolidBrush brush = new SolidBrush(backColor);
            g.FillRectangle(brush, area);

            if (Text != "")
            {
                string text = Text;
                if (text.Contains("@page@"))
                {
                    text = text.Replace("@page@", OwnerRow.OwnerPage.Number.ToString());
                }
                if (text.Contains("@pages@"))
                {
                    // The count covers the whole document, so a footer shows the final total once
                    // every page has been built.
                    text = text.Replace("@pages@", OwnerRow.OwnerPage.OwnerDocument.Pages.Count.ToString());
                }
                if (text.Contains("@version@"))
                {
                    text = text.Replace("@version@", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                }

                using StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
                // Text is drawn on one line, vertically centred and cut with an ellipsis when it
                // does not fit. Left alignment is the StringFormat default, so only right and
                // center set it.
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                if (this.HAlign == HAlign.right)
                {
                    format.Alignment = StringAlignment.Far;
                }
                if (this.HAlign == HAlign.center)
                {
                    format.Alignment = StringAlignment.Center;
                }

                g.DrawString(text, TextFont, Brushes.Black, area, format);
            }

            // Text and image can both be drawn; the image goes over the text with its top-left
            // corner at the cell's corner.
            if (Image != null)
            {
                g.DrawImage(Image, x, y);
            }
        }

        #endregion
    }
}
