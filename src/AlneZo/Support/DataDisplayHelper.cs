/*
 * Turns Pager and PagerGroup objects into forms for display: multi-line text, key/value lists for
 * DetailsViewAdapter, and ListView rows. Labels pass through MainWindow._Text or the
 * multiLanguage._Text conversion, while names and numbers are shown as stored. It also formats a
 * byte setting in which 0 means automatic.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AlneZo.DataClasses;

namespace AlneZo.Support
{
    public static class DataDisplayHelper
	{
        /// <summary>
        /// The key passes through the multiLanguage._Text conversion before it is stored; the value
        /// is stored unchanged.
        /// </summary>
        private static void AddDetails(List<KeyValuePair<string, string>> _details, string _key, string _value)
        {
            _details.Add(new KeyValuePair<string, string>((string)(multiLanguage._Text)_key, _value));
        }

        public static string PagerToDescription(Pager _pager)
        {
            // Each line ends with "\n", so the result always ends with a line break.
            string text = MainWindow._Text("Pagername:") + " " + _pager.PagerName + "\n";
            text = text + MainWindow._Text("Pagernummer:") + " " + _pager.PagerPhoneNumber + "\n";

            return text;
        }

        public static List<KeyValuePair<string, string>> PagerToDetailsList(Pager _pager)
        {
            List<KeyValuePair<string, string>> details = new List<KeyValuePair<string, string>>();

            AddDetails(details, "Pagername:", _pager.PagerName);
            AddDetails(details, "Pagernummer:", _pager.PagerPhoneNumber);

            return details;
        }

		public static ListViewItem PagerToListViewItem(Pager _pager)
		{
			ListViewItem result = new ListViewItem();

			result.Text = _pager.PagerName;
			result.SubItems.Add(_pager.PagerPhoneNumber);

            // Index into the image list of the ListView that shows the item.
            result.ImageIndex = 2;

			return result;
		}

        public static ListViewItem PagerGroupToListViewItem(PagerGroup _group)
		{
			ListViewItem result = new ListViewItem();
            string receivers = "";
			
            result.Text = _group.GroupName;

            // Each name is followed by "; ", so pagers A and B give "A; B; " and an empty group
            // gives "".
            foreach (Pager pager in _group.Pagers)
            {
                receivers += pager.PagerName + "; ";
            }
            result.SubItems.Add(receivers);

            result.ImageIndex = 5;

			return result;
		}

        public static List<KeyValuePair<string, string>> PagerGroupToDetailsList(PagerGroup _group)
        {
            List<KeyValuePair<string, string>> details = new List<KeyValuePair<string, string>>();
            string receivers = "";

            AddDetails(details, "Gruppenname:", _group.GroupName);

            // Builds the receiver string the same way as PagerGroupToListViewItem.
            _group.Pagers.ForEach(delegate(Pager p)
                {
                    receivers += p.PagerName + "; ";
                });
            AddDetails(details, "Receiver:", receivers);

            return details;
        }

        /// <summary>
        /// 0 means automatic; otherwise the value itself, e.g. 7 -&gt; "7", 12 -&gt; "12".
        /// </summary>
        public static string CynetoSettingsToString(byte setting)
        {
            if (setting == 0)
            {
                return "Auto";
            }
            else
            {
                return setting.ToString();
            }
        }
	}
}
