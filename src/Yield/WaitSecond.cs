/*
 * Waits a span of seconds measured from when the struct is constructed, not from when it is
 * yielded, optionally scaled by TimeScale.Value; cancelling finishes it early.
 */
using CALTAVIA.Common;
using System;

namespace CALTAVIA.Worker.Yield
{
    public struct WaitSecond : Yieldable
    {
        float totalSec;
        bool useTimeScale;
        DateTime startTime;
        bool canceled;

        public WaitSecond(float second, bool useTimeScale = true)
        {
            this.totalSec = second;
            this.useTimeScale = useTimeScale;
            this.canceled = false;
            this.startTime = DateTime.Now;
        }

        bool Yieldable.Finished
        {
            get
            {
                if (canceled) return true;
                // Wall-clock time from DateTime.Now, so it keeps counting regardless of frames.
                double sec = (DateTime.Now - startTime).TotalSeconds;
                // The current scale multiplies the whole elapsed span: 4 real seconds at scale 0.5
                // count as 2, so WaitSecond(3) is not yet done, and a change of scale also applies
                // to the time already passed.
                if (useTimeScale) sec *= TimeScale.Value;
                return sec >= totalSec;
            }
        }

        bool Yieldable.FinishJob { get { return false; } }

        bool Common.Cancelable.Canceled { get { return canceled; } }

        void Yieldable.OnYield(Job job, Worker worker)
        {
            // do nothing
        }

        void Yieldable.OnFrame(Job job, Worker worker)
        {
            // do nothing
        }

        void Common.Cancelable.Cancel()
        {
            canceled = true;       
        }

        public static WaitAll operator &(WaitSecond a, WaitSecond b)
        {
            return Jobs.WaitAll(a, b);
        }

        public static WaitOne operator |(WaitSecond a, WaitSecond b)
        {
            return Jobs.WaitOne(a, b);
        }

        public static WaitAll operator &(WaitSecond a, Yieldable b)
        {
            return Jobs.WaitAll(a, b);
        }

        public static WaitOne operator |(WaitSecond a, Yieldable b)
        {
            return Jobs.WaitOne(a, b);
        }
    }
}
