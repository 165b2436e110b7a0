/*
 * A page of laid-out rows that can render itself and find the link under a point. Render walks the
 * rows top to bottom, has each row paint its cells, and draws the horizontal borders between rows.
 * Indicate makes the same walk over row heights and column widths to hit-test coordinates, storing
 * the link that Col.Draw uses for highlighting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Reports
{
    public class ReportPage
    {
        public List<Row> Rows;
        public ReportDocument OwnerDocument;

        /// <summary>
        /// Starts as the document's page area; ReportDocument.FinishPage resets its height.
        /// </summary>
        public RectangleF Area; // Seitenbereich
        public int Number; // Seitennummer

        public Point Indication; // Position der der Link gehört
        public string Link; // Aktueller Link

        public ReportPage(RectangleF area, int number)
        {
            Rows = new List<Row>();
            Area = area;
            Number = number;
            Link = "";
        }

        /// <summary>
        /// Ermittelt aus den angegebenen Koordinaten den Inhalt der angeklickten Zelle.
        /// </summary>
        public void Indicate(int x, int y)
        {
            // A point outside every cell leaves the link empty, which clears any highlight.
            Link = "";

            float rowTop = Area.Top;
            float colLeft;

            foreach (Row row in Rows)
            {
                colLeft = Area.Left;
                foreach (Col col in row.Cols)
                {
                    if (y >= rowTop && y < rowTop + row.Height &&
                        x >= colLeft && x < colLeft + col.Width)
                    {
                        // The matching cell's link is kept; a cell without a link gives an empty
                        // string.
                        Link = col.Link;
                    }

                    colLeft += col.Width;
                }
                rowTop += row.Height;
            }
        }

        #region Rendern

        public void Render(Graphics g)
        {
            // The unit is set before drawing so it matches the unit the document used for heights
            // and widths.
            g.PageUnit = OwnerDocument.m_graphicsUnit;
            float topBorder = 0;
            float x = Area.Left;
            float y = Area.Top;
            Row lastRow = null;
            foreach (Row row in Rows)
            {
                lastRow = row;
                lastRow.Draw(g, x, y);

                // Obere Linie des Rows
                topBorder = Math.Max(topBorder, lastRow.TopBorder);
                // A shared edge is drawn once, with the thicker of the upper row's bottom border
                // and the lower row's top border, e.g. 0.5 and 0.3 give 0.5.
                if (topBorder > 0)
                {
                    using Pen pen = new Pen(Brushes.Black, topBorder);
                    g.DrawLine(pen, x, y, x + Area.Width, y);
                }
                y += lastRow.Height;

                // Untere Linie der Zeile
                topBorder = row.BottomBorder;
            }
            // Letzte untere Linie zeichnen
            if (lastRow != null && topBorder > 0)
            {
                using Pen pen = new Pen(Brushes.Black, topBorder);
                // The last row's bottom border has no following row, so it is drawn after the
                // loop.
                g.DrawLine(pen, x, y, x + Area.Width, y);
            }
        }

        #endregion
    }
}
