using Reactive.Bindings;

namespace Cydevex.JukeDoX.FileList;

/// <summary>
/// The item whose document is being read.
/// </summary>
public sealed class FileListSelector
{
    private readonly ReactivePropertySlim<FileListItem?> _selected = new();

    public IReadOnlyReactiveProperty<FileListItem?> Selected => _selected;

    public void Select(FileListItem? item) => _selected.Value = item;
}
