/*
 * Reads folder.lst from the data directory as Shift_JIS and splits it on CRLF. It creates one
 * BMailBox for each non-empty line, in file order.
 */
using System;
using System.Text.RegularExpressions;
using Seal.Win32;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace CsBecky
{
	public class BMailBoxes
	{
		public string[] MailBoxFolders { get; set; }

		public List<BMailBox> MailBoxList { get; set; }

		public BMailBoxes(BeckySetting setting)
		{
			string setDir = setting.DataDir;
			//Beckyのフォルダを列挙しておく。
			string folderLst = WinFunc.MakePath(null, setDir, @"folder.lst");

			MailBoxFolders = null;

			using (StreamReader reader = new StreamReader(folderLst, Encoding.GetEncoding("Shift_JIS")))
			{
				string allread = reader.ReadToEnd();
				reader.Close();
				// A trailing CRLF leaves an empty last entry, which the length check below skips.
				MailBoxFolders = Regex.Split(allread, "\r\n");
			}

			MailBoxList = new List<BMailBox>();
			if (MailBoxFolders != null && 0 < MailBoxFolders.Length)
			{
				// The counter advances only for non-empty lines. For example, lines "A", "", "B"
				// get indexes 1 and 2.
				int i = 1;
				foreach (string sfolder in MailBoxFolders)
				{
					if (0 < sfolder.Length)
					{
						BMailBox mailBox = new BMailBox(WinFunc.MakePath(null, setDir, sfolder), i++);
						MailBoxList.Add(mailBox);
					}
				}
			}
		}
	}
}
