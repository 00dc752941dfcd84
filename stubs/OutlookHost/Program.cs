// Stand-in for Outlook as the add-in's host program, because Outlook cannot run here. It does
// Outlook's part and no more: it loads ThisAddIn, asks it for its ribbon and shows the ribbon's
// controls in a window whose buttons call their callbacks, raises Startup, and raises Quit (which
// writes the store file) when the window closes.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Becky2Outlook;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string storeFile = Path.GetFullPath(args.Length > 0 ? args[0] : "outlook-store.xml");
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
			var application = new Outlook.Application(storeFile);
			var addin = new ThisAddIn() { Application = application };
			application.COMAddIns.Add(new COMAddIn() { Description = "Becky2Outlook", ProgId = "Becky2Outlook", Guid = "{" + typeof(ThisAddIn).GUID + "}", Connect = true });
			var ribbon = (IRibbonExtensibility)addin.RequestService(typeof(IRibbonExtensibility).GUID);
			addin.RaiseStartup();
			application.RaiseStartup();
			var window = new RibbonWindow(ribbon);
			window.FormClosed += (s, e) => { application.Quit(); addin.RaiseShutdown(); };
			System.Windows.Forms.Application.Run(window);
		}
	}

	/// <summary>
	/// Shows the ribbon's buttons and labels; Invalidate reads getEnabled / getLabel again.
	/// </summary>
	public class RibbonWindow : Form, IRibbonUI
	{
		private readonly object ribbon;
		private readonly FlowLayoutPanel panel = new FlowLayoutPanel() { Dock = DockStyle.Fill, Padding = new Padding(8) };

		private class Control : IRibbonControl
		{
			public string Id { get; set; }
			public object Context { get; set; }
			public string Tag { get; set; }
		}

		public RibbonWindow(IRibbonExtensibility ribbon)
		{
			this.ribbon = ribbon;
			XElement ui = XElement.Parse(ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
			XNamespace ns = ui.Name.Namespace;
			this.Text = "Outlook (stand-in) - " + (string)ui.Element(ns + "ribbon").Element(ns + "tabs").Element(ns + "tab").Attribute("label");
			this.ClientSize = new Size(640, 200);
			this.Controls.Add(panel);
			foreach (XElement e in ui.Descendants())
			{
				var control = new Control() { Id = (string)e.Attribute("id"), Tag = (string)e.Attribute("tag") };
				if (e.Name.LocalName == "button")
				{
					var button = new Button() { Name = control.Id, Text = (string)e.Attribute("label"), AutoSize = true, Tag = e };
					button.Click += (s, a) => call((string)e.Attribute("onAction"), control);
					panel.Controls.Add(button);
				}
				else if (e.Name.LocalName == "labelControl")
				{
					panel.Controls.Add(new Label() { Name = control.Id, AutoSize = true, Tag = e });
				}
			}
			string onLoad = (string)ui.Attribute("onLoad");
			if (onLoad != null)
				ribbon.GetType().GetMethod(onLoad).Invoke(ribbon, new object[] { this });
			Invalidate();
		}

		private object call(string method, Control control)
		{
			return method == null ? null : ribbon.GetType().GetMethod(method).Invoke(ribbon, new object[] { control });
		}

		/// <summary>
		/// Only getEnabled and getLabel are read again here; Office's ribbon also calls the other
		/// get callbacks a control declares, such as getVisible.
		/// </summary>
		public new void Invalidate()
		{
			foreach (System.Windows.Forms.Control c in panel.Controls)
			{
				var e = (XElement)c.Tag;
				var control = new Control() { Id = c.Name, Tag = (string)e.Attribute("tag") };
				if (e.Attribute("getEnabled") != null)
					c.Enabled = (bool)call((string)e.Attribute("getEnabled"), control);
				if (e.Attribute("getLabel") != null)
					c.Text = (string)call((string)e.Attribute("getLabel"), control);
			}
		}

		/// <summary>
		/// Any control ID refreshes every control here, while Office's InvalidateControl refreshes
		/// only the named control.
		/// </summary>
		public void InvalidateControl(string controlID)
		{
			Invalidate();
		}
	}
}
