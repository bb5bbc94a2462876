using System;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using Microsoft.MetadirectoryServices;

namespace Microsoft.MetadirectoryServices.ERP
{

	internal sealed class PasswordGenerator 
	{
		private const string POLICY_ALPHA_NUMERIC = "alphanumeric";
		private const string POLICY_ALPHA = "alpha";
		private const string POLICY_NUMERIC = "numeric";
		private const int SAP_PASSWORD_MIN_LENGTH = 3;
		private const int SAP_PASSWORD_MAX_LENGTH = 32;
		private const int MIN_CHARACTER_SET = 3;
		private const int MAX_GENERATE_RETRIES = 100;

		private static readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

		private char[] _alphaCharSet;
		private string _passwordPolicy;
		private int _passwordMinLength = SAP_PASSWORD_MIN_LENGTH;
		private int _passwordMaxLength = 8;
		private SharedResourceManager _resourceMgr = SharedResourceManager.GetInstance();


		/// <summary>
		/// default constructor
		/// </summary>
		public PasswordGenerator()
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="passwordMinLength"></param>
		/// <param name="passwordMaxLength"></param>
		/// <param name="validCharSet"></param>
		/// <param name="policy"></param>
		public PasswordGenerator(int passwordMinLength, int passwordMaxLength, char[] validCharSet, string policy)
		{
			// Only the lower bound of min and the upper bound of max are checked; min greater than
			// max is not rejected.
			if (passwordMinLength < SAP_PASSWORD_MIN_LENGTH)
				throw new ArgumentOutOfRangeException("passwordMinLength");

			if (passwordMaxLength > SAP_PASSWORD_MAX_LENGTH)
				throw new ArgumentOutOfRangeException("passwordMaxLength");

			if (validCharSet.Length < MIN_CHARACTER_SET)
				throw new ArgumentOutOfRangeException("validCharSet");

			_passwordMinLength = passwordMinLength;
			_passwordMaxLength = passwordMaxLength;
			_passwordPolicy = policy;

			// validate the requested character set contains only alpha numeric characters
			_alphaCharSet = SAPMAUtils.GenerateAlphaCharSet(validCharSet);
			if (_alphaCharSet.Length < MIN_CHARACTER_SET)
				throw new ArgumentOutOfRangeException("validCharSet");
		}

		/// <summary>
		/// password policy accesssor methods
		/// </summary>
		public string PasswordPolicy
		{
			get { return _passwordPolicy; }
			set { _passwordPolicy = value; }
		}

		/// <summary>
		/// password min length accesssor methods
		/// </summary>
		public int PasswordMinLength
		{
			get { return _passwordMinLength; }
			set 
			{ 
				if (value < SAP_PASSWORD_MIN_LENGTH)
					throw new ArgumentOutOfRangeException("PasswordMinLength");

				_passwordMinLength = value; 
			}
		}

		/// <summary>
		/// password max length accesssor methods
		/// </summary>
		public int PasswordMaxLength
		{
			get { return _passwordMaxLength; }
			set
			{
				if (value > SAP_PASSWORD_MAX_LENGTH)
					throw new ArgumentOutOfRangeException("PasswordMaxLength");
					
				_passwordMaxLength = value; 
			}
		}

		/// <summary>
		/// character set accesssor methods
		/// </summary>
		public char[] AlphaCharSet
		{
			get { return _alphaCharSet; }
			set 
			{
				if (value == null)
					throw new ArgumentNullException("AlphaCharSet");

				if (value.Length < MIN_CHARACTER_SET)
					throw new ArgumentOutOfRangeException("AlphaCharSet");

				_alphaCharSet = value; 
			}
		}

		/// <summary>
		/// generates a random SAP password based on the current properties 
		/// </summary>
		/// <returns>password string</returns>
		public string GeneratePassword()
		{
			string returnString = string.Empty;

			// Policy matching ignores case; an unset or unknown policy returns an empty string
			// rather than throwing.
			if (string.Compare(_passwordPolicy, POLICY_ALPHA_NUMERIC,true) == 0)
			{
				returnString = GenerateAlphaNumericPassword();
			}

			else if (string.Compare(_passwordPolicy, POLICY_ALPHA,true) == 0)
			{
				returnString = GenerateAlphaPassword();
			}

			else if (string.Compare(_passwordPolicy, POLICY_NUMERIC,true) == 0)
			{
				returnString = GenerateNumericPassword();
			}

			return returnString;
		}

		/// <summary>
		/// generate a SAP alpha and numeric compliant password (.net function to support this)
		/// </summary>
		/// <returns>password string</returns>
		private string GenerateAlphaNumericPassword()
		{
			// get the alpha and then the numeric...split the max byte size between the two
			string alpha = GenerateAlphaPassword();
			string numeric = GenerateNumericPassword();
			
			// An odd maximum gives the extra character to the digits. For example, max 7 gives 3
			// letters followed by 4 digits.
			int alphaTokenSize = _passwordMaxLength / 2;
			int numericTokenSize = _passwordMaxLength / 2;
			// Both halves are generated at full maximum length, so Substring never runs past their
			// ends.
			if ((_passwordMaxLength % 2) > 0)
			{
				numericTokenSize = (_passwordMaxLength / 2) + 1;
			}

			// concatenate the two tokens
			string alphaToken = alpha.Substring(0, alphaTokenSize);
			string numericToken = numeric.Substring(0, numericTokenSize);
			string password = alphaToken + numericToken;

			return password;
		}

		/// <summary>
		/// generate a SAP alpha compliant password (.net function to support this)
		/// </summary>
		/// <returns>password string</returns>
		private string GenerateAlphaPassword()
		{
			int retryAttempts = 0;

			string returnString = string.Empty;
			bool attemptSuccessful = false;

			StringBuilder sb = new StringBuilder();

			// verify the current password settings
			ValidatePasswordProperties();

			// attempt to generate an SAP compliant password may 100 times before exiting
			for ( ; retryAttempts < MAX_GENERATE_RETRIES; retryAttempts++)
			{
				sb = new StringBuilder(_passwordMaxLength);
				// Generated passwords are always exactly the maximum length; the minimum length is
				// only validated, never used to choose a length.
				for (int i = 0; i < _passwordMaxLength; i++)
				{
					int nextChar  = NextRandom(_alphaCharSet.Length);
					sb.Append(_alphaCharSet[nextChar]);
				}

				returnString = sb.ToString();
				if (IsPasswordComplient(returnString))
				{
					attemptSuccessful = true;
					break;
				}
			}

			// raise an exception because the max attempts were exceeded
			if (!attemptSuccessful)
			{
				throw new SAPMAException(_resourceMgr.GetString("MSG_CANNOT_GENERATE_PASSWORD"));
			}
			
			return returnString;
		}

		/// <summary>
		/// generate a SAP numeric compliant password (.net function to support this)
		/// </summary>
		/// <returns>password string</returns>
		private string GenerateNumericPassword()
		{
			ValidatePasswordProperties();

			string returnString = string.Empty;

			StringBuilder sb = new StringBuilder();
			// Numeric passwords are drawn again, like the alpha ones, until they pass the
			// compliance check.
			for (int retryAttempts = 0; retryAttempts < MAX_GENERATE_RETRIES && !IsPasswordComplient(returnString); retryAttempts++)
			{
				sb = new StringBuilder(_passwordMaxLength);
				for (int i = 0; i < _passwordMaxLength; i++)
				{
					int nextChar  = NextRandom(10);
					sb.Append(nextChar.ToString());
				}

				returnString = sb.ToString();
			}

			if (!IsPasswordComplient(returnString))
			{
				throw new SAPMAException(_resourceMgr.GetString("MSG_CANNOT_GENERATE_PASSWORD"));
			}

			return returnString;
		}

		/// <summary>
		/// returns a cryptographically random number from 0 up to but excluding maxValue
		/// </summary>
		/// <param name="maxValue">exclusive upper bound</param>
		/// <returns>random number</returns>
		private static int NextRandom(int maxValue)
		{
			byte[] buffer = new byte[4];
			_random.GetBytes(buffer);
			// Scaling a 32-bit value into [0,1) and multiplying keeps the result below maxValue.
			// For example, the largest draw, 4294967295, with maxValue 10 gives 9.
			return (int)(BitConverter.ToUInt32(buffer, 0) / ((double)uint.MaxValue + 1) * maxValue);
		}

		/// <summary>
		/// verify the current sap password settings
		/// </summary>
		private void ValidatePasswordProperties()
		{
			// validate the SAP password is within the propert range
			if (_passwordMinLength < SAP_PASSWORD_MIN_LENGTH)
				throw new ArgumentOutOfRangeException("passwordMinLength");

			if (_passwordMaxLength > SAP_PASSWORD_MAX_LENGTH)
				throw new ArgumentOutOfRangeException("passwordMaxLength");

			if (_alphaCharSet == null || _alphaCharSet.Length < MIN_CHARACTER_SET)
				throw new ArgumentOutOfRangeException("_alphaCharSet");
		}

		/// <summary>
		/// check to see if the password does not start with a special ! or ?
		/// also check to make sure it does not start with a triple repeatably character
		/// </summary>
		/// <param name="password">password to check for repeatble chars</param>
		/// <returns>bool if password is SAP compliant</returns>
		private bool IsPasswordComplient(string password)
		{
			// Shorter strings are rejected first so that the Substring(0,3) below cannot throw.
			if (password == null || password.Length < SAP_PASSWORD_MIN_LENGTH)
			{
				return false;
			}

			// check for initial chars
			string s = password.Substring(0,1);
			// A password may not begin with "!" or "?".
			if (string.Compare(s, "!", true) == 0 || 
				string.Compare(s, "?", true) == 0 
				)
			{
				return false;
			}

			// check for repeating chars
			s = password.Substring(0,1);
			// A password may not begin with three identical characters, for example "aaa1".
			if (password.StartsWith(s + s + s))
			{
				return false;
			}

			// check for a blank space consecutively
			s = password.Substring(0,3);
			// The test is "> 0", so a space in the first position is not rejected, only one in the
			// second or third.
			if (s.IndexOf(" ") > 0 )
			{
				return false;
			}

			// check that first four chars do not contain:  PASS or SAP*
			if (password.Length >= 4)
			{
				s = password.Substring(0,4);
				// The comparison is case-sensitive, so lower-case "pass" is still accepted.
				if (s.StartsWith("PASS") || s.StartsWith("SAP*"))
				{
					return false;
				}
			}

			return true;
		}
	}
}
