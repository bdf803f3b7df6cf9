using System;
using System.Text.RegularExpressions;

namespace BRIMEBEX.Helpers
{
    public class StringHelper
	{
		public static string ToTitleCase(string pInput)
		{
			string sLetterBefore = "";
			string sTemp = "";
			if (pInput.Length == 0)
				return pInput;
			sTemp = pInput.Substring(0, 1).ToUpper(); //first letter is AlwaysToTitleCase
			pInput = pInput.Substring(1).ToLower();
			for (int i = 0; i < pInput.Length; i++)
			{
				if (i > 0)
					sLetterBefore = pInput.Substring(i - 1, 1);

				if (sLetterBefore.Equals(" ") || sLetterBefore.Equals("\t") || sLetterBefore.Equals("\n") || sLetterBefore.Equals("."))
				{
					sTemp += pInput.Substring(i, 1).ToUpper();
				}
				else
				{
					sTemp += pInput.Substring(i, 1);
				}
			}
			return sTemp;
		}

		public static string Reverse(string pInput)
		{
			if (pInput.Length <= 1)
				return pInput;

			char[] aChars = pInput.ToCharArray();
			Array.Reverse(aChars);
			return new string(aChars);
		}

		public static bool isPalindrome(string pInput)
		{
			int iTop = pInput.Length - 1;
			int iMiddle = iTop / 2;
			for (int i = 0; i <= iMiddle; i++)
			{
				if (pInput.Substring(i, 1) != pInput.Substring(iTop - i, 1))
					return false;
			}
			return true;
		}

		public static String Left(String pInput, int pLength)
		{
			// Function LEFT returns the first N characters.
			// Function accepts a String to be processed and an int value indicating-
			// the LENGTH of the left-most part we want to keep.

			// Should not cut more than the string length.
			if (pLength > pInput.Length)
			{
				return pInput;
			}

			// Returns empty space if size is negative
			if (pLength > 0)
			{
				return pInput.Substring(0, pLength);
			}
			return "";
		}

		public static String Right(String pInput, int pLength)
		{
			// Function RIGHT returns the last N characters.
			// Function accepts a String to be processed and an int value indicating-
			// the LENGTH of the right-most part we want to keep.

			// Should not cut more than the string length.
			if (pLength > pInput.Length)
			{
				return pInput;
			}

			// Returns empty space if size is negative
			if (pLength > 0)
			{
				return pInput.Substring(pInput.Length - pLength, pLength);
			}
			return "";
		}
		public static int CharCount(string pSource, string pSearch)
		{
			// Function CHARCOUNT receives a string and checks how many times a given
			// character appears in it.
			// Receives: String and char.            Returns: int.
			int iCount = 0;
			int i = pSource.IndexOf(pSearch);
			while (i != -1)
			{
				iCount++;
				pSource = pSource.Substring(i + 1);
				i = pSource.IndexOf(pSearch);
			}
			return iCount;
		}
		public static int CharCount(string pSource, string pSearch, bool pIgnoreCase)
		{
			if (pIgnoreCase)
			{
				return CharCount(pSource.ToLower(), pSearch.ToLower());
			}
			return CharCount(pSource, pSearch);
		}

		public static string ToSingleSpace(string pInput)
		{
			// Function ToSingleSpace receives a string and checks if there are two
			// white space characters side by side. If text has two white spaces, will
			// recall function with pParam without the first space until there's only
			// one.
			int i = pInput.IndexOf("  ");
			if (i == -1)
				return pInput;

			return ToSingleSpace(pInput.Substring(0, i) + pInput.Substring(i + 1));
		}

		public static bool isNumeric(string pValue)
		{
			Regex regNumber = new Regex(@"^\d+$");
			Match mch = regNumber.Match(pValue);
			return mch.Success;
		}
		public static bool isDecimal(string pValue)
		{
			Regex regNumber = new Regex(@"^\d+(\.\d+)?$");
			Match mch = regNumber.Match(pValue);
			return mch.Success;

		}

    }


}
