/*
 * HashString returns the 32-character lowercase hex MD5 of a string's ASCII bytes, and LatexCache
 * uses it as a file name. Characters outside ASCII become '?' before hashing.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace Wikiexe
{
	public static class Utils
	{
		public static string HashString(string Value)
		{
			System.Security.Cryptography.MD5CryptoServiceProvider x = new System.Security.Cryptography.MD5CryptoServiceProvider();
			byte[] data = System.Text.Encoding.ASCII.GetBytes(Value);
			data = x.ComputeHash(data);
			string ret = "";
			for (int i = 0; i < data.Length; i++)
				ret += data[i].ToString("x2").ToLower();
			return ret;
		}


	}
}
