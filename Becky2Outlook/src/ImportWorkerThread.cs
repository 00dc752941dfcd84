/*
 * Runs an import as a chain of window messages posted to the parent form, so every phase runs on
 * the form's thread between its other messages. WndProc maps each message to one of nine virtual
 * hooks, for the previous, work and exit phases, and then posts the next message. The work phase
 * is the only loop. WorkExecute is queued through setNextStep, and a subclass repeats it by
 * calling setNextStep again. Passing null, or calling CancelExit or SuccessfullyExit, moves on to
 * WorkExit. Progress and log text go back to the form through progressStep and logMessage.
 */
using System;
using System.Threading;
using System.Windows.Forms;


namespace Becky2Outlook
{
	public class OutlookContactValue
	{
		public string OutlookTitle;
		public string OutlookProp;
		public object  Value;

		public OutlookContactValue(string title, string property, object value)
		{
			OutlookTitle = title;
			OutlookProp = property;
			Value = value;
		}
	}

	public partial class ImportWorkerThread
	{
		/// <summary>
		/// Message ids WndProc handles; STEP1 to STEP8 are posted in numeric order, and
		/// WM_USER_GOTONEXT repeats the work step as often as NextStep asks.
		/// </summary>
		internal const int WM_USER_START = 0x0700;
		private const int WM_USER_STEP1 = 0x0701;
		private const int WM_USER_STEP2 = 0x0702;
		private const int WM_USER_STEP3 = 0x0703;
		private const int WM_USER_STEP4 = 0x0704;
		protected const int WM_USER_STEP5 = 0x0705;
		private const int WM_USER_STEP6 = 0x0706;
		private const int WM_USER_STEP7 = 0x0707;
		private const int WM_USER_STEP8 = 0x0708;
		private const int WM_USER_GOTONEXT = 0x0711;

		protected ThreadViewForm ParentForm;
		/// <summary>
		/// True while idle: set by the constructor, by CancelRunning and after WM_USER_STEP8,
		/// cleared only on WM_USER_START; volatile keeps reads from other threads current.
		/// </summary>
		public volatile bool Terminated;
		protected enum Status
		{
			ESTS_PREVIOUS,
			ESTS_WORK,
			ESTS_EXIT,
		};
		protected struct ProcessData
		{
			public int TotalVolume;
			public int LimitedVolume;
			public int ProcessedVolume;
			public int PrevPercent;

			public int Percentage()
			{
				if (TotalVolume <= 0)
				{
					return 0;
				}
				// Adding 0.005 before scaling rounds to the nearest percent: 2 of 3 gives 0.6667 +
				// 0.005 = 0.6717, so 67, while 1 of 3 gives 33.
				int percent = (int)((((double)ProcessedVolume / TotalVolume) + 0.005) * 100.0);
				if( 100 < percent )
				{
					percent = 100;
				}
				else if( percent < 0 )
				{
					percent = 0;
				}
				return percent;
			}
		};
		/// <summary>
		/// A mutable struct held in a field, so updates through processData change it in place, but
		/// a copy taken into a local would not write back.
		/// </summary>
		protected ProcessData processData;
		/// <summary>
		/// Step run on each WM_USER_GOTONEXT; when it is null that message posts WM_USER_STEP5
		/// instead, ending the work loop.
		/// </summary>
		private Action NextStep;

		public ImportWorkerThread(Becky2OutlookLogic logic, ThreadViewForm parent)
		{
			Terminated = true;
			Logic = logic;
			ParentForm = parent;
		}

		protected virtual void PreviousStart(){ }
		protected virtual void PreviousExecute() { }
		protected virtual void PreviousExit() { }
		protected virtual void WorkStart() { }
		protected virtual void WorkExecute() { }
		protected virtual void WorkExit() { }
		protected virtual void ExitStart() { }
		protected virtual void ExitExecute() { }
		protected virtual void ExitExit() { }

		/// <summary>
		/// Returns true for the ten ids handled here and false for any other, so the caller can
		/// pass unknown messages on.
		/// </summary>
		public virtual bool WndProc(ref Message m)
		{
			switch(m.Msg)
			{
			case WM_USER_START:
				Terminated = false;
				PreviousStart();
				ThreadViewForm.PostMessage( ParentForm.Handle, WM_USER_STEP1, IntPtr.Zero, IntPtr.Zero );
				return true;
			case WM_USER_STEP1:
				PreviousExecute();
				ThreadViewForm.PostMessage( ParentForm.Handle, WM_USER_STEP2, IntPtr.Zero, IntPtr.Zero );
				return true;
			case WM_USER_STEP2:
				PreviousExit();
				ThreadViewForm.PostMessage( ParentForm.Handle, WM_USER_STEP3, IntPtr.Zero, IntPtr.Zero );
				return	true;

			case WM_USER_STEP3:
				WorkStart();
				ThreadViewForm.PostMessage( ParentForm.Handle, WM_USER_STEP4, IntPtr.Zero, IntPtr.Zero );
				return true;
			case WM_USER_STEP4:
				// Starts the work loop through setNextStep rather than calling WorkExecute
				// directly, so each iteration is a separately posted message.
				setNextStep(WorkExecute);
				return true;
			case WM_USER_GOTONEXT:
				if(NextStep == null)
				{
					ThreadViewForm.PostMessage( ParentForm.Handle, WM_USER_STEP5, IntPtr.Zero, IntPtr.Zero );
				}
				else
				{
					NextStep();
				}
				return true;
			case WM_USER_STEP5:
				WorkExit();
				ThreadViewForm.PostMessage( ParentForm.Handle, WM_USER_STEP6, IntPtr.Zero, IntPtr.Zero );
				return true;

			case WM_USER_STEP6:
				ExitStart();
				ThreadViewForm.PostMessage( ParentForm.Handle, WM_USER_STEP7, IntPtr.Zero, IntPtr.Zero );
				return true;
			case WM_USER_STEP7:
				ExitExecute();
				ThreadViewForm.PostMessage( ParentForm.Handle, WM_USER_STEP8, IntPtr.Zero, IntPtr.Zero );
				return true;
			case WM_USER_STEP8:
				ExitExit();
				ParentForm.ImporterEnded();
				Terminated = true;
				return	true;
			}
			return false;
		}
		protected void setNextStep(Action function)
		{
			NextStep = function;
			// Pumps pending form messages before posting, so the form can repaint and react to
			// input between loop iterations.
			Application.DoEvents();
			ThreadViewForm.PostMessage( ParentForm.Handle, WM_USER_GOTONEXT, IntPtr.Zero, IntPtr.Zero );
		}
		protected void CancelExit()
		{
			logMessage("処理を中止しました");
			ThreadViewForm.PostMessage( ParentForm.Handle, WM_USER_STEP5, IntPtr.Zero, IntPtr.Zero );
		}
		protected virtual void SuccessfullyExit()
		{
			logMessage("処理を終了しました");
			ThreadViewForm.PostMessage(ParentForm.Handle, WM_USER_STEP5, IntPtr.Zero, IntPtr.Zero);
		}

		public void CancelRunning()
		{
			Terminated = true;
		}

		/// <summary>
		/// Returns false once ProcessedVolume reaches a positive LimitedVolume while items remain,
		/// so the run stops after that many items; with LimitedVolume
		/// zero or negative it always returns true. The progress callback fires only when the
		/// rounded percentage changes.
		/// </summary>
		public bool progressStep(int count)
		{
			// ProcessedVolume is changed before the percentage is computed, so the reported value
			// already includes this step's count.
			processData.ProcessedVolume += count;
			int percent = processData.Percentage();
			if (percent != processData.PrevPercent)
			{
				processData.PrevPercent = percent;
				ParentForm.Progress(percent);
			}
			Thread.Sleep(10);
			bool done = true;
			if ((0 < processData.LimitedVolume))
			{
				// With TotalVolume 5 and LimitedVolume 5, reaching 5 gives 5 < 5 false but 5 <= 5
				// true, so a limit equal to the total does not end the run early.
				done = processData.ProcessedVolume < processData.LimitedVolume || processData.TotalVolume <= processData.ProcessedVolume;
			}
			return done;
		}

		internal void logMessage(string msg)
		{
			ParentForm.TraceLog(msg);
			Thread.Sleep(10);
		}
	}
}
