using System;
using System.Collections.Generic;
using System.Text;

namespace Seal.General
{
	/// <summary>Quoted-printable decoding.</summary>
	public static class QuotedPrintable
	{
		/// <summary>Decodes =XX escapes and soft line breaks into bytes, then reads them with enc.</summary>
		public static string Decode(string text, Encoding enc)
		{
			// Null or empty text comes back unchanged.
			if (string.IsNullOrEmpty(text))
				return text;
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '=')
				{
					if (i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
					{
						bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
						i += 2;
						continue;
					}
					// A lone '=' at the very end is dropped.
					if (i + 1 == text.Length)
						continue;
					// '=' before CR, LF or CR LF is a soft line break, and the break is dropped
					// with it.
					if (text[i + 1] == '\r' || text[i + 1] == '\n')
					{
						i += (text[i + 1] == '\r' && i + 2 < text.Length && text[i + 2] == '\n') ? 2 : 1;
						continue;
					}
				}
				// Other characters, including an '=' that starts neither an escape nor a break,
				// become bytes of enc.
				bytes.AddRange(enc.GetBytes(text[i].ToString()));
			}
			return enc.GetString(bytes.ToArray());
		}
	}
}
