using System;
using System.IO;
using System.Text;

namespace Seal.Win32
{
	/// <summary>Managed reader of a Shift_JIS ini file with GetPrivateProfileString/Int semantics.</summary>
	public class Win32IniFile
	{
		private readonly string path;

		public Win32IniFile(string path)
		{
			this.path = path;
		}

		/// <summary>The trimmed value of key in section (both case-insensitive), or def when the file, section or key is absent.</summary>
		public string ReadString(string section, string key, string def = "")
		{
			return find(section, key) ?? def ?? "";
		}

		/// <summary>Like GetPrivateProfileInt: the leading decimal digits of the value, 0 when it has none, def when absent or empty.</summary>
		public uint ReadInteger(string section, string key, uint def)
		{
			string value = find(section, key);
			if (string.IsNullOrEmpty(value))
				return def;
			int i = (value[0] == '-' || value[0] == '+') ? 1 : 0;
			long n = 0;
			for (; i < value.Length && char.IsDigit(value[i]) && value[i] < 0x80; i++)
				n = unchecked(n * 10 + (value[i] - '0'));
			return unchecked((uint)(value[0] == '-' ? -n : n));
		}

		private string find(string section, string key)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return null;
			bool inSection = false;
			foreach (string raw in File.ReadAllLines(path, Encoding.GetEncoding(932)))
			{
				string line = raw.Trim();
				if (line.StartsWith("["))
				{
					int end = line.IndexOf(']');
					inSection = string.Equals((end < 0 ? line.Substring(1) : line.Substring(1, end - 1)).Trim(), section, StringComparison.OrdinalIgnoreCase);
					continue;
				}
				int eq = line.IndexOf('=');
				if (inSection && 0 < eq && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
				{
					string value = line.Substring(eq + 1).Trim();
					return (1 < value.Length && value[0] == '"' && value[value.Length - 1] == '"') ? value.Substring(1, value.Length - 2) : value;
				}
			}
			return null;
		}
	}
}
