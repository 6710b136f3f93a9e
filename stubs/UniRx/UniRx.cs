// Stand-in for UniRx (namespace UniRx): Observable.FromCoroutine runs the coroutine on a hidden runner of its own
// until the subscription is disposed; CompositeDisposable gathers subscriptions.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
	public struct Unit { }

	public static class Observable
	{
		public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine) => new CoroutineObservable(coroutine);
	}

	class CoroutineObservable : IObservable<Unit>
	{
		internal static RxRunner runner;
		readonly Func<IEnumerator> coroutine;

		public CoroutineObservable(Func<IEnumerator> coroutine) { this.coroutine = coroutine; }

		public IDisposable Subscribe(IObserver<Unit> observer)
		{
			if (runner == null)
			{
				var go = new GameObject("UniRxStandIn");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<RxRunner>();
			}
			var subscription = new Subscription();
			subscription.routine = runner.StartCoroutine(Run(coroutine(), observer, subscription));
			return subscription;
		}

		/// <summary>
		/// A coroutine that throws stops here without reaching the observer's OnError, unlike
		/// UniRx, which catches the exception and passes it to OnError.
		/// </summary>
		static IEnumerator Run(IEnumerator routine, IObserver<Unit> observer, Subscription subscription)
		{
			while (!subscription.disposed && routine.MoveNext()) yield return routine.Current;
			if (subscription.disposed) yield break;
			observer.OnNext(default(Unit));
			observer.OnCompleted();
		}
	}

	// Disposing stops the coroutine (also one disposed from inside its own first step).
	class Subscription : IDisposable
	{
		internal bool disposed;
		internal Coroutine routine;

		public void Dispose()
		{
			disposed = true;
			if (routine != null && CoroutineObservable.runner != null) CoroutineObservable.runner.StopCoroutine(routine);
		}
	}

	class RxRunner : MonoBehaviour { }

	public static class ObservableExtensions
	{
		public static IDisposable Subscribe<T>(this IObservable<T> source) => source.Subscribe(new IgnoringObserver<T>());

		class IgnoringObserver<T> : IObserver<T>
		{
			public void OnNext(T value) { }
			public void OnCompleted() { }
			public void OnError(Exception error) => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}
	}

	public static class DisposableExtensions
	{
		public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
		{
			container.Add(disposable);
			return disposable;
		}
	}

	public sealed class CompositeDisposable : IDisposable
	{
		readonly List<IDisposable> items = new List<IDisposable>();
		bool disposed;

		// Once disposed, whatever is added is disposed at once.
		public void Add(IDisposable item)
		{
			if (disposed) item.Dispose();
			else items.Add(item);
		}

		// Disposes the items and stays usable.
		public void Clear()
		{
			var old = items.ToArray();
			items.Clear();
			foreach (var item in old) item.Dispose();
		}

		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			Clear();
		}
	}
}
