/*
 * Waits on an event that carries a source and five arguments, and records the values of the firing
 * that ends the wait so they can be read afterwards. The base class decides when the handler is
 * attached and detached; this class supplies the hooks and does the capture.
 */
using CALTAVIA.Event;

namespace CALTAVIA.Worker.Yield
{	
	public class WaitEvent<TS, TA1, TA2, TA3, TA4, TA5> : BasicWaitEvent<Event<TS, TA1, TA2, TA3, TA4, TA5>, EventFilter<TS, TA1, TA2, TA3, TA4, TA5>, WaitEvent<TS, TA1, TA2, TA3, TA4, TA5>> where TS : class
	{
        TS mSource;

        TA1 mArg1;
        TA2 mArg2;
        TA3 mArg3;
        TA4 mArg4;
        TA5 mArg5;

        public TS Source { get { return mSource; } }
        public TA1 Arg1 { get { return mArg1; } }
        public TA2 Arg2 { get { return mArg2; } }
        public TA3 Arg3 { get { return mArg3; } }
        public TA4 Arg4 { get { return mArg4; } }
        public TA5 Arg5 { get { return mArg5; } }

		public WaitEvent(Event<TS, TA1, TA2, TA3, TA4, TA5> e) : base(e)
		{
		}

		protected override EventFilter<TS, TA1, TA2, TA3, TA4, TA5> AddHandler(Event<TS, TA1, TA2, TA3, TA4, TA5> e)
		{
			return e.AddHandler(_OnEvent, 0, false);
		}

		protected override void RemoveHandler(Event<TS, TA1, TA2, TA3, TA4, TA5> e)
		{
			// Passing the same method group builds an equal delegate, so the handler added in
			// AddHandler is found and removed.
			e.RemoveHandler(_OnEvent);
		}

		void _OnEvent(TS s, TA1 a1, TA2 a2, TA3 a3, TA4 a4, TA5 a5)
		{
			mSource = s;
			mArg1 = a1;
			mArg2 = a2;
			mArg3 = a3;
			mArg4 = a4;
			mArg5 = a5;
			OnEvent();
		}
    }
}
