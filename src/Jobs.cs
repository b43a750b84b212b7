/*
 * Static factory for jobs and for the Yieldable steps a job's enumerator yields: frame and time
 * waits, thread transfers, async results, conditions, event waits, and the WaitOne and WaitAll
 * combinators. Each method only constructs the matching type, and the only state held here is the
 * shared None step.
 */
using CALTAVIA.Common;
using CALTAVIA.Worker.Yield;
using System;
using System.Collections.Generic;

namespace CALTAVIA.Worker
{
    using CALTAVIA.Event;

    public static class Jobs
    {
        /// <summary>
        /// A step that is finished from the start and ignores every call, so a job yielding it
        /// moves straight on within the same frame.
        /// </summary>
        private class YieldableNone : Yieldable, Cancelable
        {
            bool Cancelable.Canceled { get { return false; } }

            bool Yieldable.Finished { get { return true; } }
            bool Yieldable.FinishJob { get { return false; } }

            void Cancelable.Cancel() { }

            void Yieldable.OnFrame(Job job, Worker worker) { }

            void Yieldable.OnYield(Job job, Worker worker) { }
        }

        /// <summary>
        /// One shared instance suffices because it holds no state.
        /// </summary>
        private static readonly YieldableNone NONE = new YieldableNone();

        public static Yieldable None
        {
            get
            {
                return NONE;
            }
        }

        /// <summary>
        /// 创建作业
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static Job NewJob(IEnumerator<Yieldable> job)
        {
            return Job.Create(job);
        }

        /// <summary>
        /// 等待一段帧数
        /// </summary>
        /// <param name="frames"></param>
        /// <returns></returns>
        public static WaitFrames WaitFrames(uint frames)
        {
            // The count is unsigned, so a negative frame count cannot be passed.
            return new WaitFrames(frames);
        }

        /// <summary>
        /// 等待一段时间
        /// </summary>
        /// <param name="second"></param>
        /// <param name="useTimeScale">true:使用TimeScale.Value计时</param>
        /// <returns></returns>
        public static WaitSecond WaitSecond(float second, bool useTimeScale = true)
        {
            return new WaitSecond(second, useTimeScale);
        }

        /// <summary>
        /// 转移到别的线程执行
        /// </summary>
        /// <param name="workerName"></param>
        /// <returns></returns>
        public static TransferWorker Transfer(string workerName = null)
        {
            // A null worker name is passed to TransferWorker unchanged.
            return new TransferWorker(workerName);
        }

        /// <summary>
        /// 从别的线程转回来
        /// </summary>
        /// <returns></returns>
        public static TransferEnd TransferEnd()
        {
            return default(TransferEnd);
        }

        /// <summary>
        /// 异步结果
        /// </summary>
        /// <returns></returns>
        public static AsyncResultImpl<T> AsyncResult<T>(T result = default(T))
        {
            // The optional argument gives the result's initial value, which is default(T) when
            // omitted.
            return new AsyncResultImpl<T>(result);
        }

        /// <summary>
        /// 等待任意一个结束
        /// </summary>
        /// <param name="targets"></param>
        /// <returns></returns>
        public static WaitOne WaitOne(params Yieldable[] targets)
        {
            // The params and IList overloads build the same WaitOne, and the same holds for
            // WaitAll below.
            return new WaitOne(targets);
        }

        /// <summary>
        /// 等待任意一个结束
        /// </summary>
        /// <param name="targets"></param>
        /// <returns></returns>
        public static WaitOne WaitOne(IList<Yieldable> targets)
        {
            return new WaitOne(targets);
        }

        /// <summary>
        /// 等待所有结束
        /// </summary>
        /// <param name="targets"></param>
        /// <returns></returns>
        public static WaitAll WaitAll(params Yieldable[] targets)
        {
            return new WaitAll(targets);
        }

        /// <summary>
        /// 等待条件
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public static Wait Wait(Func<bool> func)
        {
            // The returned Wait calls func each time its Finished is read, which a running job
            // does once per frame after its OnFrame.
            return new Wait(func);
        }

        /// <summary>
        /// Unlike the params overload, this returns the WaitAll typed only as Yieldable, so the
        /// WaitAll operators are not chosen on its result.
        /// </summary>
        public static Yieldable WaitAll(IList<Yieldable> targets)
        {
            return new WaitAll(targets);
        }

        /// <summary>
        /// Each WaitEvent overload subscribes when constructed, so an event raised before the job
        /// yields the wait still finishes it.
        /// </summary>
        public static WaitEvent WaitEvent(Event e)
        {
            return new WaitEvent(e);
        }

        public static WaitEvent<TS> WaitEvent<TS>(Event<TS> e) where TS : class
        {
            return new WaitEvent<TS>(e);
        }

        public static WaitEvent<TS, TA1> WaitEvent<TS, TA1>(Event<TS, TA1> e) where TS : class
        {
            return new WaitEvent<TS, TA1>(e);
        }

        public static WaitEvent<TS, TA1, TA2> WaitEvent<TS, TA1, TA2>(Event<TS, TA1, TA2> e) where TS : class
        {
            return new WaitEvent<TS, TA1, TA2>(e);
        }

        public static WaitEvent<TS, TA1, TA2, TA3> WaitEvent<TS, TA1, TA2, TA3>(Event<TS, TA1, TA2, TA3> e) where TS : class
        {
            return new WaitEvent<TS, TA1, TA2, TA3>(e);
        }

        public static WaitEvent<TS, TA1, TA2, TA3, TA4> WaitEvent<TS, TA1, TA2, TA3, TA4>(Event<TS, TA1, TA2, TA3, TA4> e) where TS : class
        {
            return new WaitEvent<TS, TA1, TA2, TA3, TA4>(e);
        }

        public static WaitEvent<TS, TA1, TA2, TA3, TA4, TA5> WaitEvent<TS, TA1, TA2, TA3, TA4, TA5>(Event<TS, TA1, TA2, TA3, TA4, TA5> e) where TS : class
        {
            return new WaitEvent<TS, TA1, TA2, TA3, TA4, TA5>(e);
        }
    }
}
