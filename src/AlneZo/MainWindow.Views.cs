/*
 * Builds the main window's layout: the pager list above the pager group list on the left, and a
 * details list on the right. Each list item carries its Pager or PagerGroup in Tag. Selecting an
 * item refills the shared details collection from that object. fillViews needs the controls from
 * initViews and must run again whenever the configuration lists change.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AlneZo.DataClasses;
using AlneZo.Support;
using ObjectList;

namespace AlneZo
{
    /// <summary>
    /// The views: the configuration's pagers and pager groups, and beside them the details of the
    /// one selected.
    /// </summary>
    public partial class MainWindow
    {
        ListView m_pagerView, m_pagerGroupView;
        ObjectListObjectCollection<KeyValuePair<string, string>> m_details;

        void initViews()
        {
            m_pagerView = newListView("pagers", _Text("Pagername"), _Text("Pagernummer"));
            m_pagerView.ShowItemToolTips = true;
            // The event also fires for the item being deselected. Only a selection replaces the
            // details, so the old details stay until another item is picked.
            m_pagerView.ItemSelectionChanged += (s, e) =>
            {
                if (e.IsSelected)
                    m_details.Set(DataDisplayHelper.PagerToDetailsList((Pager)e.Item.Tag));
            };
            m_pagerGroupView = newListView("pagerGroups", _Text("Gruppenname"), _Text("Receiver"));
            m_pagerGroupView.ItemSelectionChanged += (s, e) =>
            {
                if (e.IsSelected)
                    m_details.Set(DataDisplayHelper.PagerGroupToDetailsList((PagerGroup)e.Item.Tag));
            };
            ObjectListView<KeyValuePair<string, string>> detailsView =
                new ObjectListView<KeyValuePair<string, string>>(new DetailsViewAdapter()) { Name = "details", Height = 200 };
            m_details = new ObjectListObjectCollection<KeyValuePair<string, string>>(detailsView, false);
            StackPanel detailsPanel = new StackPanel() { Dock = DockStyle.Fill };
            detailsPanel.Controls.Add(detailsView);
            SplitContainer lists = new SplitContainer() { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            lists.Panel1.Controls.Add(m_pagerView);
            lists.Panel2.Controls.Add(m_pagerGroupView);
            // Size is set before SplitterDistance so that half the client width falls inside the
            // container when the distance is applied.
            SplitContainer split = new SplitContainer() { Dock = DockStyle.Fill, Size = ClientSize, SplitterDistance = ClientSize.Width / 2 };
            split.Panel1.Controls.Add(lists);
            split.Panel2.Controls.Add(detailsPanel);
            Controls.Add(split);
            // The filled split must be at the front of the z-order. WinForms then docks the other
            // controls, such as the status strip, first, and the split takes the space that
            // remains.
            split.BringToFront();
        }

        static ListView newListView(string _name, string _column1, string _column2)
        {
            // With MultiSelect and HideSelection off, each list keeps one visible selection, and
            // the details follow it even when the list loses focus.
            ListView view = new ListView() { Name = _name, Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            view.Columns.Add(_column1, 150);
            view.Columns.Add(_column2, 200);
            return view;
        }

        /// <summary>
        /// Fills the lists from the configuration and empties the details.
        /// </summary>
        void fillViews()
        {
            m_pagerView.Items.Clear();
            m_pagerGroupView.Items.Clear();
            // The details are emptied because the object they came from may no longer be in the
            // lists.
            m_details.Clear();
            foreach (Pager pager in m_pagerList)
            {
                ListViewItem item = DataDisplayHelper.PagerToListViewItem(pager);
                item.Tag = pager;
                item.ToolTipText = DataDisplayHelper.PagerToDescription(pager);
                m_pagerView.Items.Add(item);
            }
            foreach (PagerGroup group in m_pagerGroupList)
            {
                ListViewItem item = DataDisplayHelper.PagerGroupToListViewItem(group);
                item.Tag = group;
                m_pagerGroupView.Items.Add(item);
            }
        }
    }
}
