using System.Drawing;
using System.Windows.Forms;

namespace ObjectList
{
    /// <summary>
    /// Tells an ObjectListView the columns (count, names, widths) and one object's texts and images.
    /// </summary>
    public interface IViewAdapter<T>
    {
        string GetText( int _parameter );
        string GetName( int _parameter );
        int GetCount();
        int GetWidth( int _parameter );
        bool UseControl( int _parameter );
        Control CreateControl( int _parameter );
        bool DrawControlBorder( ref Color _color );
        void UpdateControl( int _parameter, Control _control );
        void DisposeControl( int _parameter, Control _control );
        /// <summary>
        /// Returns a new adapter of the same kind for the given object.
        /// </summary>
        IViewAdapter<T> Clone( T _object );
        int ImageIndex { get; }
        int StateImageIndex { get; }
    }
}
