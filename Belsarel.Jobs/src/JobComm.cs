/*
 * Carries flags, progress, text output and a result between a Job's caller, its worker thread and
 * its monitor thread. Each property get and set, and output and getOutput, takes the one syncLock.
 * Job.onStart calls reset before new threads begin.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections.Generic;

namespace Belsarel.Jobs
{
	public class JobComm
	{
		public enum returnCodes
		{
			success,
			error
		}

		/// <summary>
		/// C# locks are reentrant, which the progress setter relies on when it sets updateProgress
		/// while already holding this lock.
		/// </summary>
		private object syncLock;

		private bool updateProgressFlag;

		private double progressValue;

		private bool cancelRequestedFlag;

		private StringBuilder outputBuffer;

		private JobComm.returnCodes returnCodeValue;

		private object returnValue;

		private bool pauseRequestedFlag;

		public bool updateProgress
		{
			get
			{
				lock (this.syncLock)
				{
					return this.updateProgressFlag;
				}
			}
			set
			{
				lock (this.syncLock)
				{
					this.updateProgressFlag = value;
				}
			}
		}

		public double progress
		{
			get
			{
				lock (this.syncLock)
				{
					return this.progressValue;
				}
			}
			set
			{
				lock (this.syncLock)
				{
					this.progressValue = value;
					// Writing a value answers the monitor's request, so the flag drops until the
					// next interval raises it.
					this.updateProgress = false;
				}
			}
		}

		public bool cancelRequested
		{
			get
			{
				lock (this.syncLock)
				{
					return this.cancelRequestedFlag;
				}
			}
			set
			{
				lock (this.syncLock)
				{
					this.cancelRequestedFlag = value;
				}
			}
		}

		public bool pauseRequested
		{
			get
			{
				lock (this.syncLock)
				{
					return this.pauseRequestedFlag;
				}
			}
			set
			{
				lock (this.syncLock)
				{
					this.pauseRequestedFlag = value;
				}
			}
		}

		public void output(string s)
		{
			lock (this.syncLock)
			{
				this.outputBuffer.AppendLine(s);
			}
		}

		public string getOutput()
		{
			lock (this.syncLock)
			{
				string result = this.outputBuffer.ToString();
				// Reading and clearing under one lock means no text appended in between is lost.
				this.outputBuffer.Remove(0, this.outputBuffer.Length);
				return result;
			}
		}

		public JobComm.returnCodes returnCode
		{
			get
			{
				lock (this.syncLock)
				{
					return this.returnCodeValue;
				}
			}
			set
			{
				lock (this.syncLock)
				{
					this.returnCodeValue = value;
				}
			}
		}

		public object returnVal
		{
			get
			{
				lock (this.syncLock)
				{
					return this.returnValue;
				}
			}
			set
			{
				lock (this.syncLock)
				{
					this.returnValue = value;
				}
			}
		}

		/// <summary>
		/// Text from a previous run not yet read by getOutput is dropped here.
		/// </summary>
		public void reset()
		{
			this.progress = 0.0;
			this.updateProgress = false;
			this.returnCode = JobComm.returnCodes.success;
			this.returnVal = null;
			this.cancelRequested = false;
			this.outputBuffer.Remove(0, this.outputBuffer.Length);
		}

		public JobComm()
		{
			this.syncLock = new object();
			this.outputBuffer = new StringBuilder();
		}
	}
}
