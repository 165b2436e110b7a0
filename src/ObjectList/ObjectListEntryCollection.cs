/*
 * Exposes the items of an ObjectListView<T> as two collection views, one over entries and one over
 * the wrapped objects. Neither keeps its own storage: every read and write goes straight to the
 * view's Items, and each ListViewItem carries its ObjectListEntry in Tag. Adding or replacing
 * creates the entry, clones the view's AdapterPrototype for the object, and calls UpdateItem on
 * the row. Bulk Set trims surplus rows from the end first and then overwrites or appends by index.
 * Membership tests compare by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

#pragma warning disable 1591

namespace ObjectList
{
    //==========================================================================================================================================================
    public class ObjectListEntryCollection<T> : ICollection<IObjectListEntry<T>>
    {
        #region fields
        /// <summary>
        /// The view whose Items back this collection; it must already have an AdapterPrototype,
        /// since every add and set clones it.
        /// </summary>
        private ObjectListView<T>   m_view;
        /// <summary>
        /// When true, each item created by Add is checked before it joins the view; this also
        /// covers rows that Set appends through Add.
        /// </summary>
        private bool                m_autoCheckNewItems;
        #endregion fields
        #region ctors
        public ObjectListEntryCollection( ObjectListView<T> _view, bool _autoCheckNewItem ) : base()
        {
            m_view = _view;
            m_autoCheckNewItems = _autoCheckNewItem;
        }
        #endregion ctors

        #region collection members
        #region ICollection<T> members
        public IEnumerator<IObjectListEntry<T>> GetEnumerator()
        {
            // Items whose Tag is not an entry are skipped, so enumeration can yield fewer elements
            // than Count reports.
            foreach ( ListViewItem item in m_view.Items )
            {
                if ( item.Tag is IObjectListEntry<T> )
                {
                    yield return ( item.Tag as IObjectListEntry<T> );
                }
            }
        }
        #endregion ICollection<T> members
        #region IEnumerable members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ( GetEnumerator() );
        }
        #endregion IEnumerable members

        #region public members
        /// <summary>
        /// Replaces the entry at _index with a fresh ObjectListEntry built from _newItem's object,
        /// reusing the existing ListViewItem; _newItem itself is not stored, so it will not match
        /// Contains or Remove afterwards. Any index outside 0..Count-1, such as -1 or Count,
        /// appends instead and returns the new last index.
        /// </summary>
        public int Set( int _index, IObjectListEntry<T> _newItem )
        {
            if ( _index >= 0 && _index < m_view.Items.Count )
            {
                ListViewItem item = m_view.Items[_index];
                // Reusing the item keeps its position in the list; only Tag gets a new entry with
                // a freshly cloned adapter.
                ObjectListEntry<T> newEntry = new ObjectListEntry<T>( _newItem.Object
                                                                         , item
                                                                         , m_view.AdapterPrototype.Clone( _newItem.Object )
                                                                         );
                item.Tag = newEntry;
                m_view.UpdateItem( item );
                return _index;
            }
            else
            {
                Add( _newItem );
                return ( m_view.Items.Count - 1 );
            }
        }
        /// <summary>
        /// Makes this view mirror _collection by position. Example: 5 rows here and 3 in
        /// _collection removes rows 4 and 3, then overwrites rows 0 to 2; with 2 rows here and 3
        /// there, rows 0 and 1 are overwritten and the third is appended through Add. The whole
        /// pass runs between BeginUpdate and EndUpdate.
        /// </summary>
        public void Set( ObjectListEntryCollection<T> _collection )
        {
            int index = 0;
            m_view.BeginUpdate();
            if ( _collection.Count < m_view.Items.Count )
            {
                bool  checkBoxes = m_view.CheckBoxes;
                ImageList imageList = m_view.StateImageList;
                // While rows are removed, any state image list is detached and check boxes are
                // switched on; both settings are saved above and restored afterwards.
                if ( m_view.UseStateImage )
                {
                    m_view.StateImageList = null;
                    m_view.CheckBoxes     = true;
                }

                // Removal runs from the last row so lower indices stay valid.
                while ( _collection.Count < m_view.Items.Count )
                {
                    RemoveItem( m_view.Items.Count - 1 );
                }

                if ( m_view.UseStateImage )
                {
                    m_view.CheckBoxes     = checkBoxes;
                    m_view.StateImageList = imageList;
                }

            }
            // Each element is cast to ObjectListEntry<T>; Set then builds a new entry from its
            // object, so the source view's entries are not shared.
            foreach ( ObjectListEntry<T> entry in  _collection )
            {
                Set( index, entry );
                ++index;
            }
            m_view.EndUpdate();
        }
        /// <summary>
        /// Builds a new item and entry rather than storing _newEntry; the object is shared and the
        /// adapter is cloned. Tag is set before the item joins the view, so the row is never in the
        /// list without its entry.
        /// </summary>
        public void Add( IObjectListEntry<T> _newEntry )
        {
            ListViewItem item = new ListViewItem();
            ObjectListEntry<T> newEntry = new ObjectListEntry<T>( _newEntry.Object
                                                                     , item
                                                                     , m_view.AdapterPrototype.Clone( _newEntry.Object ) );
            item.Tag = newEntry;
            if ( m_autoCheckNewItems )
            {
                item.Checked = true;
            }
            m_view.Items.Add( item );
            m_view.UpdateItem( item );
        }
        /// <summary>
        /// Removes every row; the entries go with their items, since they live only in Tag.
        /// </summary>
        public void Clear()
        {
            m_view.Items.Clear();
        }
        /// <summary>
        /// Reference comparison against Tag: only entry objects obtained from this collection, for
        /// example by enumeration, can match.
        /// </summary>
        public bool Contains( IObjectListEntry<T> _entry )
        {
            foreach ( ListViewItem item in m_view.Items )
            {
                if ( ReferenceEquals( item.Tag, _entry ) )
                {
                    return ( true );
                }
            }
            return ( false );
        }
        public void CopyTo( IObjectListEntry<T>[] _array, int _arrayIndex )
        {
            CopyTo( (Array)_array, _arrayIndex );
        }
        /// <summary>
        /// Throws on a null array, a negative start index, or too little room for Count elements;
        /// for example, length 10 at index 8 fails once there are 3 rows. Rows whose Tag is not an
        /// entry are written as null.
        /// </summary>
        public void CopyTo( Array _array, int _arrayIndex )
        {
            if ( _array == null )
            {
                throw ( new ArgumentNullException() );
            }
            if ( _arrayIndex < 0 )
            {
                throw ( new ArgumentOutOfRangeException() );
            }
            if ( ( _array.Length - _arrayIndex ) < m_view.Items.Count )
            {
                throw ( new ArgumentException( "Collection too large!" ) );
            }
            foreach ( ListViewItem item in m_view.Items )
            {
                _array.SetValue( item.Tag as IObjectListEntry<T>, _arrayIndex++ );
            }
        }
        /// <summary>
        /// Removes the first row whose Tag is this exact entry and reports whether one was found.
        /// </summary>
        public bool Remove( IObjectListEntry<T> _object )
        {
            foreach ( ListViewItem item in m_view.Items )
            {
                if ( ReferenceEquals( item.Tag, _object ) )
                {
                    RemoveItem( item );
                    return ( true );
                }
            }
            return ( false );
        }
        /// <summary>
        /// Counts all rows, including any without an entry in Tag.
        /// </summary>
        public int Count
        {
            get
            {
                return ( m_view.Items.Count );
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return ( m_view.Items.IsReadOnly );
            }
        }
        /// <summary>
        /// Returns null, matching IsSynchronized being false.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return ( null );
            }
        }
        public bool IsSynchronized
        {
            get
            {
                return ( false );
            }
        }

        #endregion public members

        #region private members
        /// <summary>
        /// Out-of-range indices are ignored without error.
        /// </summary>
        private void RemoveItem( int _index )
        {
            if ( _index >= 0 && _index < m_view.Items.Count )
            {
                RemoveItem( m_view.Items[ _index ] );
            }
        }
        private void RemoveItem( ListViewItem _item )
        {
            m_view.Items.Remove(_item);
        }
        #endregion private members
        #endregion collection members
    }
    //=======================================================================================================================================================


    //==========================================================================================================================================================
    public class ObjectListObjectCollection<T> : ICollection, IEnumerable<T>
    {
        #region fields
        /// <summary>
        /// Same storage model as ObjectListEntryCollection, but the elements are the wrapped
        /// objects of type T; each row's entry is created here and hidden from callers. This is the
        /// view whose Items back the collection.
        /// </summary>
        private ObjectListView<T>   m_view;
        private bool                m_autoCheckNewItems;
        #endregion fields
        #region ctors
        public ObjectListObjectCollection( ObjectListView<T> _view, bool _autoCheckNewItem ) : base()
        {
            m_view              = _view;
            m_autoCheckNewItems = _autoCheckNewItem;
            m_view.Resize      += new EventHandler(m_view_Resize);
        }
        #endregion ctors
        
        private void m_view_Resize(object sender, EventArgs e)
        {
        }

        #region collection members
        #region ICollection<T> members
        /// <summary>
        /// Reads entry.Object without checking Tag, so every row is expected to carry an entry
        /// here.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach ( ListViewItem item in m_view.Items )
            {
                IObjectListEntry<T> entry = ( item.Tag as IObjectListEntry<T> );
                yield return ( entry.Object );
            }
        }
        #endregion ICollection<T> members
        #region IEnumerable members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ( GetEnumerator() );
        }
        #endregion IEnumerable members

        #region public members
        /// <summary>
        /// Wraps _newObject in a new entry on the existing item at _index, or appends through Add
        /// when the index is outside 0..Count-1, returning the row the object ended up in.
        /// </summary>
        public int Set( int _index, T _newObject )
        {
            if ( _index >= 0 && _index < m_view.Items.Count )
            {
                ListViewItem item = m_view.Items[_index];
                IObjectListEntry<T> newEntry = new ObjectListEntry<T>( _newObject
                                                                         , item
                                                                         , m_view.AdapterPrototype.Clone( _newObject )
                                                                         );
                item.Tag = newEntry;
                m_view.UpdateItem( item );
                return _index;
            }
            else
            {
                Add( _newObject );
                return ( m_view.Items.Count - 1 );
            }
        }
        /// <summary>
        /// Same trim-then-overwrite pass as the entry collection's Set, with layout also suspended
        /// for the duration. With 4 rows and a 6-element collection, rows 0 to 3 are replaced and
        /// two rows are appended.
        /// </summary>
        public void Set( ICollection<T> _collection )
        {
            m_view.SuspendLayout();
            m_view.BeginUpdate();
            if ( _collection.Count < m_view.Items.Count )
            {
                bool  checkBoxes = m_view.CheckBoxes;
                ImageList imageList = m_view.StateImageList;
                if ( m_view.UseStateImage )
                {
                    m_view.StateImageList = null;
                    m_view.CheckBoxes     = true;
                }

                // Trims from the end until the row count equals _collection.Count.
                while ( _collection.Count < m_view.Items.Count )
                {
                    RemoveItem( m_view.Items.Count - 1 );
                }

                if ( m_view.UseStateImage )
                {
                    m_view.CheckBoxes     = checkBoxes;
                    m_view.StateImageList = imageList;
                }
            }
            {
                int index = 0;
                foreach ( T elem in _collection )
                {
                    Set( index, elem );
                    ++index;
                }
            }

            m_view.EndUpdate();
            m_view.ResumeLayout();
        }
        /// <summary>
        /// Returns item.Index, the position the view assigned to the new row.
        /// </summary>
        public int Add( T _newObject )
        {
            ListViewItem item     = new ListViewItem();
            ObjectListEntry<T> newEntry = new ObjectListEntry<T>( _newObject
                                                              , item
                                                              , m_view.AdapterPrototype.Clone( _newObject ) );
            item.Tag    = newEntry;
            if ( m_autoCheckNewItems )
            {
                item.Checked = true;
            }
            m_view.Items.Add( item );
            m_view.UpdateItem( item );
            return ( item.Index );
        }
        /// <summary>
        /// Like calling Add for each element, but inside one SuspendLayout and BeginUpdate pair,
        /// and with no indices returned.
        /// </summary>
        public void AddRange( IEnumerable<T> _range )
        {
            m_view.SuspendLayout();
            m_view.BeginUpdate();
            foreach ( T elem in  _range )
            {
                ListViewItem item     = new ListViewItem();
                ObjectListEntry<T> newEntry = new ObjectListEntry<T>( elem
                                                                  , item
                                                                  , m_view.AdapterPrototype.Clone( elem ) );
                item.Tag    = newEntry;
                if ( m_autoCheckNewItems )
                {
                    item.Checked = true;
                }
                m_view.Items.Add( item );
                m_view.UpdateItem( item );
            }
            m_view.EndUpdate();
            m_view.ResumeLayout();
        }
        public void Clear()
        {
            m_view.Items.Clear();
        }
        /// <summary>
        /// True only if some row's entry holds this very instance; an equal but distinct T does not
        /// match, and rows without an entry are skipped.
        /// </summary>
        public bool Contains( T _object )
        {
            foreach ( ListViewItem item in m_view.Items )
            {
                IObjectListEntry<T> entry = item.Tag as IObjectListEntry<T>;
                if ( entry != null )
                {
                    if ( ReferenceEquals( entry.Object, _object ) )
                    {
                        return ( true );
                    }
                }
            }
            return ( false );
        }
        public void CopyTo( T[] _array, int _arrayIndex )
        {
            CopyTo( (Array)_array, _arrayIndex );
        }
        public void CopyTo( Array _array, int _arrayIndex )
        {
            if ( _array == null )
            {
                throw ( new ArgumentNullException() );
            }
            if ( _arrayIndex < 0 )
            {
                throw ( new ArgumentOutOfRangeException() );
            }
            // The room check uses Count, but rows without an entry are skipped when copying, so
            // fewer slots than Count may be filled.
            if ( ( _array.Length - _arrayIndex ) < m_view.Items.Count )
            {
                throw ( new ArgumentException( "Collection too large!" ) );
            }
            foreach ( ListViewItem item in m_view.Items )
            {
                IObjectListEntry<T> entry = item.Tag as IObjectListEntry<T>;
                if ( entry != null )
                {
                    _array.SetValue( entry.Object, _arrayIndex++ );
                }
            }
        }
        /// <summary>
        /// Removes only the first row holding this instance, compared by reference.
        /// </summary>
        public bool Remove( T _object )
        {
            foreach ( ListViewItem item in m_view.Items )
            {
                IObjectListEntry<T> entry = item.Tag as IObjectListEntry<T>;
                if ( entry != null )
                {
                    if ( ReferenceEquals( entry.Object, _object ) )
                    {
                        RemoveItem( item );
                        return ( true );
                    }
                }
            }
            return ( false );
        }
        public int Count
        {
            get
            {
                return ( m_view.Items.Count );
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return ( m_view.Items.IsReadOnly );
            }
        }
        public object SyncRoot
        {
            get
            {
                return ( null );
            }
        }
        public bool IsSynchronized
        {
            get
            {
                return ( false );
            }
        }

        #endregion public members

        #region private members
        /// <summary>
        /// Out-of-range indices are ignored without error.
        /// </summary>
        private void RemoveItem( int _index )
        {
            if ( _index >= 0 && _index < m_view.Items.Count )
            {
                RemoveItem( m_view.Items[ _index ] );
            }
        }
        private void RemoveItem( ListViewItem _item )
        {
            m_view.Items.Remove(_item);
        }
        #endregion private members
        #endregion collection members
    }
    //=======================================================================================================================================================
}

#pragma warning restore 1591
