using System.Text;

namespace Seal.General
{
	/// <summary>Small conversions shared by the maker's libraries.</summary>
	public static class Common
	{
		/// <summary>Parses text into value; false (value unchanged) when it is not an integer.</summary>
		public static bool StringToInteger(ref int value, string text)
		{
			int v;
			if (!int.TryParse(text, out v))
				return false;
			value = v;
			return true;
		}

		/// <summary>Guesses the encoding of one line: ISO-2022-JP, UTF-8 or Shift_JIS; null for pure ASCII or unknown.</summary>
		public static Encoding DiscermEncoding(byte[] data)
		{
			if (data == null)
				return null;
			bool high = false;
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] == 0x1b && i + 1 < data.Length && (data[i + 1] == '$' || data[i + 1] == '('))
					return Encoding.GetEncoding(50220);
				high |= 0x80 <= data[i];
			}
			if (!high)
				return null;
			if (isUtf8(data))
				return Encoding.UTF8;
			if (isShiftJis(data))
				return Encoding.GetEncoding(932);
			return null;
		}

		private static bool isUtf8(byte[] d)
		{
			for (int i = 0; i < d.Length; i++)
			{
				int n = d[i] < 0x80 ? 0 : (d[i] & 0xe0) == 0xc0 && 0xc2 <= d[i] ? 1 : (d[i] & 0xf0) == 0xe0 ? 2 : (d[i] & 0xf8) == 0xf0 && d[i] <= 0xf4 ? 3 : -1;
				if (n < 0 || d.Length <= i + n)
					return false;
				for (; 0 < n; n--)
					if ((d[++i] & 0xc0) != 0x80)
						return false;
			}
			return true;
		}

		private static bool isShiftJis(byte[] d)
		{
			for (int i = 0; i < d.Length; i++)
			{
				if (d[i] < 0x80 || (0xa1 <= d[i] && d[i] <= 0xdf))
					continue;
				if (!((0x81 <= d[i] && d[i] <= 0x9f) || (0xe0 <= d[i] && d[i] <= 0xfc)) || d.Length <= i + 1)
					return false;
				byte t = d[++i];
				if (t < 0x40 || t == 0x7f || 0xfc < t)
					return false;
			}
			return true;
		}
	}
}
