/*
 * Binds one object of type T to the ListViewItem that shows it and to the view adapter made for
 * it. The collections in ObjectListEntryCollection create one entry per item and store it in the
 * item's Tag. Every IViewAdapter member here just forwards to that adapter, so the entry can be
 * handed wherever an adapter is expected.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ObjectList
{
    //===========================================================================================================================================
    internal class ObjectListEntry<T> : IObjectListEntry<T>, IViewAdapter<T>
    {
        #region fields
        private T               m_object;
        private ListViewItem    m_item;
        /// <summary>
        /// Per-entry adapter; the collections pass in a clone of the view's AdapterPrototype made
        /// for this entry's object.
        /// </summary>
        private IViewAdapter<T> m_adapter;
        #endregion
        #region ctors
        public ObjectListEntry( T  _object
                              , ListViewItem  _item
                              , IViewAdapter<T>  _adapter )
        {
            m_object  = _object;
            m_item    = _item;
            m_adapter = _adapter;
        }
        #endregion
        #region IObjectListEntry members
        public T Object
        {
            get
            {
                return m_object;
            }
            // Replaces only the stored object; the adapter and the item are left as they were, and
            // nothing here asks the view to redraw.
            set
            {
                m_object = value;
            }
        }
        /// <summary>
        /// Read-only: the item is fixed for the entry's lifetime.
        /// </summary>
        public ListViewItem Item
        {
            get
            {
                return m_item;
            }
        }
        #endregion
        #region IViewAdapter members
        public string GetText(int _parameter)
        {
            return ( m_adapter.GetText(_parameter) );
        }
        public string GetName(int _parameter)
        {
            return ( m_adapter.GetName(_parameter) );
        }
        public int GetCount()
        {
            return ( m_adapter.GetCount() );
        }
        public int GetWidth(int _parameter)
        {
            return ( m_adapter.GetWidth(_parameter) );
        }
        public bool UseControl( int _parameter )
        {
            return ( m_adapter.UseControl(_parameter) );
        }
        public Control CreateControl( int _parameter )
        {
            return ( m_adapter.CreateControl(_parameter) );
        }
        public bool DrawControlBorder( ref Color _color )
        {
            return ( m_adapter.DrawControlBorder( ref _color ) );
        }
        public void UpdateControl( int _parameter, Control _control )
        {
            m_adapter.UpdateControl( _parameter, _control );
        }
        public void DisposeControl( int _parameter, Control _control )
        {
            m_adapter.DisposeControl( _parameter, _control );
        }
        /// <summary>
        /// Returns a new adapter from the inner adapter for the given object, not a new entry.
        /// </summary>
        public IViewAdapter<T> Clone( T _object )
        {
            return ( m_adapter.Clone(_object) );
        }
        public int ImageIndex
        {
            get { return ( m_adapter.ImageIndex ); }
        }
        public int StateImageIndex
        {
            get { return ( m_adapter.StateImageIndex ); }
        }
        #endregion
    }
    //==========================================================================================================================================
}
