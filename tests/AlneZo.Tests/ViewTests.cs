using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AlneZo.DataClasses;
using AlneZo.Support;
using ObjectList;
using Xunit;

namespace AlneZo.Tests
{
    public class ViewTests
    {
        static string[] Rows(ListView _view)
        {
            return _view.Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text).ToArray();
        }

        [Fact]
        public void DetailsViewShowsThePagerRows()
        {
            using (var view = new ObjectListView<KeyValuePair<string, string>>(new DetailsViewAdapter()))
            {
                new ObjectListObjectCollection<KeyValuePair<string, string>>(view, false)
                    .Set(DataDisplayHelper.PagerToDetailsList(new Pager("Wache 1") { PagerPhoneNumber = "0815" }));
                Assert.Equal(new[] { "Pagername:|Wache 1", "Pagernummer:|0815" }, Rows(view));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SetWithAShorterCollectionDropsTheSurplusRows(bool _stateImages)
        {
            using (var images = new ImageList())
            using (var view = new ObjectListView<KeyValuePair<string, string>>(new DetailsViewAdapter()))
            {
                view.UseStateImage = _stateImages;
                view.StateImageList = _stateImages ? images : null;
                var rows = new ObjectListObjectCollection<KeyValuePair<string, string>>(view, false);
                var group = new PagerGroup("Alle");
                group.Pagers.Add(new Pager("A"));
                rows.Set(DataDisplayHelper.PagerGroupToDetailsList(group).Concat(DataDisplayHelper.PagerToDetailsList(group.Pagers[0])).ToList());
                Assert.Equal(4, view.Items.Count);
                rows.Set(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("k", "v") });
                Assert.Equal(new[] { "k|v" }, Rows(view));
                Assert.False(view.CheckBoxes);
                Assert.Same(view.StateImageList, _stateImages ? images : null);
            }
        }

        [Fact]
        public void GroupWithoutPagersShowsAnEmptyReceiverText()
        {
            var group = new PagerGroup("Leer");
            Assert.Equal("", DataDisplayHelper.PagerGroupToListViewItem(group).SubItems[1].Text);
            using (var view = new ObjectListView<KeyValuePair<string, string>>(new DetailsViewAdapter()))
            {
                new ObjectListObjectCollection<KeyValuePair<string, string>>(view, false).Set(DataDisplayHelper.PagerGroupToDetailsList(group));
                Assert.Equal(new[] { "Gruppenname:|Leer", "Receiver:|" }, Rows(view));
            }
        }
    }
}
