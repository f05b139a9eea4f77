/*
 * Keeps an ObservableCollection ordered by SortingSelector. After an Add, Remove or Replace, it
 * orders the items by the selector and moves the first out-of-place item to its sorted position.
 * The Move action is excluded so that its own notification does not start another sort.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace IRIS.Utilites
{
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public Func<T, Object> SortingSelector { get; set; }
        /// <summary>
        /// Defaults to false, which sorts in descending order unless it is set.
        /// </summary>
        public bool Ascending { get; set; }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            if (e.Action != NotifyCollectionChangedAction.Reset
                && e.Action != NotifyCollectionChangedAction.Move
                && SortingSelector != null)
            {
                // Get sorted item list
                var itemsWithIndex = this.Select((item, index) => (item, index));
                var sortedItems = this.Ascending ? itemsWithIndex.OrderBy(tuple => this.SortingSelector(tuple.item))
                                                  : itemsWithIndex.OrderByDescending(tuple => this.SortingSelector(tuple.item));

                // Move the first misplaced item
                using (var misplaced = sortedItems.Select((tuple, index) => (oldIndex: tuple.index, newIndex: index)).Where((o) => o.oldIndex != o.newIndex).GetEnumerator())
                {
                    if (misplaced.MoveNext())
                    {
                        // For example, adding 2 to the ascending list [1,3,5] gives [1,3,5,2]. The
                        // first item out of place is index 3, which should be at index 1, so
                        // Move(3,1) restores [1,2,3,5].
                        this.Move(misplaced.Current.oldIndex, misplaced.Current.newIndex);
                    }
                }
            }
        }
    }
}
