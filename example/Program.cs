/*
 * Starts the two workers, runs one job on "main" and blocks the calling thread until the job's
 * OnFinished callback sets the event, then disposes JobCenter to stop the workers. Each step
 * prints the name of the thread it runs on, which shows the job staying on "main" until Transfer
 * moves it to "bg" and TransferEnd brings it back.
 */
using CALTAVIA.Event;
using CALTAVIA.Worker;
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// The library's start: one job on "main" waits frames, an event and an async result that other
/// threads complete, then moves to "bg" and back.
/// </summary>
public static class Program
{
    private static readonly Event<string, int> mPing = new Event<string, int>();

    public static void Main()
    {
        JobCenter.Ins.Init(new ThreadWorkerDriver("main", 10), new ThreadWorkerDriver("bg", 10));
        var done = new ManualResetEventSlim();
        JobCenter.Ins.RunJob(Jobs.NewJob(Steps()).OnFinished(job => done.Set()), "main");
        done.Wait();
        JobCenter.Ins.Dispose();
    }

    private static IEnumerator<Yieldable> Steps()
    {
        Print("started");
        yield return Jobs.WaitFrames(3);
        Print("waited 3 frames");

        // The wait is registered before the sender thread starts, so the firing cannot come before
        // anything listens.
        var ping = mPing.Wait();
        new Thread(() => mPing.Fire("sender", 42)).Start();
        yield return ping;
        Print("event from " + ping.Source + " with " + ping.Arg1);

        var result = Jobs.AsyncResult<int>();
        new Thread(() => result.Succeed(7)).Start();
        yield return result;
        Print("async result " + result.I.TakeResult());

        yield return Jobs.Transfer("bg");
        Print("moved to bg");
        yield return Jobs.TransferEnd();
        Print("back from bg");
    }

    private static void Print(string step)
    {
        Console.WriteLine(step + " on " + Thread.CurrentThread.Name);
    }
}
