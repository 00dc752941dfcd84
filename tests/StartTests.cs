/*
 * Checks that an unlicensed start sets the trial caps, enables the ribbon with a trial label,
 * writes BIZ_FILTER into its settings file, and logs its shutdown.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Becky2Outlook.Tests
{
	public class StartTests
	{
		[Fact]
		public void UnlicensedStartEnablesTheRibbonWithTheTrialCapsAndWritesItsSettings()
		{
			string settings;
			using (var host = new AddinHost())
			{
				var logic = host.Logic;
				settings = Path.Combine(logic.AppDataPath, logic.AddinFileNode + ".internal");
				Assert.Equal(30, logic.MaxAddressbookConvert);
				Assert.Equal(10, logic.MaxFolderConvert);
				Assert.Equal(5, logic.MaxRuleConvert);
				Assert.True(ThisAddIn.ExplorerRibbon.Enabled);
				Assert.Contains("試用版", ThisAddIn.ExplorerRibbon.LicenseLabel);
				Assert.Contains("BIZ_FILTER", File.ReadAllText(settings));
			}
			// Read after the host is disposed, so the shutdown line is the log's last.
			string log = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(settings), "Becky2Outlook.log")).Last();
			Assert.Contains("Becky2Outlook を終了しました", log);
		}
	}
}
