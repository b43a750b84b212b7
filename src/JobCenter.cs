/*
 * Process-wide registry that maps driver names to WorkerDriver instances and routes jobs to them.
 * Ins creates the single instance lazily. Init must run before any RunJob or GetDriver call, since
 * the dictionary is null until then. Dispose tears everything down and clears the instance, so the
 * next Ins builds a fresh one.
 */
using System;
using System.Collections.Generic;

namespace CALTAVIA.Worker
{
    public sealed class JobCenter : IDisposable
    {
        private static readonly object syncRoot = new object();
        private static volatile JobCenter ins = null;

        private volatile bool inited = false;
        private string defaultDriverName;
        private Dictionary<string, WorkerDriver> driverDic;

        public static JobCenter Ins
        {
            get
            {
                // Double-checked: the lock is taken only while no instance exists, and the
                // volatile field makes the published instance visible to other threads.
                if (ins == null)
                {
                    lock (syncRoot)
                    {
                        ins = ins ?? new JobCenter();
                    }
                }
                return ins;
            }
        }

        private JobCenter() { }

        public void Init(WorkerDriver defaultDriver, params WorkerDriver[] otherDrivers)
        {
            if (defaultDriver == null)
            {
                throw new ArgumentNullException("mainWorker");
            }
            // At least one driver besides the default is required.
            if (otherDrivers == null || otherDrivers.Length == 0)
            {
                throw new ArgumentNullException("otherWorkers");
            }
            lock (syncRoot)
            {
                // Init calls made after the center is initialised are ignored.
                if (!this.inited)
                {
                    this.defaultDriverName = defaultDriver.Name;

                    this.driverDic = new Dictionary<string, WorkerDriver>();

                    // Drivers are keyed by name, so a later driver with the same name replaces an
                    // earlier one, including the default.
                    driverDic[defaultDriver.Name] = InitDriver(defaultDriver);

                    foreach (var driver in otherDrivers)
                    {
                        driverDic[driver.Name] = InitDriver(driver);
                    }

                    this.inited = true;
                }
            }
        }

        private WorkerDriver InitDriver(WorkerDriver driver)
        {
            // Each driver not yet initialised gets a fresh Worker named after it, and driver.Init
            // then starts it; for a ThreadWorkerDriver that starts its thread.
            if (driver.Inited == false)
            {
                var worker = CALTAVIA.Worker.Worker.Create(driver.Name);
                driver.Init(worker);
            }
            return driver;
        }

        /// <summary>
        /// 运行Job
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public Job RunJob(Job job)
        {
            return RunJob(job, this.defaultDriverName);
        }

        /// <summary>
        /// 运行Job
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public Job RunJob(IEnumerator<Yieldable> job)
        {
            return RunJob(Jobs.NewJob(job));
        }

        /// <summary>
        /// 运行指定worker的job
        /// </summary>
        /// <returns></returns>
        public Job RunJob(Job job, string workerName)
        {
            // An unknown worker name leaves the job unassigned, yet the job is still returned.
            if (driverDic.ContainsKey(workerName))
            {
                driverDic[workerName].AssignJob(job);
            }
            return job;
        }

        /// <summary>
        /// 运行指定worker的job
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public Job RunJob(IEnumerator<Yieldable> job, string workerName)
        {
            return RunJob(Jobs.NewJob(job), workerName);
        }

        public WorkerDriver GetDriver(string name)
        {
            // Throws KeyNotFoundException for an unknown name.
            return this.driverDic[name];
        }

        /// <summary>
        /// 销毁
        /// </summary>
        public void Dispose()
        {
            lock (syncRoot)
            {
                // A center never initialised, or already disposed, has nothing to stop.
                if (driverDic == null)
                {
                    return;
                }
                defaultDriverName = null;
                foreach (WorkerDriver driver in driverDic.Values)
                {
                    driver.Dispose();
                }
                driverDic.Clear();
                driverDic = null;
                // Clearing the static instance lets Ins create a new, uninitialised center.
                ins = null;
                this.inited = false;
            }
        }
    }
}
