// Stand-in for Office core (Microsoft.Office.Core) and VSTO's Outlook add-in base
// (Microsoft.Office.Tools.Outlook), used because Outlook cannot run here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
	/// <summary>The add-ins loaded in the application; the host adds them.</summary>
	public class COMAddIns : IEnumerable<COMAddIn>
	{
		private readonly List<COMAddIn> list = new List<COMAddIn>();

		internal COMAddIns(object application) { Application = application; }

		/// <summary>The application these add-ins belong to.</summary>
		public object Application { get; }
		public int Count => list.Count;
		public void Add(COMAddIn addIn) => list.Add(addIn);
		public IEnumerator<COMAddIn> GetEnumerator() => list.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
	}

	public class COMAddIn
	{
		public string Description { get; set; }
		public string Guid { get; set; }
		public string ProgId { get; set; }
		public bool Connect { get; set; }
	}

	public interface IRibbonExtensibility
	{
		string GetCustomUI(string RibbonID);
	}

	public interface IRibbonControl
	{
		string Id { get; }
		object Context { get; }
		string Tag { get; }
	}

	public interface IRibbonUI
	{
		void Invalidate();
		void InvalidateControl(string ControlID);
	}
}

namespace Microsoft.Office.Tools.Outlook
{
	using Microsoft.Office.Core;

	/// <summary>VSTO's add-in base: the host sets Application, asks for the ribbon and raises Startup/Shutdown.</summary>
	public class OutlookAddInBase
	{
		public global::Microsoft.Office.Interop.Outlook.Application Application { get; set; }

		public event EventHandler Startup;
		public event EventHandler Shutdown;

		protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

		/// <summary>The ribbon for typeof(IRibbonExtensibility).GUID, else null.</summary>
		public object RequestService(Guid serviceGuid)
			=> serviceGuid == typeof(IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;

		public void RaiseStartup() => Startup?.Invoke(this, EventArgs.Empty);
		public void RaiseShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
	}
}
