/*
 * Calls `SsOutlook.Globals` helpers in turn and prints each result: decoding an encoded subject,
 * splitting a display name from an address, checking two address strings, and disabling a
 * registered add-in.
 */
using System;
using System.IO;
using System.Text;
using SsOutlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SsOutlookExample
{
	/// <summary>
	/// SsOutlook.Globals の使用例: 件名のデコード、アドレスの解析と検査、アドインの無効化 (Outlook の代役で)
	/// </summary>
	class Program
	{
		static void Main()
		{
			Console.OutputEncoding = new UTF8Encoding(false);

			// ISO-2022-JP を Base64 で符号化した件名 (「会議のお知らせ」)
			Console.WriteLine("件名: " + Globals.DecodeMailSubject("=?ISO-2022-JP?B?GyRCMnE1RCROJCpDTiRpJDsbKEI=?="));

			string addr = "", name = "";
			// The parsed address and name come back through the ref arguments; the return value is
			// printed after them.
			bool found = Globals.getNameAndAddr("\"山田\" <taro@example.jp>", ref addr, ref name);
			Console.WriteLine("名前: {0} アドレス: {1} ({2})", name, addr, found);

			foreach (var s in new[] { "taro@example.jp", "山田 <taro@example.jp>" })
			{
				Console.WriteLine("{0} は{1}", s, Globals.IsValidMailAddress(s) ? "有効" : "無効");
			}

			// レジストリにキーのないアドインは COMAddIns の一覧で切断される
			string store = Path.Combine(Path.GetTempPath(), "SsOutlookExample-" + Guid.NewGuid().ToString("N") + ".xml");
			// The store file has a GUID in its name, so each run uses a fresh file, which is
			// deleted at the end.
			var app = new Outlook.Application(store);
			var addin = new Microsoft.Office.Core.COMAddIn { Description = "SsOutlookExampleAddin", Connect = true };
			app.COMAddIns.Add(addin);
			string err = "";
			bool ok = Globals.DisableAddin(app, addin, addin.Description, ref err);
			// Success is reported only when the call returns true and the add-in's Connect flag
			// has been cleared.
			Console.WriteLine(ok && !addin.Connect ? "アドイン [{0}] を切断しました" : "アドイン [{0}] を無効化できません: " + err, addin.Description);
			File.Delete(store);
		}
	}
}
