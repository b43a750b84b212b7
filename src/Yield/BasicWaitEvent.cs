/*
 * Waits that finish when an event is raised, for events with a source and up to five arguments.
 * BasicWaitEvent subscribes in its constructor through the subclass's AddHandler. It marks itself
 * finished and unsubscribes on the first raise, and it also unsubscribes when canceled. Each
 * subclass supplies the handler, stores the raised values and exposes them as Source and Arg
 * properties. Jobs poll Finished, since OnFrame and OnYield do nothing.
 */
namespace CALTAVIA.Worker.Yield
{
    using CALTAVIA.Event;

    /// <summary>
    /// TSub is the concrete subclass, so Filter can return it for chaining while keeping its Source
    /// and Arg members.
    /// </summary>
    public abstract class BasicWaitEvent<TEvent, TEventFilter, TSub> : Yieldable, CALTAVIA.Common.Cancelable
        where TEvent : IEvent
        where TEventFilter : EventFilter
        where TSub : BasicWaitEvent<TEvent, TEventFilter, TSub>
    {
        private TEvent mEvent;
        private TEventFilter mFilter;
        private bool mCanceled = false;
        private bool mFinish = false;

        public BasicWaitEvent(TEvent e)
        {
            this.mEvent = e;
            // AddHandler is called from the base constructor, before subclass constructors run;
            // the subclasses here only pass a method group, so they need no fields set yet.
            this.mFilter = AddHandler(e);
        }

        protected abstract TEventFilter AddHandler(TEvent e);

        protected abstract void RemoveHandler(TEvent e);

        /// <summary>
        /// Configures the filter returned by AddHandler; it is meant for use before the event
        /// fires, since finishing or canceling clears mFilter.
        /// </summary>
        public TSub Filter(System.Action<TEventFilter> func)
        {
            func(mFilter);
            // The cast goes through object because C# does not convert this to a type parameter
            // directly.
            return (TSub)(object)this;
        }

        public bool Canceled { get { return mCanceled; } }

        public bool Finished { get { return mFinish || mCanceled; } }

        public bool FinishJob { get { return false; } }

        public void Cancel()
        {
            // A wait that already fired or was canceled is left as it is, so RemoveHandler never
            // runs twice.
            if (!Finished)
            {
                RemoveHandler(mEvent);
                mCanceled = true;
                this.mEvent = default(TEvent);
                this.mFilter = default(TEventFilter);
            }
        }

        public void OnFrame(Job job, Worker worker) { }

        public void OnFrameEnd(Job job, Worker worker) { }

        public void OnYield(Job job, Worker worker) { }

        protected void OnEvent()
        {
            // Marks the wait finished first, then unsubscribes and drops its references to the
            // event and filter.
            this.mFinish = true;
            RemoveHandler(this.mEvent);
            this.mEvent = default(TEvent);
            this.mFilter = default(TEventFilter);
        }

    }

    public class WaitEvent : BasicWaitEvent<Event, EventFilter, WaitEvent>
    {
        public WaitEvent(Event e) : base(e) { }

        protected override EventFilter AddHandler(Event e)
        {
            // _OnEvent is passed as a method group each time, and delegates to the same method on
            // the same instance compare equal, so RemoveHandler matches the one added.
            return e.AddHandler(_OnEvent);
        }

        protected override void RemoveHandler(Event e)
        {
            e.RemoveHandler(_OnEvent);
        }

        private void _OnEvent()
        {
            OnEvent();
        }
    }

    public class WaitEvent<TS> : BasicWaitEvent<Event<TS>, EventFilter<TS>, WaitEvent<TS>> where TS : class
    {
        private TS mSource;

        public TS Source { get { return mSource; } }

        public WaitEvent(Event<TS> e) : base(e) { }

        protected override EventFilter<TS> AddHandler(Event<TS> e)
        {
            return e.AddHandler(_OnEvent);
        }

        protected override void RemoveHandler(Event<TS> e)
        {
            e.RemoveHandler(_OnEvent);
        }

        private void _OnEvent(TS source)
        {
            // The source is stored before OnEvent, so it is in place once Finished reads true;
            // until then Source is null.
            mSource = source;
            OnEvent();
        }
    }

    public class WaitEvent<TS, TA1> : BasicWaitEvent<Event<TS, TA1>, EventFilter<TS, TA1>, WaitEvent<TS, TA1>> where TS : class
    {
        private TS mSource;
        private TA1 mArg1;

        public TS Source { get { return mSource; } }
        public TA1 Arg1 { get { return mArg1; } }

        public WaitEvent(Event<TS, TA1> e) : base(e) { }

        protected override EventFilter<TS, TA1> AddHandler(Event<TS, TA1> e)
        {
            return e.AddHandler(_OnEvent);
        }

        protected override void RemoveHandler(Event<TS, TA1> e)
        {
            e.RemoveHandler(_OnEvent);
        }

        private void _OnEvent(TS s, TA1 a1)
        {
            // Values are stored before OnEvent marks the wait finished; Source and Arg1 keep their
            // default values until the event fires.
            mSource = s;
            mArg1 = a1;
            OnEvent();
        }
    }

    public class WaitEvent<TS, TA1, TA2> : BasicWaitEvent<Event<TS, TA1, TA2>, EventFilter<TS, TA1, TA2>, WaitEvent<TS, TA1, TA2>> where TS : class
    {
        private TS mSource;
        private TA1 mArg1;
        private TA2 mArg2;

        public TS Source { get { return mSource; } }
        public TA1 Arg1 { get { return mArg1; } }
        public TA2 Arg2 { get { return mArg2; } }

        public WaitEvent(Event<TS, TA1, TA2> e) : base(e) { }

        protected override EventFilter<TS, TA1, TA2> AddHandler(Event<TS, TA1, TA2> e)
        {
            return e.AddHandler(_OnEvent);
        }

        protected override void RemoveHandler(Event<TS, TA1, TA2> e)
        {
            e.RemoveHandler(_OnEvent);
        }

        private void _OnEvent(TS s, TA1 a1, TA2 a2)
        {
            // Same order as above: arguments first, then OnEvent.
            mSource = s;
            mArg1 = a1;
            mArg2 = a2;
            OnEvent();
        }
    }

    public class WaitEvent<TS, TA1, TA2, TA3> : BasicWaitEvent<Event<TS, TA1, TA2, TA3>, EventFilter<TS, TA1, TA2, TA3>, WaitEvent<TS, TA1, TA2, TA3>> where TS : class
    {
        private TS mSource;
        private TA1 mArg1;
        private TA2 mArg2;
        private TA3 mArg3;

        public TS Source { get { return mSource; } }
        public TA1 Arg1 { get { return mArg1; } }
        public TA2 Arg2 { get { return mArg2; } }
        public TA3 Arg3 { get { return mArg3; } }

        public WaitEvent(Event<TS, TA1, TA2, TA3> e) : base(e) { }

        protected override EventFilter<TS, TA1, TA2, TA3> AddHandler(Event<TS, TA1, TA2, TA3> e)
        {
            return e.AddHandler(_OnEvent);
        }

        protected override void RemoveHandler(Event<TS, TA1, TA2, TA3> e)
        {
            e.RemoveHandler(_OnEvent);
        }

        private void _OnEvent(TS s, TA1 a1, TA2 a2, TA3 a3)
        {
            // As above, every argument is in place before the wait reports Finished.
            mSource = s;
            mArg1 = a1;
            mArg2 = a2;
            mArg3 = a3;
            OnEvent();
        }
    }

    public class WaitEvent<TS, TA1, TA2, TA3, TA4> : BasicWaitEvent<Event<TS, TA1, TA2, TA3, TA4>, EventFilter<TS, TA1, TA2, TA3, TA4>, WaitEvent<TS, TA1, TA2, TA3, TA4>> where TS : class
    {
        private TS mSource;
        private TA1 mArg1;
        private TA2 mArg2;
        private TA3 mArg3;
        private TA4 mArg4;

        public TS Source { get { return mSource; } }
        public TA1 Arg1 { get { return mArg1; } }
        public TA2 Arg2 { get { return mArg2; } }
        public TA3 Arg3 { get { return mArg3; } }
        public TA4 Arg4 { get { return mArg4; } }

        public WaitEvent(Event<TS, TA1, TA2, TA3, TA4> e) : base(e) { }

        protected override EventFilter<TS, TA1, TA2, TA3, TA4> AddHandler(Event<TS, TA1, TA2, TA3, TA4> e)
        {
            return e.AddHandler(_OnEvent);
        }

        protected override void RemoveHandler(Event<TS, TA1, TA2, TA3, TA4> e)
        {
            e.RemoveHandler(_OnEvent);
        }

        private void _OnEvent(TS s, TA1 a1, TA2 a2, TA3 a3, TA4 a4)
        {
            // Source through Arg4 are written together on the one raise that finishes the wait.
            mSource = s;
            mArg1 = a1;
            mArg2 = a2;
            mArg3 = a3;
            mArg4 = a4;
            OnEvent();
        }
    }
}
