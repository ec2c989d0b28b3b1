// Stand-in for UniRx: hands on to System.Reactive. One event loop plays the engine's main thread.
using System;
using System.Reactive.Concurrency;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<long> Interval(TimeSpan period, IScheduler scheduler)
        {
            return System.Reactive.Linq.Observable.Interval(period, scheduler);
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return System.Reactive.Linq.Observable.Where(source, predicate);
        }
    }

    public static class Scheduler
    {
        public static readonly IScheduler MainThreadIgnoreTimeScale = new EventLoopScheduler();
    }
}
