/*
 * Three Yieldable steps that a job can yield and poll each frame. AsyncFeedbackImpl is an outcome
 * flag set from any thread, Wait finishes when a supplied condition returns true, and WaitAll
 * finishes when every target has finished. AsyncFeedbackImpl and Wait do nothing in OnFrame or
 * OnYield and are only polled through Finished, while WaitAll forwards both calls to its targets.
 * Each type also offers & and | operators that build WaitAll and WaitOne.
 */
using CALTAVIA.Common;
using System;
using System.Collections;
using System.Collections.Generic;

namespace CALTAVIA.Worker.Yield
{
    public class AsyncFeedbackImpl : AsyncFeedback, Yieldable, Cancelable
    {
        /// <summary>
        /// Volatile so that flags set on one thread are seen by the job polling on its worker's
        /// thread.
        /// </summary>
        private volatile bool canceled;
        private volatile bool successful;
        private volatile bool erring;
        private volatile ErrorMsg errorMsg;

        bool Cancelable.Canceled { get { return canceled; } }
        bool AsyncFeedback.Erring { get { return erring; } }
        ErrorMsg AsyncFeedback.ErrorMsg { get { return errorMsg; } }
        /// <summary>
        /// Any one outcome ends the wait; callers can read Successful, Erring or Canceled to tell
        /// which.
        /// </summary>
        bool Yieldable.Finished { get { return successful || erring || canceled; } }
        bool Yieldable.FinishJob { get { return false; } }
        bool AsyncFeedback.Successful { get { return successful; } }

        void Cancelable.Cancel()
        {
            this.canceled = true;
        }

        void Yieldable.OnFrame(Job job, Worker worker) { }

        void Yieldable.OnYield(Job job, Worker worker) { }

        public void Succeed()
        {
            this.successful = true;
        }

        public void Error(ErrorMsg errorMsg = null)
        {
            // errorMsg is stored before erring is raised, so a thread that sees Erring true also
            // sees the message; a null message becomes ErrorMsg.DEF.
            if (errorMsg.IsNull())
            {
                errorMsg = ErrorMsg.DEF;
            }
            this.errorMsg = errorMsg;
            erring = true;
        }

        /// <summary>
        /// Exposes the explicitly implemented AsyncFeedback members, which are otherwise reachable
        /// only through a cast.
        /// </summary>
        public AsyncFeedback I {
            get {
                return this;
            }
        }

        /// <summary>
        /// 等待所有结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitAll operator &(AsyncFeedbackImpl a, AsyncFeedbackImpl b)
        {
            return Jobs.WaitAll(a, b);
        }

        /// <summary>
        /// 等待任意一个结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitOne operator |(AsyncFeedbackImpl a, AsyncFeedbackImpl b)
        {
            return Jobs.WaitOne(a, b);
        }

        /// <summary>
        /// 等待所有结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitAll operator &(AsyncFeedbackImpl a, Yieldable b)
        {
            return Jobs.WaitAll(a, b);
        }

        /// <summary>
        /// 等待任意一个结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitOne operator |(AsyncFeedbackImpl a, Yieldable b)
        {
            return Jobs.WaitOne(a, b);
        }
    }

    public class Wait : Yieldable, Cancelable
    {
        private bool mCanceled = false;
        private Func<bool> mFunc;

        public Wait(Func<bool> func)
        {
            this.mFunc = func;
        }

        bool Cancelable.Canceled
        {
            get
            {
                return mCanceled;
            }
        }

        bool Yieldable.Finished
        {
            get
            {
                // The condition is evaluated on each read and skipped once canceled.
                return mCanceled || mFunc();
            }
        }

        bool Yieldable.FinishJob
        {
            get { return false; }
        }

        void Cancelable.Cancel()
        {
            this.mCanceled = true;
        }

        void Yieldable.OnFrame(Job job, Worker worker)
        { }

        void Yieldable.OnYield(Job job, Worker worker)
        { }
    }

    public sealed class WaitAll : Yieldable, Cancelable
    {
        private bool mCanceled = false;
        private IList<Yieldable> mTargets;

        public WaitAll(params Yieldable[] targets)
        {
            this.mTargets = new COWList<Yieldable>(targets);
        }

        public WaitAll(IList<Yieldable> targets)
        {
            this.mTargets = new COWList<Yieldable>(targets);
        }

        bool Cancelable.Canceled
        {
            get
            {
                return mCanceled;
            }
        }

        bool Yieldable.Finished
        {
            get
            {
                // A canceled WaitAll counts as finished, since Cancel drops its targets.
                if (mCanceled)
                {
                    return true;
                }
                //全部结束
                return mTargets.Stream().MatchAll(i => i.Finished);
            }
        }

        bool Yieldable.FinishJob
        {
            get { return false; }
        }

        void Cancelable.Cancel()
        {
            if (!mCanceled)
            {
                // Only targets still running are canceled. mCanceled is set before mTargets is
                // cleared, and Finished checks it first, so Finished never reads the cleared list.
                mTargets.Stream().Filter(i => !i.Finished).ForEach((i) => i.Cancel());
                mCanceled = true;
                mTargets = null;
            }
        }

        /// <summary>
        /// Passed on to each target, so waits that count frames or start jobs advance.
        /// </summary>
        void Yieldable.OnFrame(Job job, Worker worker)
        {
            mTargets.Stream().ForEach(i => i.OnFrame(job, worker));
        }

        void Yieldable.OnYield(Job job, Worker worker)
        {
            // Forwards OnYield so each target sees the yield as if it had been yielded directly.
            mTargets.Stream().ForEach(i => i.OnYield(job, worker));
        }

        /// <summary>
        /// 等待所有结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitAll operator &(WaitAll a, WaitAll b)
        {
            // Nesting: a & b of two WaitAll builds a new WaitAll holding both, which finishes once
            // every inner target has.
            return Jobs.WaitAll(a, b);
        }

        /// <summary>
        /// 等待任意一个结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitOne operator |(WaitAll a, WaitAll b)
        {
            return Jobs.WaitOne(a, b);
        }

        /// <summary>
        /// 等待所有结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitAll operator &(WaitAll a, Yieldable b)
        {
            return Jobs.WaitAll(a, b);
        }

        /// <summary>
        /// 等待任意一个结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitOne operator |(WaitAll a, Yieldable b)
        {
            return Jobs.WaitOne(a, b);
        }
    }
}
