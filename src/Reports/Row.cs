/*
 * A horizontal band of cells with a common height and optional top and bottom borders. Draw paints
 * the cells left to right along with the vertical lines between them, while the page draws the
 * horizontal lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Reports
{
    public class Row
    {
        public ReportPage OwnerPage;

        public List<Col> Cols;
        public float Height;
        public float TopBorder;
        public float BottomBorder;

        public Row()
        {
            Cols = new List<Col>();
        }

        /// <summary>
        /// Links the cell back to this row, which Col.Draw needs for the height and the page.
        /// </summary>
        public void AddCol(Col col)
        {
            col.OwnerRow = this;
            Cols.Add(col);
        }

        #region Rendern

        public void Draw(Graphics g, float x, float y)
        {
            float leftBorder = 0;
            Col lastCol = null;
            foreach (Col col in Cols)
            {
                lastCol = col;
                lastCol.Draw(g, x, y);

                // Rahmen links der Spalte
                leftBorder = Math.Max(leftBorder, lastCol.LeftBorder);
                // A line between two cells uses the thicker of the left cell's right border and
                // the right cell's left border, as rows do on a page.
                if (leftBorder > 0)
                {
                    using Pen pen = new Pen(Brushes.Black, leftBorder);
                    g.DrawLine(pen, x, y, x, y + Height);
                }
                x += lastCol.Width;

                // Rahmen rechts der Spalte
                leftBorder = col.RightBorder;
            }

            // Letzter rechter Rahmen
            if (lastCol != null && leftBorder > 0)
            {
                using Pen pen = new Pen(Brushes.Black, leftBorder);
                // The last cell's right border is drawn after the loop, at the row's right edge.
                g.DrawLine(pen, x, y, x, y + Height);
            }
        }

        #endregion
    }
}
