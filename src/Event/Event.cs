using CALTAVIA.Common;
using System;

namespace CALTAVIA.Event
{
    /// <summary>
    /// An event that a wait can listen to.
    /// </summary>
    public interface IEvent
    {
    }

    /// <summary>
    /// The handler list that events of every arity share: a higher priority is called first, and
    /// the list is copied on write, so a handler may remove itself while the event fires.
    /// </summary>
    public abstract class BasicEvent<THandler, TFilter> : IEvent
        where THandler : Delegate
        where TFilter : EventFilter, new()
    {
        private class Entry
        {
            public THandler Handler;
            public TFilter Filter;
            public int Priority;
            public bool Once;
        }

        private readonly COWList<Entry> mEntries = new COWList<Entry>(new Entry[0]);

        /// <summary>
        /// Returns the handler's filter; a once handler is removed at its first call.
        /// </summary>
        public TFilter AddHandler(THandler handler, int priority = 0, bool once = false)
        {
            var entry = new Entry { Handler = handler, Filter = new TFilter(), Priority = priority, Once = once };
            lock (mEntries)
            {
                var idx = 0;
                while (idx < mEntries.Count && mEntries[idx].Priority >= priority)
                {
                    idx++;
                }
                mEntries.Insert(idx, entry);
            }
            return entry.Filter;
        }

        /// <summary>
        /// Removes the first entry of an equal handler, so the same method group given again
        /// matches.
        /// </summary>
        public void RemoveHandler(THandler handler)
        {
            lock (mEntries)
            {
                foreach (var entry in mEntries)
                {
                    if (entry.Handler.Equals(handler))
                    {
                        mEntries.Remove(entry);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Calls each handler whose filter passes; a once handler is called only by the firing
        /// that removes it.
        /// </summary>
        protected void DoFire(Func<TFilter, bool> pass, Action<THandler> call)
        {
            foreach (var entry in mEntries)
            {
                if (pass(entry.Filter) && (!entry.Once || Remove(entry)))
                {
                    call(entry.Handler);
                }
            }
        }

        private bool Remove(Entry entry)
        {
            lock (mEntries)
            {
                return mEntries.Remove(entry);
            }
        }
    }

    public class Event : BasicEvent<Action, EventFilter>
    {
        public void Fire()
        {
            DoFire(f => f.Pass(), h => h());
        }
    }

    public class Event<TS> : BasicEvent<Action<TS>, EventFilter<TS>> where TS : class
    {
        public void Fire(TS source)
        {
            DoFire(f => f.Pass(source), h => h(source));
        }
    }

    public class Event<TS, TA1> : BasicEvent<Action<TS, TA1>, EventFilter<TS, TA1>> where TS : class
    {
        public void Fire(TS source, TA1 a1)
        {
            DoFire(f => f.Pass(source, a1), h => h(source, a1));
        }
    }

    public class Event<TS, TA1, TA2> : BasicEvent<Action<TS, TA1, TA2>, EventFilter<TS, TA1, TA2>> where TS : class
    {
        public void Fire(TS source, TA1 a1, TA2 a2)
        {
            DoFire(f => f.Pass(source, a1, a2), h => h(source, a1, a2));
        }
    }

    public class Event<TS, TA1, TA2, TA3> : BasicEvent<Action<TS, TA1, TA2, TA3>, EventFilter<TS, TA1, TA2, TA3>> where TS : class
    {
        public void Fire(TS source, TA1 a1, TA2 a2, TA3 a3)
        {
            DoFire(f => f.Pass(source, a1, a2, a3), h => h(source, a1, a2, a3));
        }
    }

    public class Event<TS, TA1, TA2, TA3, TA4> : BasicEvent<Action<TS, TA1, TA2, TA3, TA4>, EventFilter<TS, TA1, TA2, TA3, TA4>> where TS : class
    {
        public void Fire(TS source, TA1 a1, TA2 a2, TA3 a3, TA4 a4)
        {
            DoFire(f => f.Pass(source, a1, a2, a3, a4), h => h(source, a1, a2, a3, a4));
        }
    }

    public class Event<TS, TA1, TA2, TA3, TA4, TA5> : BasicEvent<Action<TS, TA1, TA2, TA3, TA4, TA5>, EventFilter<TS, TA1, TA2, TA3, TA4, TA5>> where TS : class
    {
        public void Fire(TS source, TA1 a1, TA2 a2, TA3 a3, TA4 a4, TA5 a5)
        {
            DoFire(f => f.Pass(source, a1, a2, a3, a4, a5), h => h(source, a1, a2, a3, a4, a5));
        }
    }
}
