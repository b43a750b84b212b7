/*
 * Moves the rest of a running job onto another job. Yielding TransferWorker wraps the current
 * job's enumerator and starts a new job on it, optionally on a named worker. The outer job then
 * waits, polling the new job each frame, until that job finishes or the wait is canceled.
 * TransferEnd is a wait that is finished at once and reports FinishJob, which the Yieldable
 * contract uses to stop the job at that point.
 */
using CALTAVIA.Common;
using System.Collections;
using System.Collections.Generic;

namespace CALTAVIA.Worker.Yield
{
    public struct TransferEnd : Yieldable
    {
        bool Cancelable.Canceled
        {
            get
            {
                return false;
            }
        }

        bool Yieldable.Finished
        {
            get
            {
                return true;
            }
        }

        bool Yieldable.FinishJob
        {
            get
            {
                return true;
            }
        }

        void Cancelable.Cancel()
        {
        }

        void Yieldable.OnFrame(Job job, Worker worker)
        {
        }

        void Yieldable.OnYield(Job job, Worker worker)
        {
        }
    }

    public struct TransferWorker : Yieldable
    {
        Job subJob;
        bool finished;
        bool canceled;
        string workerName;

        public TransferWorker(string workerName)
        {
            this.workerName = workerName;
            subJob = null;
            finished = false;
            canceled = false;
        }

        bool Yieldable.Finished
        {
            get
            {
                return finished || canceled;
            }
        }

        bool Yieldable.FinishJob
        {
            get
            {
                return false;
            }
        }

        bool Cancelable.Canceled
        {
            get
            {
                return canceled;
            }
        }

        void Yieldable.OnFrame(Job job, Worker worker)
        {
            // Only polls while a sub job exists; the reference is dropped once it finishes, so
            // later frames do nothing.
            if (subJob.IsNotNull() && !finished)
            {
                finished = subJob.Finished;
                if(finished)
                {
                    subJob = null;
                }
            }
        }

        void Yieldable.OnYield(Job job, Worker worker)
        {
            // Both jobs now share one enumerator, so the steps after this yield are advanced by
            // the new job.
            SubEnumerator sub = new SubEnumerator(job.NativeJob);
            // A null name leaves the choice of worker to JobCenter's RunJob overload without a
            // worker name.
            if (workerName.IsNull())
            {
                subJob = JobCenter.Ins.RunJob(sub);
            }
            else
            {
                subJob = JobCenter.Ins.RunJob(sub, workerName);
            }
        }

        void Cancelable.Cancel()
        {
            if(subJob.IsNotNull())
            {
                subJob.Cancel();
            }
            // Set even when no sub job was started yet, so Finished turns true right away.
            canceled = true;
        }
    }

    
    class SubEnumerator : IEnumerator<Yieldable>
    {
        IEnumerator<Yieldable> original;

        public SubEnumerator(IEnumerator<Yieldable> original)
        {
            this.original = original;
        }

        public Yieldable Current
        {
            get
            {
                return original.Current;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        /// <summary>
        /// Only drops the reference and does not dispose the shared enumerator, which the outer job
        /// still holds.
        /// </summary>
        public void Dispose()
        {
            this.original = null;
        }

        public bool MoveNext()
        {
            return original.MoveNext();
        }

        /// <summary>
        /// Left empty, so the shared enumerator is never rewound from here.
        /// </summary>
        public void Reset()
        {
            // do nothing
        }

        public override string ToString()
        {
            return "SubEnumerator@" + original.GetType().FullName;
        }
    }
}
