using System;
using System.IO;
using System.Reflection;
using Microsoft.Office.Core;
using Sealed;

namespace Becky2Outlook
{
	/// <summary>
	/// The add-in's ribbon: one button for each wizard, enabled while the licence allows use, and
	/// a label with the licence state.
	/// </summary>
	public class Becky2OutlookRibbon : IRibbonExtensibility
	{
		private Becky2OutlookLogic logic;
		private IRibbonUI ribbon;

		public bool Enabled { get; private set; }
		public string LicenseLabel { get; private set; } = "";

		public void setLogic(Becky2OutlookLogic logic)
		{
			this.logic = logic;
		}

		public string GetCustomUI(string ribbonID)
		{
			using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Becky2Outlook.Becky2OutlookRibbon.xml"))
			using (var reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		public void onLicenseChanged(bool enabled, LicenseInfo info)
		{
			Enabled = enabled;
			LicenseLabel = (info.RunType < ELicenseRunType.Registered) ? "試用版（ライセンス未登録）" : "登録版";
			ribbon?.Invalidate();
		}

		public void Ribbon_Load(IRibbonUI ribbonUI)
		{
			ribbon = ribbonUI;
		}

		public bool GetEnabled(IRibbonControl control)
		{
			return Enabled;
		}

		public string GetLicenseLabel(IRibbonControl control)
		{
			return LicenseLabel;
		}

		public void OnContactWizard(IRibbonControl control)
		{
			logic.contactWizard();
		}

		public void OnAccountWizard(IRibbonControl control)
		{
			logic.accountWizard();
		}

		public void OnMailWizard(IRibbonControl control)
		{
			logic.mailWizard();
		}

		/// <summary>
		/// The button's tag names the EImportType of its rules.
		/// </summary>
		public void OnRuleWizard(IRibbonControl control)
		{
			logic.ruleWizard((EImportType)Enum.Parse(typeof(EImportType), control.Tag));
		}
	}
}
