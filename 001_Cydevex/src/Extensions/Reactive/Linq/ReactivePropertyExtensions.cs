using Reactive.Bindings;

namespace Cydevex.Extensions.Reactive.Linq;

public static class ReactivePropertyExtensions
{
    /// <summary>
    /// A settable property that starts at initialValue and takes every value the source publishes.
    /// Disposing it ends the subscription.
    /// </summary>
    public static ReactivePropertySlim<T> ToReactivePropertySlim<T>(this IObservable<T> source, T initialValue)
    {
        var property = new ReactivePropertySlim<T>(initialValue);
        var subscription = source.Subscribe(x => property.Value = x);
        property.Subscribe(_ => { }, subscription.Dispose);
        return property;
    }
}
