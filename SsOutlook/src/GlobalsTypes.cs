using System;
using System.Runtime.InteropServices;

namespace SsOutlook
{
	public partial class Globals
	{
		/// <summary>
		/// MAPI プロパティタグの名前とコード (上位 16 ビットが ID、下位 16 ビットが型)
		/// </summary>
		public class OutlookPropertyTag
		{
			public string Name { get; set; }
			public uint Code { get; set; }
		}

		/// <summary>
		/// MAPI の SPropValue。Value は 8 バイトの共用体 (文字列型なら文字列へのポインタ)
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SPropValue
		{
			public uint ulPropTag;
			public uint dwAlignPad;
			public long Value;
		}

		/// <summary>
		/// COM オブジェクトであるときだけ Marshal.ReleaseComObject で解放する (null は何もしない)。
		/// Mono の Marshal.ReleaseComObject は COM でないオブジェクトに例外を投げるため
		/// </summary>
		public static void ReleaseComObject(object o)
		{
			if (o != null && Marshal.IsComObject(o))
			{
				Marshal.ReleaseComObject(o);
			}
		}
	}
}
