/*
 * Holds loader candidates and picks the highest-priority one.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Cydevex.JukeDoX.FileList.Factory;

public sealed class LoaderCandidates : Collection<LoaderCandidate>
{
    /// <summary>
    /// When priorities are equal, the earliest added candidate wins.
    /// </summary>
    public LoaderCandidate GetCandidate() => this.MaxBy(static x => x.Priority);
}
