using System;
using System.IO;
using System.Text;

namespace Seal.Slogger
{
	public enum ELogLevel { OK, INFO, DETAIL }

	/// <summary>Appends time-stamped lines to a UTF-8 log file; a failed write is dropped silently.</summary>
	public class SscLogger
	{
		private readonly object sync = new object();

		public SscLogger(string logFilePath)
		{
			FileName = logFilePath;
		}

		public string FileName { get; private set; }

		/// <summary>Writes "yyyy/MM/dd HH:mm:ss [LEVEL] msg"; never throws.</summary>
		public void put(string msg, ELogLevel level = ELogLevel.OK, string file = "", string function = "", int line = 0)
		{
			try
			{
				lock (sync)
				{
					string dir = Path.GetDirectoryName(FileName);
					if (!string.IsNullOrEmpty(dir))
						Directory.CreateDirectory(dir);
					File.AppendAllText(FileName, string.Format("{0:yyyy/MM/dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, level, msg, Environment.NewLine), new UTF8Encoding(false));
				}
			}
			catch
			{
			}
		}
	}
}
