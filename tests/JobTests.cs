/*
 * A fresh pair of workers, "main" and "bg", comes up in the constructor and goes down in Dispose,
 * since xUnit builds one instance for each test and disposes it afterwards. Bodies are started
 * through Start, which arms mDone, and Finish blocks on it for up to TIMEOUT milliseconds, failing
 * the test when the job never ends. Frame numbers come from a ticker job that bumps mFrame once
 * per frame on its worker, and bodies write into local lists that are asserted only after Finish
 * returns.
 */
using CALTAVIA.Common;
using CALTAVIA.Event;
using CALTAVIA.Worker;
using CALTAVIA.Worker.Yield;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

/// <summary>
/// Each job of the library through JobCenter and ThreadWorkerDriver, as a caller uses them. The
/// tests share the one JobCenter, so they live in one class and run one at a time.
/// </summary>
public class JobTests : IDisposable
{
    private const int TIMEOUT = 5000;

    private readonly ManualResetEventSlim mDone = new ManualResetEventSlim();
    private volatile int mFrame;

    public JobTests()
    {
        JobCenter.Ins.Init(new ThreadWorkerDriver("main", 5), new ThreadWorkerDriver("bg", 5));
    }

    public void Dispose()
    {
        JobCenter.Ins.Dispose();
    }

    /// <summary>
    /// Runs the job on the worker (null: the default one); Finish waits for its end.
    /// </summary>
    private Job Start(IEnumerator<Yieldable> body, string worker = null)
    {
        // Cleared first, so a second Start in the same test is not taken as finished because of
        // the set left by the first.
        mDone.Reset();
        var job = Jobs.NewJob(body).OnFinished(j => mDone.Set());
        // RunJob(job) without a name uses the default worker, the first driver given to Init,
        // which is "main" here.
        return worker.IsNull() ? JobCenter.Ins.RunJob(job) : JobCenter.Ins.RunJob(job, worker);
    }

    private void Finish()
    {
        Assert.True(mDone.Wait(TIMEOUT), "the job did not finish");
    }

    /// <summary>
    /// Counts the frames of a worker; a job started after it on the same worker reads mFrame.
    /// </summary>
    private void StartTicker(string worker)
    {
        IEnumerator<Yieldable> Tick()
        {
            // Never finishes; only the Dispose of JobCenter stops it, which the class Dispose does
            // at the end of each test.
            while (true)
            {
                mFrame++;
                yield return null;
            }
        }
        JobCenter.Ins.RunJob(Tick(), worker);
    }

    private static string ThreadName()
    {
        return Thread.CurrentThread.Name;
    }

    [Fact]
    public void InitRunsEachDriverOnItsOwnThreadAndCanRunAgainAfterDispose()
    {
        var names = new List<string>();
        IEnumerator<Yieldable> Record()
        {
            names.Add(ThreadName());
            yield break;
        }
        Start(Record(), "main");
        Finish();
        Start(Record(), "bg");
        Finish();
        // Job threads carry the "WorkerThread@" prefix and differ between the two drivers, while
        // the driver's Worker keeps the name it was built with.
        Assert.StartsWith("WorkerThread@", names[0]);
        Assert.StartsWith("WorkerThread@", names[1]);
        Assert.NotEqual(names[0], names[1]);
        Assert.Equal("bg", JobCenter.Ins.GetDriver("bg").Worker.Name);

        var main = JobCenter.Ins.GetDriver("main");
        // After Dispose the old driver reports not inited, and a second Init with new drivers runs
        // jobs again: the third record makes the count 3.
        JobCenter.Ins.Dispose();
        Assert.False(main.Inited);
        JobCenter.Ins.Init(new ThreadWorkerDriver("main", 5), new ThreadWorkerDriver("bg", 5));
        Start(Record(), "main");
        Finish();
        Assert.Equal(3, names.Count);
    }

    [Fact]
    public void InitWithoutDefaultOrOtherDriverThrows()
    {
        Assert.Throws<ArgumentNullException>(() => JobCenter.Ins.Init(null, new ThreadWorkerDriver("other")));
        Assert.Throws<ArgumentNullException>(() => JobCenter.Ins.Init(new ThreadWorkerDriver("only")));
    }

    [Fact]
    public void RunJobStepsOnTheDefaultWorkerAndNullResumesNextFrame()
    {
        StartTicker("main");
        var frames = new List<int>();
        var names = new List<string>();
        IEnumerator<Yieldable> Body()
        {
            frames.Add(mFrame);
            names.Add(ThreadName());
            // Null resumes exactly one frame later on the same thread: the ticker's count rises by
            // 1 between the two records.
            yield return null;
            frames.Add(mFrame);
            names.Add(ThreadName());
        }
        Start(Body());
        Finish();
        Assert.Equal(frames[0] + 1, frames[1]);
        Assert.StartsWith("WorkerThread@", names[0]);
        Assert.Equal(names[0], names[1]);
    }

    [Fact]
    public void AThrowingStepOrWaitCallsOnExceptionThenOnFinishedAndIsLogged()
    {
        IEnumerator<Yieldable> StepThrows()
        {
            yield return null;
            throw new InvalidOperationException("step failed");
        }
        IEnumerator<Yieldable> WaitThrows()
        {
            yield return Jobs.Wait(() => throw new InvalidOperationException("wait failed"));
            // Were the job resumed after the failed wait, this second exception would reach
            // OnException and break the count of two calls.
            throw new Exception("resumed after a failed wait");
        }
        var log = new StringWriter();
        var stderr = Console.Error;
        // Failures are logged to standard error, so it is captured here and checked after the
        // loop.
        Console.SetError(log);
        try
        {
            foreach (var body in new[] { StepThrows(), WaitThrows() })
            {
                var calls = new List<string>();
                var done = new ManualResetEventSlim();
                var job = Jobs.NewJob(body)
                    .OnException((j, e) => calls.Add(e.Message))
                    .OnFinished(j => { calls.Add("finished"); done.Set(); });
                JobCenter.Ins.RunJob(job, "main");
                Assert.True(done.Wait(TIMEOUT));
                Assert.Equal(2, calls.Count);
                Assert.EndsWith("failed", calls[0]);
                Assert.Equal("finished", calls[1]);
            }
        }
        finally
        {
            Console.SetError(stderr);
        }
        Assert.Contains("step failed", log.ToString());
        Assert.Contains("wait failed", log.ToString());
    }

    [Fact]
    public void CancelCancelsTheUnfinishedWaitsAndFinishesTheJob()
    {
        var reached = new ManualResetEventSlim();
        var done = Jobs.AsyncResult<int>();
        done.Succeed(1);
        // Never true, so the combined wait stays open; reached shows the job has polled it before
        // Cancel is called.
        var pending = Jobs.Wait(() => { reached.Set(); return false; });
        var resumed = false;
        IEnumerator<Yieldable> Body()
        {
            yield return done & pending;
            resumed = true;
        }
        var job = Start(Body());
        Assert.True(reached.Wait(TIMEOUT));
        job.Cancel();
        Finish();
        Assert.False(resumed);
        // Cancel reaches only the unfinished part: pending is cancelled, while the result that had
        // already succeeded is not.
        Assert.True(((Cancelable)pending).Canceled);
        Assert.False(done.I.Canceled);
    }

    [Fact]
    public void WaitsResumeAfterTheirFramesScaledTimeOrCondition()
    {
        StartTicker("main");
        var frames = new List<int>();
        var times = new List<long>();
        var go = new ManualResetEventSlim();
        var watch = Stopwatch.StartNew();
        IEnumerator<Yieldable> Body()
        {
            frames.Add(mFrame);
            yield return Jobs.WaitFrames(5);
            frames.Add(mFrame);
            yield return Jobs.None;
            frames.Add(mFrame);
            watch.Restart();
            yield return Jobs.WaitSecond(0.4f);
            times.Add(watch.ElapsedMilliseconds);
            watch.Restart();
            yield return Jobs.WaitSecond(0.2f, false);
            times.Add(watch.ElapsedMilliseconds);
            yield return Jobs.Wait(() => go.IsSet);
        }
        // Scaled time runs four times as fast, so WaitSecond(0.4f) takes about 100 ms of real
        // time, inside the range of 90 to 350; the unscaled WaitSecond(0.2f, false) still takes at
        // least 200 ms.
        TimeScale.Value = 4;
        try
        {
            Start(Body());
            // The job must still be held by the condition wait after 800 ms, well past both timed
            // waits, until go is set.
            Assert.False(mDone.Wait(800));
            go.Set();
            Finish();
        }
        finally
        {
            // TimeScale is static and shared, so it is reset even when an assertion fails.
            TimeScale.Value = 1;
        }
        // The frame of the yield counts as the first of the five.
        Assert.Equal(frames[0] + 4, frames[1]);
        Assert.Equal(frames[1], frames[2]);
        Assert.InRange(times[0], 90, 350);
        Assert.True(times[1] >= 200);
    }

    [Fact]
    public void AWaitedJobRunsOnlyOnTheWorkerThatRunsIt()
    {
        var names = new List<string>();
        IEnumerator<Yieldable> Child()
        {
            names.Add("child@" + ThreadName());
            yield return null;
            names.Add("child@" + ThreadName());
        }
        IEnumerator<Yieldable> Counter()
        {
            for (var i = 0; i < 5; i++)
            {
                names.Add(i + "@" + ThreadName());
                yield return Jobs.WaitFrames(2);
            }
        }
        IEnumerator<Yieldable> Parent()
        {
            var main = ThreadName();
            // Yielding a new job runs it on this job's worker, and the parent resumes only after
            // both child steps.
            yield return Jobs.NewJob(Child());
            names.Add("after child@" + main);
            // Started on "bg" and waited on from "main": all five counter steps run on "bg" before
            // the parent goes on.
            var j = JobCenter.Ins.RunJob(Counter(), "bg");
            yield return j;
            names.Add("after counter");
        }
        Start(Parent(), "main");
        Finish();
        // Thread names are read back from the records: the third holds main's, and the fourth,
        // "0@" plus bg's, loses its two-character prefix.
        var main = names[2].Substring("after child@".Length);
        var bg = names[3].Substring(2);
        Assert.NotEqual(main, bg);
        Assert.Equal(new[]
        {
            "child@" + main, "child@" + main, "after child@" + main,
            "0@" + bg, "1@" + bg, "2@" + bg, "3@" + bg, "4@" + bg, "after counter",
        }, names);
    }

    [Fact]
    public void CombinedWaitsStepTheirTargets()
    {
        StartTicker("main");
        var frames = new List<int>();
        var ran = new List<string>();
        IEnumerator<Yieldable> Mark(string name)
        {
            yield return null;
            ran.Add(name);
        }
        IEnumerator<Yieldable> Body()
        {
            frames.Add(mFrame);
            // Both must finish, so the longer one decides: WaitFrames(3) resumes two frames on,
            // giving frames[0] + 2.
            yield return Jobs.WaitFrames(2) & Jobs.WaitFrames(3);
            frames.Add(mFrame);
            // Either one finishes it, so the shorter WaitFrames(3) wins and the count rises by two
            // again, to frames[0] + 4.
            yield return Jobs.WaitFrames(50).Or(Jobs.WaitFrames(3));
            frames.Add(mFrame);
            // Both jobs run on this worker and finish, "a" stepping before "b", before the body
            // goes on.
            yield return Jobs.NewJob(Mark("a")) & Jobs.NewJob(Mark("b"));
            ran.Add("after");
        }
        Start(Body());
        Finish();
        Assert.Equal(new[] { frames[0], frames[0] + 2, frames[0] + 4 }, frames);
        Assert.Equal(new[] { "a", "b", "after" }, ran);
    }

    [Fact]
    public void AsyncResultsAreCompletedFromAnotherThread()
    {
        var value = Jobs.AsyncResult<int>();
        var fault = Jobs.AsyncResult<string>();
        var coded = Jobs.AsyncResult<string>();
        var seen = new List<object>();
        IEnumerator<Yieldable> Body()
        {
            // WaitAll resumes only once all three results are completed by the other thread.
            yield return Jobs.WaitAll(value, fault, coded);
            seen.Add(value.I.Successful);
            seen.Add(value.I.TakeResult());
            // TakeResult hands the value out once; the second call gives 0, the default of int.
            seen.Add(value.I.TakeResult());
            seen.Add(fault.I.Erring);
            seen.Add(fault.I.ErrorMsg);
            seen.Add(coded.I.ErrorMsg.MsgAs<int>());
        }
        Start(Body());
        new Thread(() =>
        {
            value.Succeed(5);
            fault.Error();
            // Error() without an argument leaves ErrorMsg.DEF, while a message built by ForCode
            // gives back its number 3 through MsgAs<int>().
            coded.Error(ErrorMsg.ForCode("BUSY", 3));
        }).Start();
        Finish();
        Assert.Equal(new object[] { true, 5, 0, true, ErrorMsg.DEF, 3 }, seen);
    }

    [Fact]
    public void WaitEventFinishesOnTheFirstFiringThatPassesItsFilter()
    {
        var e = new Event<string, int>();
        var listening = new ManualResetEventSlim();
        WaitEvent<string, int> early = null;
        WaitEvent<string, int> late = null;
        IEnumerator<Yieldable> Body()
        {
            early = e.Wait();
            // A wait taken before the firing catches a Fire made in the same step, before the job
            // even yields on it.
            e.Fire("early", 1);
            yield return early;
            late = Jobs.WaitEvent(e).Filter(f => f.When((s, a) => a > 1));
            listening.Set();
            yield return late;
        }
        Start(Body());
        Assert.True(listening.Wait(TIMEOUT));
        new Thread(() =>
        {
            e.Fire("low", 1);
            e.Fire("high", 2);
            // The filter skips "low" with 1 and stops at "high" with 2; "later" with 3 does not
            // overwrite the finished wait.
            e.Fire("later", 3);
        }).Start();
        Finish();
        Assert.Equal("early", early.Source);
        Assert.Equal(1, early.Arg1);
        Assert.Equal("high", late.Source);
        Assert.Equal(2, late.Arg1);
    }

    [Fact]
    public void EventsCallHandlersByPriorityAndDropOnceRemovedAndCancelledOnes()
    {
        var e = new Event<string>();
        var calls = new List<string>();
        void Low(string s)
        {
            calls.Add("low " + s);
        }
        e.AddHandler(Low);
        // Priorities 5, 1 and 0 set the order high, once, low; the once handler is gone after the
        // first firing and Low after RemoveHandler, leaving only "high b".
        e.AddHandler(s => calls.Add("high " + s), 5);
        e.AddHandler(s => calls.Add("once " + s), 1, true);
        var first = e.Wait();
        var cancelled = e.Wait();
        cancelled.Cancel();
        e.Fire("a");
        e.RemoveHandler(Low);
        e.Fire("b");
        Assert.Equal(new[] { "high a", "once a", "low a", "high b" }, calls);
        Assert.Equal("a", first.Source);
        Assert.Null(cancelled.Source);

        var plain = new Event();
        // Calls holds four entries here, so the first Fire fails the condition; after "open" makes
        // it five, the second passes.
        var plainWait = plain.Wait().Filter(f => f.When(() => calls.Count > 4));
        plain.Fire();
        Assert.False(plainWait.Finished);
        calls.Add("open");
        plain.Fire();
        Assert.True(plainWait.Finished);

        var five = new Event<string, int, int, int, int, int>();
        var fiveWait = five.Wait();
        five.Fire("s", 1, 2, 3, 4, 5);
        Assert.Equal(5, fiveWait.Arg5);
    }

    [Fact]
    public void TransferRunsTheRestOnAnotherWorkerAndTransferEndComesBack()
    {
        var names = new List<string>();
        IEnumerator<Yieldable> Body()
        {
            names.Add(ThreadName());
            // Transfer(null) goes to the default worker, and each TransferEnd returns to the
            // worker the matching Transfer left, so the thread names run main, bg, main, bg, main.
            yield return Jobs.Transfer("bg");
            names.Add(ThreadName());
            yield return Jobs.Transfer(null);
            names.Add(ThreadName());
            yield return Jobs.TransferEnd();
            names.Add(ThreadName());
            yield return Jobs.TransferEnd();
            names.Add(ThreadName());
        }
        Start(Body(), "main");
        Finish();
        Assert.NotEqual(names[0], names[1]);
        Assert.Equal(new[] { names[0], names[1], names[0], names[1], names[0] }, names);
    }

    [Fact]
    public void DisposeWhileJobsRunStopsThemAndKeepsTheProcessUp()
    {
        var steps = 0;
        IEnumerator<Yieldable> Busy()
        {
            while (true)
            {
                Interlocked.Increment(ref steps);
                yield return null;
            }
        }
        for (var round = 0; round < 50; round++)
        {
            // Twenty looping jobs, split between the two workers, are stopped by Dispose fifty
            // times over.
            for (var i = 0; i < 20; i++)
            {
                JobCenter.Ins.RunJob(Busy(), i % 2 == 0 ? "main" : "bg");
            }
            Thread.Sleep(15);
            JobCenter.Ins.Dispose();
            var stepped = Volatile.Read(ref steps);
            Thread.Sleep(5);
            // No step runs once Dispose has returned: the count read just after stays the same 5
            // ms later.
            Assert.Equal(stepped, Volatile.Read(ref steps));
            JobCenter.Ins.Init(new ThreadWorkerDriver("main", 1), new ThreadWorkerDriver("bg", 1));
        }

        // Disposed by a job on the worker's own thread, the frame ends there.
        IEnumerator<Yieldable> Stop()
        {
            // Disposing from a step on the worker's own thread still lets this job finish and
            // stops the busy job started beside it.
            yield return null;
            JobCenter.Ins.Dispose();
        }
        Start(Stop(), "main");
        JobCenter.Ins.RunJob(Busy(), "main");
        Finish();
        var last = Volatile.Read(ref steps);
        Thread.Sleep(20);
        Assert.Equal(last, Volatile.Read(ref steps));
        JobCenter.Ins.Init(new ThreadWorkerDriver("main", 1), new ThreadWorkerDriver("bg", 1));
    }
}
