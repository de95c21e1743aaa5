/*
 * Runs a subclass's go() on a worker thread, with a state machine deciding which calls act in
 * which state. start() fires into the machine, whose onStart resets the shared JobComm and
 * launches the worker and a monitor thread. pause, resume and cancel only set flags in JobComm,
 * which go() must poll, using workerPause() to wait while paused. While the worker lives, the
 * monitor raises comm.updateProgress every progressInterval; once it ends, the monitor fires done
 * or errorOccured from comm.returnCode, so the end state is reached on the monitor thread.
 * onFinished records jobTime on each transition into done, errored or cancelled.
 */
using System;
using System.Threading;
using Belsarel.FiniteStateMachine;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Belsarel.Jobs
{
	public abstract class Job
	{
		/// <summary>
		/// cancelPending holds from a cancel until the worker thread ends, when the monitor's done
		/// or errorOccured input turns it into cancelled.
		/// </summary>
		public enum states
		{
			idle,
			running,
			paused,
			done,
			cancelled,
			cancelPending,
			errored
		}

		public enum inputs
		{
			start,
			cancel,
			pause,
			resume,
			done,
			errorOccured
		}

		protected delegate void jobFcn();

		protected DateTime startTime;

		protected TimeSpan jobTime;

		protected Thread workerThread;

		protected Thread progressMonitorThread;

		protected bool doneFlag;

		/// <summary>
		/// Milliseconds between the monitor's updateProgress requests; with 100, a worker that
		/// checks the flag writes progress about ten times a second.
		/// </summary>
		private int progressInterval;

		/// <summary>
		/// Shared by callers, the worker and the monitor; each flag in it is read and written under
		/// its lock.
		/// </summary>
		protected JobComm comm;

		private FSM stateMachine;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Job()
		{
			this.jobTime = TimeSpan.Zero;
			this.progressInterval = 100;
			this.comm = new JobComm();
			this.stateMachine = new FSM(true);
			// Each addEntry links a state and an input to an action and the next state; only the
			// pairs listed here are given an entry.
			this.stateMachine.addEntry(Job.states.idle, Job.inputs.start, new FSM.actionFcn(this.onStart), Job.states.running);
			this.stateMachine.addEntry(Job.states.running, Job.inputs.cancel, new FSM.actionFcn(this.onCancel), Job.states.cancelPending);
			this.stateMachine.addEntry(Job.states.running, Job.inputs.done, new FSM.actionFcn(this.onFinished), Job.states.done);
			this.stateMachine.addEntry(Job.states.running, Job.inputs.errorOccured, new FSM.actionFcn(this.onFinished), Job.states.errored);
			// A finished or cancelled job can start again, with new threads and comm reset.
			this.stateMachine.addEntry(Job.states.done, Job.inputs.start, new FSM.actionFcn(this.onStart), Job.states.running);
			this.stateMachine.addEntry(Job.states.cancelled, Job.inputs.start, new FSM.actionFcn(this.onStart), Job.states.running);
			this.stateMachine.addEntry(Job.states.cancelPending, Job.inputs.done, new FSM.actionFcn(this.onFinished), Job.states.cancelled);
			this.stateMachine.addEntry(Job.states.cancelPending, Job.inputs.errorOccured, new FSM.actionFcn(this.onFinished), Job.states.cancelled);
			this.stateMachine.addEntry(Job.states.running, Job.inputs.pause, new FSM.actionFcn(this.onPause), Job.states.paused);
			this.stateMachine.addEntry(Job.states.paused, Job.inputs.resume, new FSM.actionFcn(this.onResume), Job.states.running);
			// A cancel while paused ends workerPause()'s wait; a worker that ends while paused ends
			// the job as it does from running.
			this.stateMachine.addEntry(Job.states.paused, Job.inputs.cancel, new FSM.actionFcn(this.onCancel), Job.states.cancelPending);
			this.stateMachine.addEntry(Job.states.paused, Job.inputs.done, new FSM.actionFcn(this.onFinished), Job.states.done);
			this.stateMachine.addEntry(Job.states.paused, Job.inputs.errorOccured, new FSM.actionFcn(this.onFinished), Job.states.errored);
			this.stateMachine.setInitialState(Job.states.idle);
		}

		protected abstract void go();

		[MethodImpl(MethodImplOptions.NoInlining)]
		~Job()
		{
			this.kill();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void cancel()
		{
			// Through onCancel this only sets cancelRequested; the worker stops when go() checks
			// that flag, and the state stays cancelPending until then.
			this.stateMachine.fire(Job.inputs.cancel);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void start()
		{
			this.stateMachine.fire(Job.inputs.start);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void pause()
		{
			this.stateMachine.fire(Job.inputs.pause);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void resume()
		{
			this.stateMachine.fire(Job.inputs.resume);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int getState()
		{
			return this.stateMachine.getState();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public double getProgress()
		{
			// Returns the last value the worker wrote to comm.progress; reset sets it to 0.0 on
			// each start.
			return this.comm.progress;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string getOutput()
		{
			// Drains the buffer, so each call returns only text written since the previous call.
			return this.comm.getOutput();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TimeSpan getJobTime()
		{
			// TimeSpan.Zero until the first end of a run; a restart keeps the old value until the
			// next run ends.
			return this.jobTime;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DateTime getStartTime()
		{
			return this.startTime;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void kill()
		{
			// With the monitor aborted first, it cannot see the worker die and fire done or
			// errorOccured for it.
			if (this.progressMonitorThread != null && this.progressMonitorThread.IsAlive)
			{
				this.progressMonitorThread.Abort();
			}
			if (this.workerThread != null && this.workerThread.IsAlive)
			{
				this.workerThread.Abort();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void fireInput(Job.inputs n)
		{
			this.stateMachine.fire(n);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void runWorker()
		{
			try
			{
				// An exception from go() is caught here, so it ends only the worker thread and is
				// reported through comm.
				this.go();
			}
			catch (Exception ex)
			{
				this.comm.output("\n\n*** AN ERROR WAS ENCOUNTERED. CANCELLING JOB. ***\nError: " + ex.Message);
				this.comm.output("For help resolving the issue, please copy and paste (no screenshots) the stack-trace that follows into an email and send to Belsarel.");
				this.comm.output("\nSTACK TRACE:\n" + ex.StackTrace);
				this.comm.output(string.Format("Version: {0}", Assembly.GetEntryAssembly().GetName().Version));
				// From running this moves the machine to errored before the cancel call below.
				this.stateMachine.fire(Job.inputs.errorOccured);
				this.cancel();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void onStart(Enum n)
		{
			// Clearing comm before the threads exist keeps flags and output from a previous run
			// out of the new one.
			this.comm.reset();
			this.startTime = DateTime.Now;
			// workerThread must be assigned before the monitor starts, since monitorProgress polls
			// this.workerThread.IsAlive.
			this.workerThread = new Thread(new ThreadStart(this.runWorker));
			this.workerThread.Name = "Job Thread";
			this.workerThread.Start();
			this.progressMonitorThread = new Thread(new ThreadStart(this.monitorProgress));
			this.progressMonitorThread.Name = "Job Progress Monitor";
			this.progressMonitorThread.Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void onPause(Enum n)
		{
			// Only requests the pause; the worker halts when go() calls workerPause().
			this.comm.pauseRequested = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void onResume(Enum n)
		{
			this.comm.pauseRequested = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void workerPause()
		{
			// A cancel while paused leaves pauseRequested true, so the cancelRequested check is
			// what lets the worker leave this loop.
			while (this.comm.pauseRequested)
			{
				Thread.Sleep(100);
				if (this.comm.cancelRequested)
				{
					break;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void onFinished(Enum n)
		{
			// A run whose end input comes 90 s after start gives 00:01:30.
			this.jobTime = DateTime.Now - this.startTime;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void onCancel(Enum n)
		{
			this.comm.cancelRequested = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void monitorProgress()
		{
			// The first IsAlive check comes 250 ms after the monitor starts; a worker that ends
			// sooner skips the loop and goes straight to the end input.
			Thread.Sleep(250);
			while (this.workerThread.IsAlive)
			{
				Thread.Sleep(this.progressInterval);
				// The progress setter clears this flag again when the worker writes a value.
				this.comm.updateProgress = true;
			}
			// reset sets returnCode to success, so a worker that never sets it ends as done, or as
			// cancelled from cancelPending.
			if (this.comm.returnCode == JobComm.returnCodes.success)
			{
				this.stateMachine.fire(Job.inputs.done);
				return;
			}
			if (this.comm.returnCode == JobComm.returnCodes.error)
			{
				this.stateMachine.fire(Job.inputs.errorOccured);
			}
		}
	}
}
