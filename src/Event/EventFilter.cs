/*
 * Each handler of an event owns one filter, which AddHandler creates and returns so the caller can
 * set conditions on it, and the event asks Pass at each firing before calling that handler. A
 * typed filter passes only when both its inherited untyped condition and its own typed condition
 * pass, and an unset condition counts as passed. Conditions run at every firing, so one that reads
 * changing state can fail one firing and pass a later one.
 */
using System;

namespace CALTAVIA.Event
{
    /// <summary>
    /// The condition a firing must meet to call one handler; with none set, every firing passes.
    /// When sets the condition, replacing an earlier one.
    /// </summary>
    public class EventFilter
    {
        private Func<bool> mCondition;

        public void When(Func<bool> condition)
        {
            mCondition = condition;
        }

        internal bool Pass()
        {
            return mCondition.IsNull() || mCondition();
        }
    }

    /// <summary>
    /// A condition over the source; the untyped condition of the base must pass too.
    /// </summary>
    public class EventFilter<TS> : EventFilter
    {
        private Func<TS, bool> mCondition;

        public void When(Func<TS, bool> condition)
        {
            mCondition = condition;
        }

        internal bool Pass(TS source)
        {
            // With When(() => false) and When(s => true) both set, Pass("x") returns false at the
            // first test and never calls the typed condition.
            return Pass() && (mCondition.IsNull() || mCondition(source));
        }
    }

    /// <summary>
    /// Derives from the untyped EventFilter directly, not from EventFilter&lt;TS&gt;, so a
    /// source-only condition cannot be set on it; its typed condition takes the source and the
    /// argument together.
    /// </summary>
    public class EventFilter<TS, TA1> : EventFilter
    {
        private Func<TS, TA1, bool> mCondition;

        public void When(Func<TS, TA1, bool> condition)
        {
            mCondition = condition;
        }

        internal bool Pass(TS source, TA1 a1)
        {
            return Pass() && (mCondition.IsNull() || mCondition(source, a1));
        }
    }

    public class EventFilter<TS, TA1, TA2> : EventFilter
    {
        private Func<TS, TA1, TA2, bool> mCondition;

        public void When(Func<TS, TA1, TA2, bool> condition)
        {
            mCondition = condition;
        }

        internal bool Pass(TS source, TA1 a1, TA2 a2)
        {
            return Pass() && (mCondition.IsNull() || mCondition(source, a1, a2));
        }
    }

    public class EventFilter<TS, TA1, TA2, TA3> : EventFilter
    {
        private Func<TS, TA1, TA2, TA3, bool> mCondition;

        public void When(Func<TS, TA1, TA2, TA3, bool> condition)
        {
            mCondition = condition;
        }

        internal bool Pass(TS source, TA1 a1, TA2 a2, TA3 a3)
        {
            return Pass() && (mCondition.IsNull() || mCondition(source, a1, a2, a3));
        }
    }

    public class EventFilter<TS, TA1, TA2, TA3, TA4> : EventFilter
    {
        private Func<TS, TA1, TA2, TA3, TA4, bool> mCondition;

        public void When(Func<TS, TA1, TA2, TA3, TA4, bool> condition)
        {
            mCondition = condition;
        }

        internal bool Pass(TS source, TA1 a1, TA2 a2, TA3 a3, TA4 a4)
        {
            return Pass() && (mCondition.IsNull() || mCondition(source, a1, a2, a3, a4));
        }
    }

    /// <summary>
    /// With five arguments as with one: the untyped condition first, then the typed one, which sees
    /// the source and all five arguments.
    /// </summary>
    public class EventFilter<TS, TA1, TA2, TA3, TA4, TA5> : EventFilter
    {
        private Func<TS, TA1, TA2, TA3, TA4, TA5, bool> mCondition;

        public void When(Func<TS, TA1, TA2, TA3, TA4, TA5, bool> condition)
        {
            mCondition = condition;
        }

        internal bool Pass(TS source, TA1 a1, TA2 a2, TA3 a3, TA4 a4, TA5 a5)
        {
            return Pass() && (mCondition.IsNull() || mCondition(source, a1, a2, a3, a4, a5));
        }
    }
}
