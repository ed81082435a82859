/*
 * Splits text on newline characters, treating null or empty as one empty line so LineCount gives 1
 * and Max never sees an empty sequence.
 */
using System.Linq;

namespace Util
{
	internal static class String
	{
		public static string[] Lines (string s)
		{
			return (string.IsNullOrEmpty (s)) ? new string[]{ string.Empty } : s.Split ('\n');
		}

		public static int LineCount (this string s)
		{
			return Lines (s).Length;
		}

		public static int GetMaxLineLength (this string s)
		{
			return Lines (s).Max (x => x.Length);
		}
	}

}
