/*
 * Exercises the Job lifecycle through a subclass whose go runs a delegate, covering start, output
 * and progress reporting, errors, cancel and pause. The work runs apart from the test thread,
 * since start returns while the delegate is still blocked. Each test therefore waits on a
 * ManualResetEventSlim or polls with WaitFor before it checks a later state.
 */
using System;
using System.Threading;
using Belsarel.Jobs;
using Xunit;

namespace Belsarel.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Opens the protected comm channel and workerPause to the tests; go hands comm to the work
        /// delegate, so each test's delegate is the whole job body.
        /// </summary>
        class TestJob : Job
        {
            public Action<JobComm> work;
            public JobComm Comm { get { return comm; } }
            public void Pause() { workerPause(); }
            protected override void go() { work(comm); }
        }

        /// <summary>
        /// Polls every 20 ms until cond holds or ms elapse, then asserts cond once more, so a
        /// condition that turns true right at the deadline still passes.
        /// </summary>
        internal static void WaitFor(Func<bool> cond, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!cond() && DateTime.Now < end) Thread.Sleep(20);
            Assert.True(cond(), "condition not met in time");
        }

        [Fact]
        public void StartRunsGoAndEndsDone()
        {
            var release = new ManualResetEventSlim();
            // The delegate blocks on release, so the running state and the reported output can be
            // checked before go returns.
            var job = new TestJob { work = c => { c.output("hello"); c.progress = 0.5; release.Wait(5000); } };
            Assert.Equal((int)Job.states.idle, job.getState());
            job.start();
            Assert.Equal((int)Job.states.running, job.getState());
            WaitFor(() => job.getProgress() == 0.5);
            Assert.Contains("hello", job.getOutput());
            // Reading drains the output: a second getOutput right after the first gives an empty
            // string.
            Assert.Equal("", job.getOutput());
            release.Set();
            WaitFor(() => job.getState() == (int)Job.states.done);

            // A done job can be started again; go reruns and writes hello anew.
            job.start();
            WaitFor(() => job.getState() == (int)Job.states.done);
            Assert.Contains("hello", job.getOutput());
        }

        [Fact]
        public void ExceptionInGoEndsErrored()
        {
            var job = new TestJob { work = c => { Thread.Sleep(100); throw new InvalidOperationException("boom"); } };
            job.start();
            WaitFor(() => job.getState() == (int)Job.states.errored);
            // Gives the worker time to move the job out of errored if it were going to, so the
            // assert shows errored stays put.
            Thread.Sleep(400);
            Assert.Equal((int)Job.states.errored, job.getState());
            Assert.Contains("boom", job.getOutput());
        }

        [Fact]
        public void CancelSetsRequestAndEndsCancelled()
        {
            var job = new TestJob { work = c => { while (!c.cancelRequested) Thread.Sleep(10); } };
            job.start();
            job.cancel();
            Assert.True(job.Comm.cancelRequested);
            // cancel only asks: the state reads cancelPending until the delegate sees
            // cancelRequested and returns, and only then becomes cancelled.
            Assert.Equal((int)Job.states.cancelPending, job.getState());
            WaitFor(() => job.getState() == (int)Job.states.cancelled);
        }

        [Fact]
        public void PauseAndResumeDriveWorkerPause()
        {
            bool passed = false;
            TestJob job = null;
            var started = new ManualResetEventSlim();
            // The 200 ms sleep lets pause arrive before the worker calls Pause, which then blocks
            // until resume.
            job = new TestJob { work = c => { started.Set(); Thread.Sleep(200); job.Pause(); passed = true; } };
            job.start();
            started.Wait(5000);
            job.pause();
            Assert.True(job.Comm.pauseRequested);
            Assert.Equal((int)Job.states.paused, job.getState());
            Thread.Sleep(500);
            Assert.False(passed);
            job.resume();
            Assert.False(job.Comm.pauseRequested);
            WaitFor(() => passed);
        }

        [Fact]
        public void PausedJobCancelsAndOneEndingWhilePausedStaysDone()
        {
            TestJob job = null;
            // Calls Pause on every turn, so once paused the worker sits in workerPause; cancel has
            // to free it for the loop to see cancelRequested and exit.
            job = new TestJob { work = c => { while (!c.cancelRequested) { c.progress++; job.Pause(); Thread.Sleep(10); } } };
            job.start();
            WaitFor(() => job.getProgress() > 0);
            job.pause();
            Thread.Sleep(300);
            job.cancel();
            Assert.True(job.Comm.cancelRequested);
            WaitFor(() => job.getState() == (int)Job.states.cancelled);

            // Second case: go returns while the job is paused without ever calling Pause; the job
            // still ends done, and a later resume leaves it done.
            var release = new ManualResetEventSlim();
            var last = new TestJob { work = c => release.Wait(5000) };
            last.start();
            last.pause();
            release.Set();
            WaitFor(() => last.getState() == (int)Job.states.done);
            last.resume();
            Assert.Equal((int)Job.states.done, last.getState());
        }
    }
}
