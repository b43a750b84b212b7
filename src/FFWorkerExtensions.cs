/*
 * Extension methods that let any Yieldable be combined with And or Or, and any event with zero to
 * five arguments be turned into a wait, each forwarding to the matching factory in Jobs.
 */
using CALTAVIA.Event;
using CALTAVIA.Worker;
using CALTAVIA.Worker.Yield;

public static class FFWorkerExtensions
{
    /// <summary>
    /// Builds a WaitAll over both operands, so the result finishes only once both have finished.
    /// </summary>
    public static Yieldable And(this Yieldable self, Yieldable target) 
    {
        return Jobs.WaitAll(self, target);
    }

    /// <summary>
    /// Builds a WaitOne over both operands.
    /// </summary>
    public static Yieldable Or(this Yieldable self, Yieldable target)
    {
        return Jobs.WaitOne(self, target);
    }

    /// <summary>
    /// The returned wait subscribes to the event as soon as it is built, not when a job yields it.
    /// </summary>
    public static WaitEvent Wait(this Event e)
    {
        return Jobs.WaitEvent(e);
    }

    public static WaitEvent<TS> Wait<TS>(this Event<TS> e) where TS : class
    {
        return Jobs.WaitEvent(e);
    }

    public static WaitEvent<TS, TA1> Wait<TS, TA1>(this Event<TS, TA1> e) where TS : class
    {
        return Jobs.WaitEvent(e);
    }

    public static WaitEvent<TS, TA1, TA2> Wait<TS, TA1, TA2>(this Event<TS, TA1, TA2> e) where TS : class
    {
        return Jobs.WaitEvent(e);
    }

    public static WaitEvent<TS, TA1, TA2, TA3> Wait<TS, TA1, TA2, TA3>(this Event<TS, TA1, TA2, TA3> e) where TS : class
    {
        return Jobs.WaitEvent(e);
    }

    public static WaitEvent<TS, TA1, TA2, TA3, TA4> Wait<TS, TA1, TA2, TA3, TA4>(this Event<TS, TA1, TA2, TA3, TA4> e) where TS : class
    {
        return Jobs.WaitEvent(e);
    }

    public static WaitEvent<TS, TA1, TA2, TA3, TA4, TA5> Wait<TS, TA1, TA2, TA3, TA4, TA5>(this Event<TS, TA1, TA2, TA3, TA4, TA5> e) where TS : class
    {
        return Jobs.WaitEvent(e);
    }
}
