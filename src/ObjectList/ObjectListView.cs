using System.Windows.Forms;

namespace ObjectList
{
    /// <summary>
    /// A details ListView whose columns come from an adapter prototype; each row's Tag is an entry
    /// whose adapter gives the row's texts. Fill it through ObjectListObjectCollection or
    /// ObjectListEntryCollection.
    /// </summary>
    public class ObjectListView<T> : ListView
    {
        private IViewAdapter<T> m_adapterPrototype;

        public ObjectListView( IViewAdapter<T> _adapterPrototype )
        {
            m_adapterPrototype = _adapterPrototype;
            View          = View.Details;
            FullRowSelect = true;
            for ( int i = 0; i < _adapterPrototype.GetCount(); ++i )
            {
                Columns.Add( _adapterPrototype.GetName(i), _adapterPrototype.GetWidth(i) );
            }
        }

        /// <summary>
        /// The adapter that the collections clone for each new row.
        /// </summary>
        public IViewAdapter<T> AdapterPrototype
        {
            get { return ( m_adapterPrototype ); }
        }

        /// <summary>
        /// True if rows show their adapter's state image from StateImageList. It stays as set while
        /// the collections detach the list, so they can restore it.
        /// </summary>
        public bool UseStateImage { get; set; }

        /// <summary>
        /// Writes the texts and images of the item's entry (its Tag) into the item.
        /// </summary>
        public void UpdateItem( ListViewItem _item )
        {
            IViewAdapter<T> adapter = (IViewAdapter<T>)_item.Tag;
            for ( int i = 0; i < adapter.GetCount(); ++i )
            {
                if ( i < _item.SubItems.Count )
                {
                    _item.SubItems[i].Text = adapter.GetText(i);
                }
                else
                {
                    _item.SubItems.Add( adapter.GetText(i) );
                }
                // A negative width sizes the column to its texts, so it is set again with them.
                if ( adapter.GetWidth(i) < 0 && i < Columns.Count )
                {
                    Columns[i].Width = adapter.GetWidth(i);
                }
            }
            _item.ImageIndex = adapter.ImageIndex;
            if ( UseStateImage )
            {
                _item.StateImageIndex = adapter.StateImageIndex;
            }
        }
    }
}
