using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Text;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Utility methods to build character sets from code pages.
	/// </summary>
	internal sealed class CodePageCharacterSetUtils
	{
		private CodePageCharacterSetUtils()
		{
		}

		/// <summary>
		/// Returns the valid set of characters by passing the code page name.
		/// </summary>
		/// <param name="codePageName"></param>
		/// <returns>character set as an array</returns>
		public static char[] GetValidCharacters(string codePageName)
		{
			Encoding codePage = Encoding.GetEncoding(codePageName);
			char[] validCharacters = RetrieveCharacterSet(codePage);

			return validCharacters;
		}

		/// <summary>
		/// Returns the valid set of characters by passing the code page id.
		/// </summary>
		/// <param name="codePage"></param>
		/// <returns>character set as an array</returns>
		public static char[] GetValidCharacters(int codePage)
		{
			Encoding cp = Encoding.GetEncoding(codePage);
			char[] validCharacters = RetrieveCharacterSet(cp);
			return validCharacters;
		}

		/// <summary>
		/// Returns the character set array based on the match characters found.
		/// </summary>
		/// <param name="characterSetArray"></param>
		/// <param name="exclusion"></param>
		/// <param name="exlude"></param>
		/// <returns></returns>
		public static char[] RefineCharacterSet(char[] characterSetArray, Regex exclusion, bool exlude)
		{
			char[] charSet;
			// remaining starts as a full copy for exclusion mode; matches starts empty and collects
			// matches for inclusion mode.
			ArrayList remaining = new ArrayList(characterSetArray);
			ArrayList matches = new ArrayList();

			for (int i = 0; i < characterSetArray.Length; i++)
			{
				if (exlude)
				{
					// ArrayList.Remove drops only the first equal element, so duplicate characters
					// in the input each get removed on their own pass.
					if (exclusion.IsMatch(Convert.ToString(characterSetArray[i])))
						remaining.Remove(characterSetArray[i]);
				}
				else
				{
					if (exclusion.IsMatch(Convert.ToString(characterSetArray[i])))
						matches.Add(characterSetArray[i]);
				}
			}
			if (exlude)
			{
				charSet = new char[remaining.Count];
				remaining.CopyTo(charSet, 0);
			}
			else
			{
				charSet = new char[matches.Count];
				matches.CopyTo(charSet, 0);
			}

			return charSet;
		}

		/// <summary>
		/// Removed non printable and white space from character set. 
		/// </summary>
		/// <param name="characterSet"></param>
		/// <returns></returns>
		public static char[] RemoveNonPrintableAndWhiteSpaceFromCharacterSet(char[] characterSet)
		{
			ArrayList charList = new ArrayList();

			for (int i = 0; i < characterSet.Length; i++)
			{
				// IsStringSet on a single-character string is always true, so only the control and
				// whitespace tests filter anything.
				if (!(char.IsControl(characterSet[i]))	&&
					!(char.IsWhiteSpace(characterSet[i])) &&
					IsStringSet(Convert.ToString(characterSet[i]))
					)
					charList.Add(characterSet[i]);
			}
			char[] charArray = new char[charList.Count];
			charList.CopyTo(charArray, 0);
			return charArray;
		}

		/// <summary>
		/// Retrieves the valid characters based on code page.
		/// </summary>
		/// <param name="cp"></param>
		/// <returns>char[]</returns>
		private static char[] RetrieveCharacterSet(Encoding cp)
		{
			System.Text.Decoder decoder = cp.GetDecoder();
			ArrayList characterSet = new ArrayList();

			// Only code points 0 through 65533 are tested, so U+FFFE and U+FFFF are never
			// included.
			for(int i=0; i < 65534; i++)
			{
				// Lone surrogate values are tested too; the encoder's fallback turns them into a
				// replacement that fails the round trip, so they drop out.
				char[] charTest = {Convert.ToChar(i)};	
				char[] charOut = {'0'};
				byte[] conversion = cp.GetBytes(charTest);
				decoder.GetChars(conversion, 0, conversion.Length, charOut, 0);
				// A character is kept only if it survives an encode and decode round trip;
				// characters the code page cannot represent come back as a fallback character and
				// fail the comparison.
				if(Convert.ToString(charTest[0]) == Convert.ToString(charOut[0]))
					characterSet.Add(charTest[0]);
			}

			char[] characters = new char[characterSet.Count];
			characterSet.CopyTo(characters, 0);
			return characters;
		}

		/// <summary>
		/// Utility method to test of a string is set
		/// </summary>
		/// <param name="searchString"></param>
		/// <returns>boolean</returns>
		private static bool IsStringSet(string searchString)
		{
			if ((searchString == null) || (String.Compare(searchString, string.Empty) == 0))
				return false;

			return true;
		}
    }
}
