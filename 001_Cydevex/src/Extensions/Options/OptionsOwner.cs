using System.Reactive.Subjects;
using Microsoft.Extensions.Options;

namespace Cydevex.Extensions.Options;

/// <summary>
/// Holds one settings record: read from the registry, and on each set saved there and published.
/// A subscriber first receives the current value.
/// </summary>
public abstract class OptionsOwner<T> : IOptionsMonitor<T>, IObservable<T> where T : OptionsRecordBase, new()
{
    private readonly JsonSettingRegistry _registry;
    private readonly BehaviorSubject<T> _subject;

    protected OptionsOwner(JsonSettingRegistry registry)
    {
        _registry = registry;
        _subject = new BehaviorSubject<T>(registry.Get<T>());
    }

    public T CurrentValue
    {
        get => _subject.Value;
        set
        {
            _registry.Set(value);
            _subject.OnNext(value);
        }
    }

    public T Get(string? name) => CurrentValue;

    public IDisposable? OnChange(Action<T, string?> listener) => _subject.Subscribe(x => listener(x, null));

    public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);
}
