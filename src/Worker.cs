using CALTAVIA.Common;
using System;
using System.Collections.Generic;

namespace CALTAVIA.Worker
{
    /// <summary>
    /// Worker决定Job的运行方式
    /// </summary>
    public sealed class Worker : IDisposable, IEquatable<Worker>
    {
        private int id;
        private string name;

        public int ID
        {
            get
            {
                return id;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        private List<Job> mJobs = new List<Job>();

        private Worker()
        {

        }

        public static Worker Create(string name)
        {
            return new Worker()
            {
                id = IDs.NewID("Worker"),
                name = name
            };
        }

        /// <summary>
        /// Jobs already finished are ignored; others are marked received so a waiting job does not
        /// start them again.
        /// </summary>
        public void AssignJob(Job job)
        {
            if (job.Finished == false)
            {
                job.OnReceived(this);
                mJobs.Add(job);
            }
        }

        /// <summary>
        /// Runs each live job once per frame and removes finished or null entries as it goes; idx
        /// advances only when nothing is removed. A job that disposes the worker ends the frame.
        /// </summary>
        internal void OnFrame()
        {
            if (mJobs.IsNull())
            {
                return;
            }

            var idx = 0;
            while (mJobs.IsNotNull() && idx < mJobs.Count)
            {
                var job = mJobs[idx];
                if (job.IsNull() || job.Finished)
                {
                    mJobs.RemoveAt(idx);
                }
                else
                {
                    // A job added during this loop is appended and still runs in the same frame.
                    job.OnFrame(this);
                    idx++;
                }
            }
        }

        public void Dispose()
        {
            mJobs.Clear();
            mJobs = null;
        }

        public bool Equals(Worker other)
        {
            // Workers are equal by ID alone, with the ID coming from IDs.NewID.
            return other.IsNotNull() && other.ID == ID;
        }
    }
}
