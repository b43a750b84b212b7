/*
 * Runs a Worker on its own background thread, calling the worker's frame at a fixed interval. Jobs
 * assigned from other threads go through a locked queue that the thread drains one job per frame,
 * while jobs assigned on the thread itself go straight to the worker.
 */
using CALTAVIA.Common;
using System.Collections.Generic;
using System.Threading;

namespace CALTAVIA.Worker
{
    public class ThreadWorkerDriver : WorkerDriver
    {
        /// <summary>
        /// Target frame length in milliseconds, 33 by default.
        /// </summary>
        private long mFrameTime;

        private Thread mThread;
        private volatile bool mRunning = true;

        private Queue<Job> mJobQueue = new Queue<Job>();

        public ThreadWorkerDriver(string name, int frameTime = 33) : base(name)
        {
            mFrameTime = frameTime;
            this.mThread = new Thread(Run)
            {
                Name = "WorkerThread@" + CALTAVIA.Common.IDs.NewID("ThreadWorkerDriver"),
                Priority = ThreadPriority.BelowNormal,
                IsBackground = true,
            };
        }

        protected override void SubInit()
        {
            base.SubInit();
            // The thread starts only when Init runs, not at construction.
            this.mThread.Start();
        }

        private void Run()
        {
            var st = CommonUtils.NewWatch();
            while (mRunning)
            {
                st.Start();
                if (mRunning)
                {
                    // TryEnter never blocks the frame: if another thread holds the queue,
                    // dequeuing waits for the next frame. At most one job is taken per frame, so
                    // five queued jobs need five frames to start.
                    if (Monitor.TryEnter(mJobQueue))
                    {
                        try
                        {
                            if (mJobQueue.Count > 0)
                            {
                                this.Worker.AssignJob(mJobQueue.Dequeue());
                            }
                        }
                        finally
                        {
                            Monitor.Exit(mJobQueue);
                        }
                    }

                    this.OnFrame();
                }
                st.Stop();
                // Sleeps only for the rest of the frame: with mFrameTime 33, a frame taking 10 ms
                // sleeps 23 ms, and one taking 40 ms does not sleep.
                var sleepTime = mFrameTime - st.ElapsedMilliseconds;
                if (sleepTime > 0)
                {
                    Thread.Sleep((int)sleepTime);
                }
                st.Reset();
            }
        }

        /// <summary>
        /// The thread is stopped, and a frame in progress waited for, before the worker is
        /// disposed; called from the worker's own thread, it does not wait for itself.
        /// </summary>
        public override void Dispose()
        {
            this.mRunning = false;
            if (this.Inited && Thread.CurrentThread != mThread)
            {
                mThread.Join();
            }
            base.Dispose();
            this.mThread = null;
        }

        public override void AssignJob(Job job)
        {
            // On the driver's own thread the worker's job list can be touched directly.
            if (Thread.CurrentThread == mThread)
            {
                this.Worker.AssignJob(job);
            }
            else
            {
                Monitor.Enter(mJobQueue);
                try
                {
                    // Marked received here, so a job waiting for it does not start it elsewhere.
                    job.OnReceived(this.Worker);
                    mJobQueue.Enqueue(job);
                }
                finally
                {
                    Monitor.Exit(mJobQueue);
                }
            }
        }
    }
}
