/*
 * Base for the objects that own a Worker and decide when its frames run. Subclasses supply
 * AssignJob and call OnFrame from their own loop.
 */
using CALTAVIA.Common;
using System;

namespace CALTAVIA.Worker
{
    public abstract class WorkerDriver : IDisposable
    {
        private Worker mWorker;
        private volatile bool mInited;
        private string mName;

        public WorkerDriver(string name)
        {
            this.mName = name;
        }

        public string Name
        {
            get
            {
                return mName;
            }
        }

        public bool Inited
        {
            get
            {
                return mInited;
            }
        }

        public Worker Worker
        {
            get
            {
                return mWorker;
            }
        }

        internal void Init(Worker worker)
        {
            if (worker.IsNull())
            {
                throw new ArgumentNullException(nameof(worker));
            }
            this.mWorker = worker;
            // SubInit runs before mInited is set, so any frame a subclass triggers during SubInit
            // skips the worker.
            this.SubInit();
            this.mInited = true;
        }

        protected void OnFrame()
        {
            if (mInited)
            {
                this.mWorker.OnFrame();
            }
        }

        public virtual void Dispose()
        {
            // Disposes the worker only once; later calls do nothing.
            if (this.mInited)
            {
                this.mWorker.Dispose();
                this.mWorker = null;
                this.mInited = false;
            }
        }

        protected virtual void SubInit() { }

        public abstract void AssignJob(Job job);
    }
}
