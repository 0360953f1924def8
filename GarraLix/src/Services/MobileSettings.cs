/*
 * Holds the mobile app's settings and their defaults, mostly as plain properties, plus PmsCrypt
 * for encoding strings. A few properties carry logic. WebServiceVersion derives the number behind
 * WebServiceSupportsEncryptedQueries, ApplicationID also updates PELNELINUser, and
 * EnableMapModsForCanadianExpenses depends on DatabaseDependancyLevel. SettingsQRCode packs
 * ServerURL, ADFSAuthority and ClientID into one encrypted string and unpacks them again. PmsCrypt
 * offers two encryption pairs: DES keyed by the first eight characters of a key string, and
 * TripleDES keyed by a password-derived key. It also has two character transforms, StarCrypt and
 * SGDecodePassword.
 */
using System;

namespace GarraLix.Services
{
	public class MobileSettings
	{
		bool internalSettingsChange = false;
        /// <summary>
        /// Levels below 2 force EnableMapModsForCanadianExpenses to false whatever was stored.
        /// </summary>
        private int databaseDependancyLevel = 1;
		private int applicationID = 3;
   		private string computerName = "Iphone";
		private string applicationName = "OBRAVEX";
		private string applicationVersion = "2.1";
        private string webServiceVersion = "";
        /// <summary>
        /// -1 until WebServiceVersion is first set; 0 after a version string without exactly four
        /// parts.
        /// </summary>
        private int webServiceVersionNumber = -1;
        private string domain = "";
		/// <summary>
		/// Set by ToggleView and never cleared in this class; the consumer resets it through
		/// ViewChanged.
		/// </summary>
		bool viewChanged = false;
		bool weekView = false;
		private bool clearFavoritesOnErase = true;
		private string passwordFormatHint = "Password must be a minimum of 6 characters containing an upper and a lower case letter, a number and a non-numeric/non-alphabetic character – e.g.Pass!2";
		private int testConnectionTimeout = 5;
		private string billingDateFormat = "dd MMM yyyy";
		private string billingPreparedDateFormat = "dd MMM yyyy HH:mm";
		private string billingAmountFormat = "n";
		private string billingCurrencyFormat = "c";
		/// <summary>
		/// Two sections separated by a semicolon give positive and negative amounts each an
		/// explicit sign.
		/// </summary>
		private string billingSignedAmountFormat = "+###,###,##0.00;-###,###,##0.00";

		private bool biometricSettingsSet = false;
		private bool biometricAuthorization = false;
		private bool biometricAuthorizationRequired = false;
		private string biometricPassword = "";

		/// <summary>
		/// Key string for SettingsQRCode; PmsCrypt uses only its first eight characters.
		/// </summary>
		private string settingsKey = "SETTINGS_KEY_PLACEHOLDER";
		private int mbaCommentLength = 100;
		private bool enableMapModsForCanadianExpenses = false;
		private bool forceLoginOnActivate = false;

        public MobileSettings()
		{
		}

		public bool ForceLoginOnActivate
		{
			get { return forceLoginOnActivate; }
			set { forceLoginOnActivate = value; }
		}

		public bool BiometricSettingsSet
		{
			get 
			{ 
				return biometricSettingsSet; 
			}
			set 
			{ 
				biometricSettingsSet = value; 
			}
		}

		public bool BiometricAuthorization
		{
			get 
			{ 
				return biometricAuthorization; 
			}
			set 
			{ 
				biometricAuthorization = value; 
			}
		}

		public bool BiometricAuthorizationRequired
		{
			get 
			{ 
				return biometricAuthorizationRequired; 
			}
			set 
			{ 
				biometricAuthorizationRequired = value; 
			}
		}
		public string BiometricPassword
		{
			get 
			{ 
				return biometricPassword; 
			}
			set 
			{ 
				biometricPassword = value; 
			}
		}

		public bool InternalSettingsChange
		{
			get 
			{ 
				return internalSettingsChange; 
			}
			set 
			{ 
				internalSettingsChange = value; 
			}
		}

		public string ServerURL { get; set; }
		public string ADFSAuthority { get; set; }
		public string ClientID { get; set; }
        public string Domain { get => domain; set => domain = value; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public float FontScalingFactor { get; set; }
  		public bool EraseLocalData { get; set; }
		public bool WorkOffline { get;  set; }
		public bool ClearFavoritesOnErase { get => clearFavoritesOnErase; set => clearFavoritesOnErase = value; }
		public bool ShowNetworkStatusChange { get;  set; }
		public int ApplicationID 
		{
			get { return applicationID; }
			set 
			{ 
				applicationID = value; 
				// Each set is also copied to the static PELNELINUser.CreatedByApplicationID; the
				// field's initial value is not copied there.
				PELNELINUser.CreatedByApplicationID = value; 
			}
		}
		public string ComputerName { get => computerName; set => computerName = value; }
		public string ApplicationName { get => applicationName; set => applicationName = value; }
		public string ApplicationVersion { get => applicationVersion; set => applicationVersion = value; }
		public string PasswordFormatHint { get => passwordFormatHint; set => passwordFormatHint = value; }
		public string WebServiceVersion 
		{ 
			get  
			{
                return webServiceVersion;
			} 
			set
            {
                webServiceVersion = value;
                // Four dot-separated parts become first*100000 + second*1000 + fourth, ignoring
                // the third: "2018.2.0.5" gives 201800000 + 2000 + 5 = 201802005. A non-numeric
                // part makes Convert.ToInt32 throw after webServiceVersion is already stored.
                string[] digits = webServiceVersion.Split(".".ToCharArray());
                if (digits.Length==4)
                    webServiceVersionNumber = (Convert.ToInt32(digits[0])*100000)+(Convert.ToInt32(digits[1])*1000)+(Convert.ToInt32(digits[3]));
                else
                    webServiceVersionNumber = 0;
			}
		}

        public int WebServiceVersionNumber 
        {
            get { return webServiceVersionNumber; }
        }

        /// <summary>
        /// True only above 201802000: "2018.2.0.0" is false, "2018.2.0.1" and "2018.3.0.0" are
        /// true, and an unset (-1) or malformed (0) version is false.
        /// </summary>
        public bool WebServiceSupportsEncryptedQueries
        {
            get {return (WebServiceVersionNumber>201802000);}
        }

        public bool WeekView { get => weekView; set => weekView = value; }

		/// <summary>
		/// Flips weekView and flags the change for whoever next reads ViewChanged.
		/// </summary>
		public void ToggleView()
		{
			weekView = !weekView;
			viewChanged = true;
		}
			
		public bool ViewChanged { get => viewChanged; set => viewChanged = value; }
		public int TestConnectionTimeout { get => testConnectionTimeout; set => testConnectionTimeout = value; }
		public int DatabaseDependancyLevel { get => databaseDependancyLevel; set => databaseDependancyLevel = value; }
		public string BillingDateFormat { get => billingDateFormat; set => billingDateFormat = value; }
		public string BillingPreparedDateFormat { get => billingPreparedDateFormat; set => billingPreparedDateFormat = value; }
		public string BillingAmountFormat { get => billingAmountFormat; set => billingAmountFormat = value; }
		public string BillingCurrencyFormat { get => billingCurrencyFormat; set => billingCurrencyFormat = value; }
		public string BillingSignedAmountFormat { get => billingSignedAmountFormat; set => billingSignedAmountFormat = value; }

		public int MBACommentLength { get => mbaCommentLength; set => mbaCommentLength = value; }
		public bool EnableMapModsForCanadianExpenses 
		{ 
			get 
			{ 
				if (DatabaseDependancyLevel < 2)
					return false;
				return enableMapModsForCanadianExpenses; 
			} 
			set => enableMapModsForCanadianExpenses = value; 
		}

		public string SettingsQRCode 
		{
			get
			{
				PmsCrypt p = new PmsCrypt();
				string stuff = "";
				try
				{
					// Each field ends in a newline so the setter can find it by its label; Encrypt
					// reports failure by returning exception text rather than throwing.
					stuff = p.Encrypt( 
						string.Format("OBRAVEX:url:{0}\nauth:{1}\nclientid:{2}\n", 
							ServerURL, 
							ADFSAuthority, 
							ClientID ),
						settingsKey);
				}
				catch
				{
					stuff = "";
				}

				// Output is a bracketed timestamp, the marker "] Star Settings=", then the Base64
				// ciphertext the setter reads back.
				return string.Format("[{0}] Star Settings={1}", DateTime.Now.ToString("dd MMM yyyy HH:mm"), stuff);
			}

			set
			{
				try
				{
                    PmsCrypt p = new PmsCrypt();

                    // pos>5 demands a bracketed prefix before the marker, and the ciphertext
                    // starts right after the 16-character marker.
                    int pos = value.IndexOf("] Star Settings=");
					if (pos>5)							
					{
						// Decrypt returns exception text on failure, which then fails the
						// 12-character prefix check; text shorter than 12 makes Substring throw
						// into the empty catch, leaving settings unchanged.
						string stuff = p.Decrypt(value.Substring(pos+16), settingsKey);

						if (stuff.Substring(0, 12) == "OBRAVEX:url:")
						{
							pos=12;
							string newServer="";
							string newADFS="";
							string newClient="";
							// cr is measured from pos. After each field, pos skips the field and
							// its label: 6 for "\nauth:", 10 for "\nclientid:" and 1 for the final
							// newline. A zero-length field stays empty.
							int cr = stuff.Substring(pos).IndexOf("\nauth:");
							if (cr>=0)
							{
								if (cr>0)
									newServer=stuff.Substring(pos, cr);
								pos+=cr+6;
								cr = stuff.Substring(pos).IndexOf("\nclientid:");
								if (cr>=0)
								{
									if (cr>0)
										newADFS=stuff.Substring(pos, cr);
									pos+=cr+10;
									cr = stuff.Substring(pos).IndexOf("\n");
									if (cr>=0)
									{
										if (cr>0)
											newClient=stuff.Substring(pos, cr);
										pos+=cr+1;
										// All three are applied together only when the final
										// newline ends the text exactly; anything extra or missing
										// changes nothing.
										if (stuff.Length==pos)
										{
											ServerURL = newServer;
											ADFSAuthority = newADFS;
											ClientID = newClient;
										}
									}
								}
							}
						}
					}
				}
				catch
				{
				}

			}
		}
    }

	/// <summary>
	/// Every Encrypt and Decrypt call overwrites the key field, so concurrent calls on one instance
	/// share that field.
	/// </summary>
	public class PmsCrypt
	{
		/// <summary>
		/// Set once and used by both Encrypt and Decrypt, so text encrypted by one instance
		/// decrypts with any other given the same key string.
		/// </summary>
		byte[] IV = null;   //8 byte Encryption Vector

		byte[] key = null;   //Encryption key from User

		public PmsCrypt()
		{
			IV = new byte[]	{0x14, 0x54, 0x26, 0xF8, 0x60, 0xBB, 0xAD, 0x9F};
		}

		/// <summary>
		/// Reverses Encrypt: Base64 is decoded, DES-decrypted with the same key derivation and IV,
		/// and read as UTF-8. Any failure, such as invalid Base64 or invalid padding, returns the
		/// exception message instead of throwing.
		/// </summary>
		public string Decrypt(string stringToDecrypt, string sEncryptionKey)
		{
			byte[] inputByteArray = new byte[stringToDecrypt.Length];
			try
			{
				// The key string is padded with '8' to eight characters and cut to eight, so "abc"
				// becomes "abc88888"; non-ASCII characters encode to more than eight UTF-8 bytes,
				// which DES rejects.
				key = System.Text.Encoding.UTF8.GetBytes((sEncryptionKey.PadRight(8, '8')).Substring(0, 8));
				System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
				inputByteArray = Convert.FromBase64String(stringToDecrypt);
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateDecryptor(key, IV), System.Security.Cryptography.CryptoStreamMode.Write);
				cs.Write(inputByteArray, 0, inputByteArray.Length);
				// Flushing processes the last padded block; without it the final bytes would be
				// missing.
				cs.FlushFinalBlock();
				return System.Text.Encoding.UTF8.GetString(ms.ToArray());
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

		/// <summary>
		/// UTF-8 encodes the text, DES-encrypts it with the eight-character key and fixed IV, and
		/// returns Base64; failures return the exception message.
		/// </summary>
		public string Encrypt(string stringToEncrypt, string SEncryptionKey)
		{
			try
			{
				key = System.Text.Encoding.UTF8.GetBytes((SEncryptionKey.PadRight(8, '8')).Substring(0, 8));

				System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
				byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(stringToEncrypt);
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateEncryptor(key, IV), System.Security.Cryptography.CryptoStreamMode.Write);
				cs.Write(inputByteArray, 0, inputByteArray.Length);
				cs.FlushFinalBlock();
				return Convert.ToBase64String(ms.ToArray());
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}


		/// <summary>
		/// Encrypts UTF-8 text with TripleDES and returns Base64. It uses a fixed IV and a 128-bit
		/// key derived from key by PasswordDeriveBytes with an empty salt; TripleDESDecode repeats
		/// the same derivation, so the pair round-trips.
		/// </summary>
		public string TripleDESEncode(string value, string key) 
		{ 
			System.Security.Cryptography.TripleDESCryptoServiceProvider sec = new System.Security.Cryptography.TripleDESCryptoServiceProvider(); 

			sec.IV = new byte[8]; 

			// Derive key using MD5
			System.Security.Cryptography.PasswordDeriveBytes pdb = new System.Security.Cryptography.PasswordDeriveBytes(key, new byte[0]); 
			sec.Key = pdb.CryptDeriveKey("RC2", "MD5", 128, new byte[8]); 

			System.IO.MemoryStream ms = new System.IO.MemoryStream((value.Length * 2) - 1); 
			System.Security.Cryptography.CryptoStream encStream = new System.Security.Cryptography.CryptoStream(ms, sec.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write); 

			byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(value); 

			encStream.Write(plainBytes, 0, plainBytes.Length); 
			encStream.FlushFinalBlock(); 

			// Copies the whole stream, ms.Length bytes, out before it is closed.
			byte[] encryptedBytes = new byte[ms.Length - 1 + 1]; 
			ms.Position = 0; 
			ms.Read(encryptedBytes, 0, (int)ms.Length); 

			encStream.Close(); 
			return System.Convert.ToBase64String(encryptedBytes); 
		} 


		/// <summary>
		/// Reverses TripleDESEncode with the same derived key and IV; unlike the DES pair, failures
		/// throw.
		/// </summary>
		public string TripleDESDecode(string value, string key) 
		{ 
			System.Security.Cryptography.TripleDESCryptoServiceProvider sec = new System.Security.Cryptography.TripleDESCryptoServiceProvider(); 

			sec.IV = new byte[8];

			// Derive key using MD5
			System.Security.Cryptography.PasswordDeriveBytes pdb = new System.Security.Cryptography.PasswordDeriveBytes(key, new byte[0]); 
			sec.Key = pdb.CryptDeriveKey("RC2", "MD5", 128, new byte[8]); 

			byte[] encryptedBytes = System.Convert.FromBase64String(value);
			System.IO.MemoryStream ms = new System.IO.MemoryStream(value.Length);
			System.Security.Cryptography.CryptoStream encStream = new System.Security.Cryptography.CryptoStream(ms, sec.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);

			encStream.Write(encryptedBytes, 0, encryptedBytes.Length);
			encStream.FlushFinalBlock();

			byte[] plainBytes = new byte[ms.Length - 1 + 1]; 
			ms.Position = 0; 
			ms.Read(plainBytes, 0, (int)ms.Length); 

			encStream.Close(); 
			return System.Text.Encoding.UTF8.GetString(plainBytes); 
		}

		/// <summary>
		/// Encodes pw as characters from encodingAlphabet. Each character is cut to one byte, and
		/// the bytes are interleaved from both ends: "abcd" gives d,a,c,b and "abc" gives c,a,b. A
		/// zero byte follows, then three extra bytes, and each password byte is shifted by a rising
		/// offset. An empty password returns an empty string.
		/// </summary>
		public string StarCrypt(string pw)
		{
			var StarString = new System.Text.StringBuilder(64, 256);

			string encodingAlphabet = "lkAZjThgN3fBHdSWs61aCIO2poiM9GuDytXJ4RrePwqE5UmKnbYF7vcVQLx8z";

			byte[] ArrayOfBytes = new byte[256];

			int mp1, mp2 = pw.Length - 1, front = 0, i = 0; 

			for (; front <= mp2; mp2--)
			{
				ArrayOfBytes[i++] = (byte)pw.ToCharArray()[mp2];
				if (front < mp2)
					ArrayOfBytes[i++] = (byte)pw.ToCharArray()[front++];
				if (mp2 == front)
					break;
			}

			ArrayOfBytes[i++] = 0;

			int mp3 = i - 1;
			int mp4;

        	mp1 = mp3;
			// With n password bytes, the zero sits at index n and mp3 starts at n. The extra bytes
			// are byte 1 + n, byte 0 + (n+1) and byte 2 + (n+2), and the shift below starts at
			// n+3, wrapping modulo 256.
			ArrayOfBytes[i++] = (byte)(ArrayOfBytes[1] + mp3++);
			ArrayOfBytes[i++] = (byte)(ArrayOfBytes[0] + mp3++);
			ArrayOfBytes[i++] = (byte)(ArrayOfBytes[2] + mp3++);

			// Digits are taken modulo one less than the alphabet length, so its last character is
			// never emitted.
			mp2 = encodingAlphabet.Length - 1;


			for (i = 0; ArrayOfBytes[i] != 0; i++)
				ArrayOfBytes[i] = (byte)(ArrayOfBytes[i] + mp3++);


			i = 0;
			// Four bytes at a time form a big-endian number whose digits are appended least
			// significant first; zero adds nothing. If more than four bytes remain after the first
			// group, i jumps to n-4. Then only the first and last four password bytes are encoded,
			// and a group reaching the zero also reads the bytes after it.
			while (ArrayOfBytes[i] != 0)
			{
				UInt32 code = starcnv(ArrayOfBytes, i);
				while (code != 0)
				{
					mp4 = (int)((code % mp2));
					StarString.Append( encodingAlphabet.Substring( mp4, 1));
					code = (UInt32)(code / mp2);

				}
 
				i++;
				if (ArrayOfBytes[i++] == 0) 
					break;

				if (ArrayOfBytes[i++] == 0) 
					break;

				if (ArrayOfBytes[i++] == 0) 
					break;

				if (mp1 - i > 4)
				{
					mp3 = mp1 - i - 4;

					i =  i + mp3;
				}
        		
			}

			return StarString.ToString();
		}

		/// <summary>
		/// Packs str[ind] to str[ind+3] big-endian, so bytes 1,2,3,4 give 0x01020304; callers must
		/// leave three readable bytes after ind.
		/// </summary>
		UInt32 starcnv(byte[] str, int ind)
		{
			return (UInt32)(str[ind + 3] + ((UInt32)str[ind + 2] << 8) + ((UInt32)str[ind + 1] << 16) + ((UInt32)str[ind] << 24));
		}

		/// <summary>
		/// The last character of strCoded is a digit counting the padding characters before it, and
		/// both the padding and the digit are dropped. Each remaining character's code is written
		/// in decimal with its first two digits swapped, multiplied by 10 if under 10, then
		/// increased by 11. For example, 'U' (85) gives 58 + 11 = 69, 'E'. Empty input returns a
		/// fixed word, and any exception returns null.
		/// </summary>
		public string SGDecodePassword(string strCoded)
		{
			int i, ASCIIvalue;
			string strPassword = "";

			try
			{
				if (strCoded == "")
				{
					strPassword = "blankpassword";
				}
				else
				{
					strPassword = "";
					string tempC;
					int numChars;


					// Number of chars
					numChars = strCoded.Length;
					// A non-digit last character yields -1, so nothing is dropped and that
					// character is decoded too; a count larger than the text makes Substring
					// throw, returning null.
					numChars = Convert.ToInt32(char.GetNumericValue(strCoded, numChars - 1));
					strCoded = strCoded.Substring(0, strCoded.Length - (numChars + 1));

					for (i = 0; i < strCoded.Length; i++)
					{
						tempC = Convert.ToString(Convert.ToInt32(strCoded[i]));
						// Three-digit codes use only their first two digits: 101 gives "01" = 1,
						// then 10, then 21.
						if (tempC.Length < 2)
							ASCIIvalue = Convert.ToInt32(tempC);
						else
							ASCIIvalue = Convert.ToInt32(tempC[1].ToString() + tempC[0].ToString());

						if (ASCIIvalue < 10)
							ASCIIvalue *= 10;

						strPassword += Convert.ToChar(ASCIIvalue + 11).ToString();
					}
				}
			}
			catch
			{
                strPassword = null;
			}
			return strPassword;
		}

	}
}
