using System.Reactive.Disposables;

namespace Cydevex.JukeDoX.FileList
{
    // Written by hand for [Disposable("_d")]: no generator exists.
    public partial class FileListItemCollection
    {
        private readonly CompositeDisposable _d = new();

        public void Dispose() => _d.Dispose();
    }
}
