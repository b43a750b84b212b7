/*
 * Wraps an enumerator of Yieldable steps as a cooperative job that a Worker advances once per
 * frame. Each OnFrame call lets the current step run, moves the enumerator on when that step
 * reports Finished, and ends the job in any of these cases: the enumerator is done, a step throws,
 * a step asks for FinishJob, or a cancel was requested. Cancel may come from another thread; it
 * cancels the pending step and raises a flag that the worker's thread acts on at its next frame. A
 * Job is itself a Yieldable, so one job can yield another and wait for it.
 */
using CALTAVIA.Common;
using CALTAVIA.Worker.Yield;
using System;
using System.Collections.Generic;

namespace CALTAVIA.Worker
{

    public sealed class Job : Yieldable, Cancelable
    {
        private volatile IEnumerator<Yieldable> mNativeJob;
        /// <summary>
        /// The step last yielded and not yet finished; null means the next frame calls MoveNext at
        /// once.
        /// </summary>
        private volatile Yieldable mCurrYield = null;
        private volatile bool mFinished;
        private volatile bool mCanceled;
        /// <summary>
        /// Set once a Worker or driver has accepted the job; a job yielded by another job is
        /// started only while this is false.
        /// </summary>
        private volatile bool mReceived;

        private System.Action<Job, Exception> mOnException;
        private System.Action<Job> mOnFinished;

        public bool Received
        {
            get
            {
                return mReceived;
            }
        }

        public bool Finished
        {
            get
            {
                return mFinished;
            }
        }

        bool Yieldable.Finished
        {
            get
            {
                return mFinished;
            }
        }

        public IEnumerator<Yieldable> NativeJob
        {
            get
            {
                return mNativeJob;
            }
        }

        bool Yieldable.FinishJob { get { return false; } }
        bool Cancelable.Canceled { get { return mCanceled; } }

        private Job() { }

        public static Job Create(IEnumerator<Yieldable> job)
        {
            Job rs = new Job();
            rs.mNativeJob = job;
            return rs;
        }

        /// <summary>
        /// 发生异常时调用
        /// </summary>
        /// <returns></returns>
        public Job OnException(System.Action<Job, Exception> func)
        {
            this.mOnException = func;
            return this;
        }

        /// <summary>
        /// 结束时调用
        /// </summary>
        /// <returns></returns>
        public Job OnFinished(System.Action<Job> func)
        {
            this.mOnFinished = func;
            return this;
        }

        internal void OnReceived(Worker worker)
        {
            this.mReceived = true;
        }

        public void OnFrame(Worker worker)
        {
            //取消处理
            while (true)
            {
                // Checked first so that a cancel requested between frames ends the job before any
                // further step runs.
                if (mCanceled)
                {
                    FinishJob();
                    return;
                }

                //处理当前yield指令
                if (mCurrYield.IsNotNull())
                {
                    bool finished;
                    try
                    {
                        // OnFrame runs before Finished is read, so a step can update its state on
                        // this same call before it is asked whether it has finished.
                        mCurrYield.OnFrame(this, worker);
                        finished = mCurrYield.Finished;
                    }
                    catch (Exception innerE)
                    {
                        InnerOnException(innerE);
                        FinishJob();
                        return;
                    }
                    if (finished == false)
                    {
                        // The step is still pending, so stop for this frame and resume here on the
                        // next.
                        return;
                    }
                    else
                    {
                        //强制Job结束
                        if (mCurrYield.FinishJob)
                        {
                            FinishJob();
                            return;
                        }
                    }
                    mCurrYield = null;
                }

                // Cancel may have arrived from another thread while the step ran, so the flag is
                // checked again before the enumerator is resumed.
                if (mCanceled)
                {
                    FinishJob();
                    return;
                }

                var goNext = false;
                try
                {
                    goNext = mNativeJob.MoveNext();
                }
                catch (Exception innerE)
                {
                    InnerOnException(innerE);
                    FinishJob();
                    return;
                }

                if (goNext == false)
                { //执行完，退出协程
                    FinishJob();
                    return;
                }
                else
                {
                    // A non-null step gets OnYield and then, through the loop, its first OnFrame
                    // in this same frame. For example, yielding Jobs.None, which is always
                    // finished, goes straight on to the next MoveNext without waiting a frame.
                    mCurrYield = mNativeJob.Current;
                    if (mCurrYield.IsNotNull())
                    {
                        try
                        {
                            mCurrYield.OnYield(this, worker);
                        }
                        catch (Exception innerE)
                        {
                            InnerOnException(innerE);
                            FinishJob();
                            return;
                        }

                    }
                    else
                    {
                        // A null yield parks the job until the next frame, when MoveNext is called
                        // again.
                        return;
                    }
                }
            }
        }

        public void Cancel()
        {
            // Only the first call has any effect. The pending step is canceled before the flag is
            // raised, and the job itself finishes on its worker's next frame.
            if (!mCanceled)
            {
                DoCancel();
                mCanceled = true;
            }
        }

        void Yieldable.OnYield(Job job, Worker worker) { }
        void Yieldable.OnFrame(Job job, Worker worker)
        {
            // When another job yields this one, each frame starts this job on the waiting job's
            // worker until some worker has received it; after that the waiting job only polls
            // Finished.
            if (!mReceived)
            {
                JobCenter.Ins.RunJob(this, worker.Name);
            }
        }

        void Cancelable.Cancel()
        {
            Cancel();
        }

        private void DoCancel()
        {
            // Read once, as the worker's thread may clear it meanwhile.
            var curr = mCurrYield;
            if (curr.IsNotNull())
            {
                if (curr.Finished == false)
                {
                    curr.Cancel();
                }
            }
        }

        private void FinishJob()
        {
            // The finished callback runs before the enumerator is disposed and mFinished is set,
            // so inside it Finished still reads false.
            if (mOnFinished.IsNotNull())
            {
                mOnFinished(this);
            }
            mCurrYield = null;
            if (mNativeJob.IsNotNull())
            {
                mNativeJob.Dispose();
                mNativeJob = null;
            }
            mFinished = true;
            // Both callbacks are dropped so neither fires again and their captured state is
            // released.
            this.mOnException = null;
            this.mOnFinished = null;
        }

        private void InnerOnException(Exception e)
        {
            // The exception handler runs before the error is passed to Error, and each caller runs
            // FinishJob right after.
            if (mOnException.IsNotNull())
            {
                mOnException(this, e);
            }
            this.Error(e);
        }

        /// <summary>
        /// 等待所有结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitAll operator &(Job a, Job b)
        {
            // Job & Job waits for both jobs; the Yieldable overloads below let a job combine with
            // any other step.
            return Jobs.WaitAll(a, b);
        }

        /// <summary>
        /// 等待任意一个结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitOne operator |(Job a, Job b)
        {
            return Jobs.WaitOne(a, b);
        }

        /// <summary>
        /// 等待所有结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitAll operator &(Job a, Yieldable b)
        {
            return Jobs.WaitAll(a, b);
        }

        /// <summary>
        /// 等待任意一个结束
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static WaitOne operator |(Job a, Yieldable b)
        {
            return Jobs.WaitOne(a, b);
        }
    }
}
