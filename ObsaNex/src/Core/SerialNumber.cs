/*
 * Generates and checks alphanumeric serial keys made of five-character groups joined by '-'.
 * ValidateLicense checks this format and requires the sum of all character codes modulo 5 to equal
 * a key value. The generators draw random GUID characters, group them with AppendSpecifiedStr and
 * retry until ValidateLicense accepts the result.
 */
using System;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace ObsaNex.Core
{
    public static class SerialNumber
    {

        public static bool ValidateLicense(string sLic, int key)
        {
           
            int nRes = 0;
            //1) Check that the string is not empty
            if (string.IsNullOrEmpty(sLic)) return false;
            //2) Check if length of string is 15 or greater 

            if (sLic.Length < 15) return false;
            //3) Regex to check groups of 5 uppercase letters or digits separated by -
            if (!Regex.Match(sLic, @"^([A-Z0-9]{5}-)+[A-Z0-9]{5}$").Success) return false;
            //4) Calculate the sum of the characters
            string str = sLic;
            // Dashes count toward the sum. For example, "AAAAA-AAAAA-AAAAA" sums to 15×65 + 2×45 =
            // 1065, which leaves remainder 0, so it passes only for key 0. Because the pattern
            // allows only complete groups, the 15-character minimum in effect demands at least
            // three groups.
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                nRes += (int)c;                
            }
            //5) Check that the sum modulo 5 equals the key
            if (nRes % 5 != key) return false;
            return true;
        }

        public static string GetSerialKeyAlphaNumeric(SNKeyLength keyLength, int key)
        {
            string sNewKey = "";
            // Each attempt takes the first characters of a new GUID in uppercase, so keys contain
            // only 0-9 and A-F. The integer value of keyLength sets how many characters are taken,
            // and it must be at least the group length chosen in the switch.
            while (sNewKey == "" || !ValidateLicense(sNewKey, key))
            {
                Guid guid = Guid.NewGuid(); string strGuid = guid.ToString("N"); strGuid = strGuid.Substring(0, (int)keyLength); strGuid = strGuid.ToUpper();
                char[] CharArrayNewKey= strGuid.ToCharArray();
                sNewKey = "";
                switch (keyLength)
                {
                    case SNKeyLength.SN15:
                        sNewKey = AppendSpecifiedStr(15, "-", CharArrayNewKey);  //pour avoir des 5 pour le check sum 
                        break;
                    case SNKeyLength.SN20:
                        sNewKey = AppendSpecifiedStr(20, "-", CharArrayNewKey);
                        break;
                    case SNKeyLength.SN25:
                        sNewKey = AppendSpecifiedStr(25, "-", CharArrayNewKey);
                        break;
                    case SNKeyLength.SN30:
                        sNewKey = AppendSpecifiedStr(30, "-", CharArrayNewKey);
                        break;
                    default:
                        break;
                }

            }
            
            return sNewKey;
        }
        public static string GetSerialKeyAlphaNumeric(SNKeyLength keyLength, int key,string option)
        {
            string sNewKey = "";            
            // Runs the check on the key with option appended, so the returned sNewKey + option is
            // the string that passes. Option must therefore be empty, or a '-' followed by further
            // five-character groups, or the pattern never matches.
            while (sNewKey == "" || !ValidateLicense(sNewKey+option, key))
            {
                Guid guid = Guid.NewGuid(); string strGuid = guid.ToString("N"); strGuid = strGuid.Substring(0, (int)keyLength); strGuid = strGuid.ToUpper();
                char[] CharArrayNewKey = strGuid.ToCharArray();
                sNewKey = "";
                switch (keyLength)
                {
                    case SNKeyLength.SN15:
                        sNewKey = AppendSpecifiedStr(15, "-", CharArrayNewKey);  //pour avoir des 5 pour le check sum 
                        break;
                    case SNKeyLength.SN20:
                        sNewKey = AppendSpecifiedStr(20, "-", CharArrayNewKey);
                        break;
                    case SNKeyLength.SN25:
                        sNewKey = AppendSpecifiedStr(25, "-", CharArrayNewKey);
                        break;
                    case SNKeyLength.SN30:
                        sNewKey = AppendSpecifiedStr(30, "-", CharArrayNewKey);
                        break;
                    default:
                        break;
                }

            }
            
            return sNewKey + option;
        }
       
        private static string AppendSpecifiedStr(int length, string str, Char[] newKey)
        {
            // Copies five characters, adds the separator, and moves i to the next group. For
            // length 15 over ABCDEFGHIJKLMNO: at i=0 it copies ABCDE, j ends at 5, i is set to 4
            // and then becomes 5 after the increment. Later groups end at j=10 and j=15, and the
            // loop stops when j equals length, giving ABCDE-FGHIJ-KLMNO with no trailing dash.
            // Length must be a multiple of 5 and newKey at least that long.
            string sKey = "";            
            for (int i = 0; i < length; i++)
            {                
                int j = 0;
                for (j = i; j < 5 + i; j++)
                {
                    sKey = sKey + newKey[j].ToString();
                }
                if (j == length)
                    break;                
                i = j - 1;
                sKey = sKey + str;
            }
            return sKey;
        }
    }


}
