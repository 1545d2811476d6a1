/*
 * Wraps each ObservableCollection mutation in one private lock, and makes enumeration copy the
 * list under that same lock. Iterating that copy is unaffected by later changes. The new
 * GetEnumerator hides the base method, so it is used only when the variable's static type is this
 * class.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Cydevex.Extensions.Collections.ObjectModel;

/// <summary>
/// An ObservableCollection whose changes are made one at a time under a lock, and whose
/// enumeration is a snapshot.
/// </summary>
public class ObservableLockList<T> : ObservableCollection<T>
{
    private readonly object _lock = new();

    /// <summary>
    /// Makes PropertyChanged public by forwarding to the collection's explicit
    /// INotifyPropertyChanged event.
    /// </summary>
    public new event PropertyChangedEventHandler? PropertyChanged
    {
        add => ((INotifyPropertyChanged)this).PropertyChanged += value;
        remove => ((INotifyPropertyChanged)this).PropertyChanged -= value;
    }

    public new IEnumerator<T> GetEnumerator()
    {
        lock (_lock) return this.ToList().GetEnumerator();
    }

    protected override void InsertItem(int index, T item) { lock (_lock) base.InsertItem(index, item); }

    protected override void RemoveItem(int index) { lock (_lock) base.RemoveItem(index); }

    protected override void SetItem(int index, T item) { lock (_lock) base.SetItem(index, item); }

    protected override void MoveItem(int oldIndex, int newIndex) { lock (_lock) base.MoveItem(oldIndex, newIndex); }

    protected override void ClearItems() { lock (_lock) base.ClearItems(); }
}
