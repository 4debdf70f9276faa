/*
 * Counts the attached connectors of one segment type under a root segment and turns that count
 * into a progress stream for the builder tutorial. OnProgress recomputes the count once at
 * subscription and again on each container attachment, emits only increases, and ends with a final
 * 1. OnCompleted reduces that stream to a single signal when it ends. _connectedCount is shared by
 * every stream this instance builds.
 */
using System;
using FullInspector;
using LinqTools;
using UniRx;
using UnityEngine;


public class BuilderTutorialRequirement
{
    public readonly ModelSegmentType segmentType;
    public readonly int requiredCount;
    /// <summary>
    /// Highest count reported so far; it is never reset, so a later OnProgress stream only reports
    /// counts above it.
    /// </summary>
    private int _connectedCount;
    
    
    public BuilderTutorialRequirement(ModelSegmentType segmentType,
                                      int requiredCount = 1)
    {
        this.segmentType = segmentType;
        this.requiredCount = requiredCount;
    }

    public int GetCountAttached(ModelSegment rootSegment)
    {
        return rootSegment.GetAllConnectors(true)
                          .Count(x => ModelSegment.IsAttached(x) &&
                                      ModelSegment.GetConnectorType(x) == segmentType);
    }
    
    public IObservable<BuilderTutorialProgress> OnProgress(ModelSegment rootSegment)
    {
        // With requiredCount 3, counts 1 and 2 emit 0.33 and 0.67. A count of 3 gives 1, which
        // TakeWhile drops while ending the sequence, and the appended 1 is then emitted once. An
        // initial count of 0 is filtered out because it is not above 0. Publish with RefCount lets
        // all subscribers share one underlying subscription.
        return Observable.Concat(Observable.Return(Unit.Default),
                                 rootSegment.OnContainerAttached.AsUnitObservable())
                         .Select(_ => GetCountAttached(rootSegment))
                         .Where(x => x > _connectedCount)
                         .Do(x => _connectedCount = x)
                         .Select(x => (float)x / (float)requiredCount)
                         .TakeWhile(x => x < 1f)
                         .Concat(Observable.Return(1f))
                         .Select(x => new BuilderTutorialProgress(this, x))
                         .Publish()
                         .RefCount();
    }

    public IObservable<Unit> OnCompleted(ModelSegment rootSegment)
    {
        // LastOrDefault waits for the progress stream to complete, so this fires once, after the
        // final 1, and never fires if the required count is not reached.
        return OnProgress(rootSegment)
            .LastOrDefault()
            .AsUnitObservable()
            .Publish()
            .RefCount();
    }
}
