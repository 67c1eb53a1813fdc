/*
 * Keeps a DataGrid's sort order in a list of CommonLibStandard.SortDescription and reapplies it
 * whenever a new ItemsSource is set. After each user sort, the view's sorting is copied into the
 * list. When the source changes, the new default view's sorting is rebuilt from that list, and
 * column sort arrows are set to match.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using CommonLibStandard;

namespace PokerShowdown
{
    public class SortedDataGrid : DataGrid
    {
        public List<CommonLibStandard.SortDescription> SortDescriptions { get; set; }

        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            // The base sort must run first so the view already holds the new order when it is read
            // back.
            base.OnSorting(eventArgs);
            UpdateSorting();
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            var view = CollectionViewSource.GetDefaultView(newValue);
            if (view == null) return;

            // The view is cleared even when the list is null, which leaves the new view unsorted.
            view.SortDescriptions.Clear();
            if (SortDescriptions == null) return;

            foreach (var s in SortDescriptions)
            {
                // The enums are cast by number, so both must use the same values.
                var sortDescription = new System.ComponentModel.SortDescription
                {
                    Direction = (ListSortDirection)s.SortOrder,
                    PropertyName = s.SortPropertyName
                };
                view.SortDescriptions.Add(sortDescription);

                // Only the first column with a matching SortMemberPath gets the arrow. If no
                // column matches, the view is still sorted but no arrow shows.
                var col = Columns.FirstOrDefault(c => c.SortMemberPath == sortDescription.PropertyName);

                if (col != null)
                {
                    col.SortDirection = sortDescription.Direction;
                }
            }
        }

        private void UpdateSorting()
        {
            var collectionView = CollectionViewSource.GetDefaultView(this.ItemsSource);

            SortDescriptions = collectionView.SortDescriptions.Select(
                x => new CommonLibStandard.SortDescription()
                {
                    SortOrder = (eListSortDirection)x.Direction,
                    SortPropertyName = x.PropertyName
                }).ToList();
        }
    }
}
