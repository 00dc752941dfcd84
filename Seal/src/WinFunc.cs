using System.IO;
using System.Text;

namespace Seal.Win32
{
	/// <summary>Path helpers after the Win32 C runtime, joining with the platform separator.</summary>
	public static class WinFunc
	{
		/// <summary>Joins the parts like _makepath; a '\' in a part becomes the platform separator, and null or empty parts are skipped.</summary>
		public static string MakePath(string drive, string dir, string fname, string ext = null)
		{
			char sep = Path.DirectorySeparatorChar;
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(drive))
				sb.Append(drive.EndsWith(":") ? drive : drive + ":");
			foreach (string part in new[] { dir, fname })
			{
				if (string.IsNullOrEmpty(part))
					continue;
				string p = part.Replace('\\', sep);
				if (0 < sb.Length && sb[sb.Length - 1] != ':')
					p = (sb[sb.Length - 1] == sep ? "" : sep.ToString()) + p.TrimStart(sep);
				sb.Append(p);
			}
			if (!string.IsNullOrEmpty(ext))
				sb.Append(ext[0] == '.' ? ext : "." + ext);
			return sb.ToString();
		}
	}
}
