/*
 * Holds a read-only snapshot of one tutorial requirement and its progress fraction; a fraction of
 * 1 or more counts as complete.
 */
using System;
using FullInspector;
using UniRx;


public class BuilderTutorialProgress
{
    public readonly BuilderTutorialRequirement requirement;
    public readonly float progress;

    public BuilderTutorialProgress(BuilderTutorialRequirement requirement, float progress)
    {
        this.requirement = requirement;
        this.progress = progress;
    }

    public bool Complete
    {
        get { return progress >= 1f; }
    }

    public override string ToString()
    {
        // P0 rounds to a whole percent, so 0.333 shows as 33%; spaces that some cultures insert
        // before the sign are stripped.
        return string.Format("{0}[{1}@{2}]",
                             base.ToString(),
                             requirement.segmentType,
                             progress.ToString("P0").Replace(" ", string.Empty));
    }
}
