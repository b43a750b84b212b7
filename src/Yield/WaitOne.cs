/*
 * Combines several waits into one that finishes as soon as any target finishes or the combination
 * is canceled. Frame and yield callbacks are passed down to every target, and cancelling cancels
 * the targets still running.
 */
using System.Collections.Generic;

namespace CALTAVIA.Worker.Yield
{
    public sealed class WaitOne : Yieldable
    {
        bool mCanceled;

        IList<Yieldable> mTargets;

        public WaitOne(params Yieldable[] targets)
        {
            mTargets = new CALTAVIA.Common.COWList<Yieldable>(targets);
        }

        public WaitOne(IList<Yieldable> targets)
        {
            mTargets = new CALTAVIA.Common.COWList<Yieldable>(targets);
        }

        
        bool Common.Cancelable.Canceled { get { return mCanceled; } }

        bool Yieldable.Finished
        {
            get
            {
                if (mCanceled) return true;
                return mTargets.Stream().MatchAny(i => i.Finished);
            }
        }

        bool Yieldable.FinishJob { get { return false; } }

        void Common.Cancelable.Cancel()
        {
            if (!mCanceled)
            {
                // Targets that have already finished are left alone; only unfinished ones get
                // Cancel.
                mTargets.Stream().Filter(i => !i.Finished).ForEach(i => i.Cancel());
                mCanceled = true;
                // The list is released after cancelling; Finished still returns true through
                // mCanceled without touching it.
                mTargets = null;
            }
        }

        void Yieldable.OnFrame(Job job, Worker worker)
        {
            // Passed on to each target, so waits that count frames or start jobs advance.
            mTargets.Stream().ForEach(i => i.OnFrame(job, worker));
        }

        void Yieldable.OnYield(Job job, Worker worker)
        {
            // Each target gets OnYield, so targets that start work on yield, such as
            // TransferWorker, begin together.
            mTargets.Stream().ForEach(i => i.OnYield(job, worker));
        }

        public static WaitAll operator &(WaitOne a, WaitOne b)
        {
            return Jobs.WaitAll(a, b);
        }

        public static WaitOne operator |(WaitOne a, WaitOne b)
        {
            return Jobs.WaitOne(a, b);
        }

        public static WaitAll operator &(WaitOne a, Yieldable b)
        {
            return Jobs.WaitAll(a, b);
        }

        public static WaitOne operator |(WaitOne a, Yieldable b)
        {
            return Jobs.WaitOne(a, b);
        }
    }
}
