/*
 * Wraps a Unity AsyncOperation as an observable. A coroutine reports the operation once per frame
 * while it runs, then once more with OnCompleted when it finishes. The float variant turns each
 * report into its progress value.
 */
using System.Collections;
using UnityEngine;
using UniRx;

public static class AsyncOperationRx {

	public static IObservable<float> ToObservable(this AsyncOperation asyncOperation)
	{
		return asyncOperation
			.ToAsyncOperationObservable()
			.Select(x => x.progress);
	}

	public static IObservable<T> ToAsyncOperationObservable<T>(this T asyncOperation)
		where T : AsyncOperation
	{
		if (asyncOperation == null)	return Observable.Throw<T>(new System.ArgumentNullException("asyncOperation"));

		return Observable.FromCoroutine<T>((observer, cancellationToken) => RunAsyncOperation<T>(asyncOperation, observer, cancellationToken));
	}

	static IEnumerator RunAsyncOperation<T>(T asyncOperation, IObserver<T> observer, CancellationToken cancellationToken)
		where T : AsyncOperation
	{
		while (!asyncOperation.isDone && !cancellationToken.IsCancellationRequested) {
			observer.OnNext(asyncOperation);
			yield return null;
		}
		// Once cancelled, nothing more is emitted, not even OnCompleted.
		if (!cancellationToken.IsCancellationRequested) {
			observer.OnNext(asyncOperation);
			observer.OnCompleted();
		}
	}
}
