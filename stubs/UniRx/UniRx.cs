// Stand-in of UniRx: hands on to System.Reactive. Timer and Delay run on a main-thread scheduler
// driven by game time, advanced each frame by a hidden persistent component; UpdateAsObservable
// fires once a frame from a trigger component on the object.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
	public static class Observable
	{
		class MainThreadScheduler : MonoBehaviour
		{
			internal readonly HistoricalScheduler scheduler = new HistoricalScheduler();
			void Update() { scheduler.AdvanceBy(TimeSpan.FromSeconds(Time.deltaTime)); }
		}

		static MainThreadScheduler main;

		static IScheduler MainThread
		{
			get {
				if (main == null) {
					var go = new GameObject("[MainThreadDispatcher]");
					UnityEngine.Object.DontDestroyOnLoad(go);
					main = go.AddComponent<MainThreadScheduler>();
				}
				return main.scheduler;
			}
		}

		public static IObservable<long> Timer(TimeSpan dueTime) { return Rx.Timer(dueTime, MainThread); }
		public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Delay(source, dueTime, MainThread); }
		public static IObservable<R> Select<T, R>(this IObservable<T> source, Func<T, R> selector) { return Rx.Select(source, selector); }
		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }
		public static IConnectableObservable<T> Publish<T>(this IObservable<T> source) { return Rx.Publish(source); }
		public static IObservable<T> RefCount<T>(this IConnectableObservable<T> source) { return Rx.RefCount(source); }
		public static IObservable<T> SkipUntil<T, O>(this IObservable<T> source, IObservable<O> other) { return Rx.SkipUntil(source, other); }
		public static IObservable<T> TakeUntil<T, O>(this IObservable<T> source, IObservable<O> other) { return Rx.TakeUntil(source, other); }
		public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count, int skip) { return Rx.Buffer(source, count, skip); }
		public static IObservable<T> Repeat<T>(this IObservable<T> source) { return Rx.Repeat(source); }
		public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) { return Rx.DistinctUntilChanged(source); }
		public static IObservable<T> Take<T>(this IObservable<T> source, int count) { return Rx.Take(source, count); }
		public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) { return Rx.Do(source, onNext); }
	}
}

namespace UniRx.Triggers
{
	using System.Reactive;

	public class ObservableUpdateTrigger : MonoBehaviour
	{
		internal readonly Subject<Unit> update = new Subject<Unit>();
		void Update() { update.OnNext(Unit.Default); }
		void OnDestroy() { update.OnCompleted(); }
	}

	public static class ObservableTriggerExtensions
	{
		public static IObservable<Unit> UpdateAsObservable(this Component component)
		{
			var trigger = component.GetComponent<ObservableUpdateTrigger>() ?? component.gameObject.AddComponent<ObservableUpdateTrigger>();
			return trigger.update;
		}
	}
}
