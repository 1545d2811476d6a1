using System.Reactive.Disposables;

namespace Cydevex.JukeDoX.FileList
{
    // Written by hand for [Disposable]: no generator exists.
    public sealed partial class DocumentSelector : IDisposable
    {
        private readonly CompositeDisposable _d = new();

        public void Dispose() => _d.Dispose();
    }
}
