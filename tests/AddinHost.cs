using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Becky2Outlook;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Becky2Outlook.Tests
{
	/// <summary>
	/// Starts the add-in the way the host does: a stand-in Outlook on a fresh store file, ThisAddIn
	/// asked for its ribbon, then Startup. Also pumps the message loop and answers modal dialogs.
	/// </summary>
	public sealed class AddinHost : IDisposable
	{
		public Outlook.Application Application { get; private set; }
		public ThisAddIn AddIn { get; private set; }
		public Becky2OutlookLogic Logic { get { return AddIn.Logic; } }
		public string Folder { get; private set; }
		public string StoreFile { get { return Path.Combine(Folder, "store.xml"); } }

		public AddinHost(string storeFile = null)
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
			Folder = Path.Combine(Path.GetTempPath(), "b2o-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			if (storeFile != null)
				File.Copy(storeFile, StoreFile);
			Application = new Outlook.Application(StoreFile);
			AddIn = new ThisAddIn();
			AddIn.Application = Application;
			AddIn.RequestService(typeof(IRibbonExtensibility).GUID);
			AddIn.RaiseStartup();
		}

		/// <summary>
		/// Pumps messages until done() holds; false on timeout.
		/// </summary>
		public static bool RunUntil(Func<bool> done, int timeoutMs = 20000)
		{
			var end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (!done())
			{
				if (DateTime.Now > end)
					return false;
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(5);
			}
			return true;
		}

		/// <summary>
		/// Runs an import form to its end: shows it, starts the worker and pumps until it ends.
		/// </summary>
		public static string RunImport(ThreadViewForm form)
		{
			form.Show();
			form.Start();
			bool ended = RunUntil(() => form.Finished);
			string log = form.LogText;
			form.Dispose();
			if (!ended)
				throw new TimeoutException(log);
			return log;
		}

		/// <summary>
		/// While installed, every modal dialog that opens (MessageBox or the add-in's own) is given
		/// to answer(), which closes it, e.g. by setting DialogResult.
		/// </summary>
		public static IDisposable Answer(Action<Form> answer)
		{
			var timer = new System.Windows.Forms.Timer() { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
				{
					if (f.Modal && f.Visible)
						answer(f);
				}
			};
			timer.Start();
			return timer;
		}

		public void Dispose()
		{
			Application.Quit();
			try { Directory.Delete(Folder, true); } catch { }
		}
	}
}
