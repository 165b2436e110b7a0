using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.ComponentModel;

/// <summary>
/// Panel that lays out its visible children top to bottom, each stretched to the available width
/// unless AutoSize is set.
/// </summary>
public class StackPanel : Panel
{
    public StackPanel()
    {
        AutoScroll = true;
    }

    /// <summary>
    /// Redeclared only to give the designer a default of true, which matches what the constructor
    /// sets.
    /// </summary>
    [DefaultValue(true)]
    public new  bool AutoScroll { get => base.AutoScroll; set => base.AutoScroll = value; }

    /// <summary>
    /// Preferred height is the base height plus padding plus the height and vertical margins of
    /// every visible child; width stays as proposed.
    /// </summary>
    public override Size GetPreferredSize(Size proposedSize)
    {
        proposedSize.Height = base.GetPreferredSize(proposedSize).Height + Padding.Vertical;

        foreach (Control control in Controls)
        {
            if (control.Visible)
                proposedSize.Height += control.Height + control.Margin.Vertical;
        }

        return proposedSize;
    }

    public override LayoutEngine LayoutEngine => StackLayout.Instance;

    private class StackLayout : LayoutEngine
    {
        internal static readonly StackLayout Instance = new StackLayout();



        /// <summary>
        /// Runs in two passes: it places and sizes every child, then, if the children overflow and
        /// no scrollbar is shown yet, resizes them once more to a width narrowed by a scrollbar.
        /// </summary>
        public override bool Layout(
            object container,
            LayoutEventArgs layoutEventArgs)
        {
            var parent = container as StackPanel;

            if (parent == null)
                return false;

            var rect = parent.DisplayRectangle; // <-- using DisplayRectangle because it takes into account Scroll Bar and Padding
            var loc = rect.Location;
            // Read before the children are sized, because resizing can make the scrollbar appear
            // and change this value partway through.
            bool hasVerticalScroll = parent.VerticalScroll.Visible;




            Size size;
            foreach (Control child in parent.Controls)
            {
                if (!child.Visible)
                    continue;

                // Location is taken after the left and top margin; X is then reset so every child
                // starts at the display rectangle's left edge.
                loc.Offset(child.Margin.Left, child.Margin.Top);

                child.Location = loc; // <-- assign the Location before resizing for faster performance
                size = child.GetPreferredSize(rect.Size);
                if (!child.AutoSize) size.Width = rect.Width - child.Margin.Left - child.Margin.Right;
                child.Size = size;

                loc.X = rect.X; // <-- reset the X while keeping the Y
                loc.Y += child.Height + child.Margin.Bottom;
            }

            // If there is no already-visible Vertical ScrollBar, and the child controls run beyond the display rect ...
            if (!hasVerticalScroll && parent.AutoScroll && loc.Y > rect.Height) // <-- remeber, we might have already made room for the ScrollBar by using DisplayRectangle
            {
                rect.Width -= SystemInformation.VerticalScrollBarWidth; // <-- narrow the available space one more time since we now need a ScrollBar

                // Only sizes are recomputed; the positions from the first pass are kept, because
                // narrowing affects width, not the top edges.
                foreach (Control child in parent.Controls)
                {
                    if (!child.Visible)
                        continue;

                    size = child.GetPreferredSize(rect.Size);
                    if (!child.AutoSize) size.Width = rect.Width - child.Margin.Left - child.Margin.Right;
                    child.Size = size;
                }
            }

            return false; // <-- because there may be more components to layout (e.g. if Dock == Fill)
        }
    }
}
