using Cydevex.Documents.DataModel.Loading;
using Cydevex.Extensions.IO;

namespace Cydevex.JukeDoX.FileList.Factory;

/// <summary>
/// A loader that can load the origin, with its priority among the others.
/// </summary>
public sealed record LoaderCandidate(int Priority, LoaderCompatibility Compatibility, DocumentOrigin DocumentOrigin, IFileDataLoader Loader);
