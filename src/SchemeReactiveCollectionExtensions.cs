/*
 * Turns a ReactiveCollection into a read-only reactive property whose value is a new
 * ReadOnlyCollection wrapper, rebuilt on each count change, move or replace.
 */
using System.Linq;
using System.Collections.ObjectModel;
using UniRx;

public static class SchemeReactiveCollectionExtensions
{
	public static IReadOnlyReactiveProperty<ReadOnlyCollection<T>> AsReadOnlyCollectionProperty<T> (this ReactiveCollection<T> reactiveCollection, int throttleFrames = 0, FrameCountType frameCountType = FrameCountType.Update)
	{
		// Replace and move leave the count unchanged, so they need their own streams.
		var change = Observable.Merge (
			reactiveCollection.ObserveCountChanged ().AsUnitObservable (),
			reactiveCollection.ObserveMove ().AsUnitObservable (),
			reactiveCollection.ObserveReplace ().AsUnitObservable ()
		);
		if (throttleFrames > 0)
			change = change.ThrottleFrame (throttleFrames, frameCountType);

		// The leading Return gives the property an initial value before any change.
		return Observable.Merge (
			Observable.Return (Unit.Default),
			change
		).Select (x => new ReadOnlyCollection<T> (reactiveCollection))
			.ToReadOnlyReactiveProperty ();
	}
}
