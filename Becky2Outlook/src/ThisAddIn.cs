using System;
using System.Reflection;
using Microsoft.Office.Core;

namespace Becky2Outlook
{
	/// <summary>
	/// The add-in class Outlook loads: it makes the logic and the ribbon and starts the logic at
	/// Outlook's startup.
	/// </summary>
	public partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
	{
		public static Becky2OutlookRibbon ExplorerRibbon { get; private set; }

		public Becky2OutlookLogic Logic { get; private set; }

		public ThisAddIn()
		{
			this.Startup += ThisAddIn_Startup;
		}

		private Becky2OutlookLogic getLogic()
		{
			if (Logic == null)
			{
				Logic = new Becky2OutlookLogic(Assembly.GetExecutingAssembly());
			}
			return Logic;
		}

		private void ThisAddIn_Startup(object sender, EventArgs e)
		{
			Becky2OutlookLogic.AddIn_Startup(this.Application, getLogic());
		}

		protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
		{
			ExplorerRibbon = new Becky2OutlookRibbon();
			getLogic().setRibbon(ExplorerRibbon);
			return ExplorerRibbon;
		}
	}
}
