/*
 * Wraps an ObservableLockList of FileListItem as a read-only list that passes its
 * CollectionChanged and PropertyChanged subscriptions straight through, and adds two reactive
 * flags for whether any or all items are selected. Adding and inserting use DocumentOrigin as the
 * identity: items whose origin is already listed are skipped, and repeats within one call collapse
 * to the first. Removal instead matches the items themselves. The flag subscriptions are added to
 * _d, the field named in the class attribute.
 */
using Cydevex.Extensions.Collections.ObjectModel;
using Cydevex.Extensions.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Reactive.Bindings.Helpers;
using System.Reactive.Linq;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive.Disposables;

namespace Cydevex.JukeDoX.FileList
{
    [Cydevex.SourceGenerators.Disposable.Disposable("_d")]
    public partial class FileListItemCollection : IReadOnlyList<FileListItem>, INotifyCollectionChanged, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Every read, event and change goes through this single list, so the flags see exactly
        /// what subscribers see.
        /// </summary>
        private readonly ObservableLockList<FileListItem> _list;

        public ReadOnlyReactivePropertySlim<bool> AnySelected { get; }

        public ReadOnlyReactivePropertySlim<bool> AllSelected { get; }

        public FileListItemCollection()
        {
            _list = new ObservableLockList<FileListItem>();

            // Recomputed from the whole list on every Selected change of any item, not just the
            // one that fired, and on every change of the list, since a removal fires no Selected
            // change. The seed covers the state at construction, so an empty list starts
            // as false. DistinctUntilChanged suppresses repeats.
            var changed = _list.ObserveElementObservableProperty(x => x.Selected).ToUnit().Merge(_list.CollectionChangedAsObservable().ToUnit());
            AnySelected = changed.Select(_ => _list.Any(i => i.Selected.Value)).ToReadOnlyReactivePropertySlim(_list.Any(x => x.Selected.Value), mode: ReactivePropertyMode.DistinctUntilChanged).AddTo(_d);

            // On an empty list All returns true, so AllSelected is true at construction and again
            // once the last item is removed.
            AllSelected = changed.Select(_ => _list.All(i => i.Selected.Value)).ToReadOnlyReactivePropertySlim(_list.All(x => x.Selected.Value), mode: ReactivePropertyMode.DistinctUntilChanged).AddTo(_d);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add => _list.CollectionChanged += value;
            remove => _list.CollectionChanged -= value;
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add => _list.PropertyChanged += value;
            remove => _list.PropertyChanged -= value;
        }

        public IEnumerator<FileListItem> GetEnumerator() => _list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int Count => _list.Count;

        public FileListItem this[int index] => _list[index];

        /// <summary>
        /// The Where is deferred, so selection is read when the result is enumerated, not when this
        /// is called.
        /// </summary>
        public IEnumerable<FileListItem> SelectedItems() => this.Where(x => x.Selected.Value);

        public bool TryAdd(params FileListItem[] items)
        {
            // Example: the list holds A, and the call passes A, B and B2, where B2 has B's origin.
            // A is dropped as already present, DistinctBy keeps B over B2, and only B is added. If
            // nothing is left, the list is untouched and false is returned.
            var filtered = items.Where(x => _list.Any(item => x.DocumentOrigin.Equals(item.DocumentOrigin)) is false).DistinctBy(x => x.DocumentOrigin).ToArray();
            if (filtered.IsEmpty())
            {
                return false;
            }

            foreach (var item in filtered)
            {
                _list.Add(item);
            }
            return filtered.Any();
        }

        public bool TryInsert(int position, params FileListItem[] items)
        {
            var filtered = items.Where(x => _list.Any(item => x.DocumentOrigin.Equals(item.DocumentOrigin)) is false).DistinctBy(x => x.DocumentOrigin).ToArray();
            if (filtered.IsEmpty())
            {
                return false;
            }

            // Items are placed at position, position+1 and so on, keeping their given order.
            // Example: inserting B and C at 2 puts B at 2 and C at 3.
            foreach (var (item, index) in filtered.WithIndex())
            {
                _list.Insert(position + index, item);
            }
            return filtered.Any();
        }

        public bool TryRemove(params FileListItem[] items)
        {
            // Membership uses the list's Contains on the items themselves, not DocumentOrigin, so
            // a different item with the same origin is not removed.
            var filtered = items.Where(x => _list.Contains(x)).ToArray();
            if (filtered.IsEmpty())
            {
                return false;
            }

            foreach (var item in filtered)
            {
                _list.Remove(item);
            }
            return filtered.Any();
        }

        public bool Move(FileListItem item, int move)
        {
            var index = _list.IndexOf(item);
            // move is an offset from the current index, not a target. Example: index 3 and move -1
            // give 2; index 0 and move -1 give -1, which fails the range check and returns false.
            var moveIndex = index + move;
            if (moveIndex < 0 || moveIndex >= _list.Count)
            {
                return false;
            }
            _list.Move(index, moveIndex);
            return true;
        }
    }
}
