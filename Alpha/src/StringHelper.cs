using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace Alpha
{
    /// <summary>
    /// Extension helpers for strings and StringBuilder used across the library.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Appends the string to an existing string
        /// If the string is null or empty, this string will be set to toAppend
        /// If the string is not emtpy, toAppend will be appended after an " AND " sub string
        /// </summary>
        /// <param name="toAppend"></param>
        public static void AppendAND(this StringBuilder sb, string toAppend)
        {
            // Only the builder's current length decides the separator, so an empty toAppend still
            // adds " AND ".
            if (sb.Length > 0)
            {
                sb.Append(" AND " + toAppend);
            }
            else
            {
                sb.Append(toAppend);
            }
        }

        /// <summary>
        /// Despite the name, this returns the indexes of each match, not a count; e.g. "a,b,c" with
        /// ',' gives [1, 3]. Null or empty gives an empty list.
        /// </summary>
        public static List<int> CountChar(this string str, char c)
        {
            List<int> result = new List<int>();

            if (str != null && str.Length > 0)
            {
                for (int i = 0; i < str.Length; i++)
                {
                    if(str[i] == c) 
                    {
                        result.Add(i);
                    }
                }
            }

            return result;
        }

        public static List<int> CountChar(this string str, char c, int startIndex)
        {
            List<int> result = new List<int>();

            // startIndex equal to the length yields an empty list.
            if (str != null && str.Length >= startIndex)
            {
                for (int i = startIndex; i < str.Length; i++)
                {
                    if (str[i] == c)
                    {
                        result.Add(i);
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///  Indicates whether the specified string is null or an Empty string. 
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Null, empty and all-whitespace strings return true.
        /// </summary>
        public static bool IsNullOrEmptyAfterTrim(this string str)
        {
            if (str.IsNullOrEmpty() == false)
            {
                return str.Trim().IsNullOrEmpty();
            }
            return true;
        }

        /// <summary>
        /// Returns true for empty or whitespace-only strings and false for null.
        /// </summary>
        public static bool IsNotNullButEmpty(this string str)
        {
            return !(str == null || str.Trim() != string.Empty);
        }

        /// <summary>
        /// Removes the illegal char factors in the string from the 'badWordList' parameter 
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string RemoveIllegalWords(this string str, string[] badWordList)
        {
            // Each word is removed in list order, so removing one can join neighbouring text into
            // a later word that is then removed as well.
            StringBuilder sb = new StringBuilder(str);
            foreach (string s in badWordList)
            {
                sb.Replace(s, string.Empty);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Removes the illegal characters for database
        /// This method attempts to pevent SQL attack
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string RemoveIllegalWords(this string str)
        {
            StringBuilder sb = new StringBuilder(str);
            sb.Replace("<", string.Empty);
            sb.Replace(">", string.Empty);
            sb.Replace("--", string.Empty);
            sb.Replace("'", string.Empty);
            sb.Replace("\\", string.Empty);
            sb.Replace("/", string.Empty);
            sb.Replace("?", string.Empty);
            sb.Replace("+", string.Empty);
            // The spaces are part of the pattern, so "or" at the start or end of the text, or next
            // to punctuation, is kept.
            sb.Replace(" or ", string.Empty);
            sb.Replace(" and ", string.Empty);
            sb.Replace(";", string.Empty);
            sb.Replace(":", string.Empty);
            sb.Replace(",", string.Empty);
            sb.Replace("[", string.Empty);
            sb.Replace("%", string.Empty);
            sb.Replace("&", string.Empty);
            sb.Replace("#", string.Empty);

            return sb.ToString();

        }

        public static string ReplaceIllegalWords(this string str, IDictionary<string, string> replaceMents)
        {
            StringBuilder sb = new StringBuilder(str);

            // Replacements run in the dictionary's enumeration order, and later ones see the
            // output of earlier ones.
            foreach (var pair in replaceMents)
            {
                sb.Replace(pair.Key, pair.Value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Quick check whether a string only contains '0' to '9' 
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool ContainsNumberOnly(this string str)
        {
            if (str == null)
            {
                return false;
            }
            if (str == string.Empty)
            {
                return false;
            }

            foreach (var ch in str)
            {
                // 48 to 57 are the character codes of '0' to '9'; other Unicode digits are
                // rejected.
                ushort code = ch;
                if (code < 48 || code > 57)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check whether the string is a guid which is like this: 24360A7E-13CA-4165-A5F8-D5962BF665AE
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsGuid(this string str)
        {
            // The pattern is anchored, so the whole string must be the GUID; a null str throws.
            return Regex.IsMatch(str, @"\A[a-fA-F0-9]{8}(-[a-fA-F0-9]{4}){3}-[a-fA-F0-9]{12}\z", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Check whether the string contains only number or letter
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsAlNum(this string str)
        {
            if (str == null)
            {
                return false;
            }
            if (str == string.Empty)
            {
                return false;
            }

            foreach (var ch in str)
            {
                ushort code = ch;
                // Accepts only ASCII 'A'-'Z' (65-90), 'a'-'z' (97-122) and '0'-'9' (48-57).
                if (!((code >= 65 && code < 91) || (code >= 97 && code < 123) || (code > 47 && code < 58)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Changing the string to md5 in the way of an utf8 string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string MD5Hash(this string str)
        {
            MD5 md5Hash = MD5.Create();

            // Convert the input string to a byte array and compute the hash
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(str));

            // Create a new Stringbuilder to collect the bytes
            // and create a string
            StringBuilder strBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            foreach (byte b in data)
            {
                // "x2" gives two lowercase hex digits per byte, so the result is always 32
                // characters.
                strBuilder.Append(b.ToString("x2"));
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Changing the string to sha256 in the way of an utf8 string and returning the result in UpperCase
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Sha256Hash(this string str)
        {
            HashAlgorithm hm = new SHA256Managed();
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            byte[] hash = hm.ComputeHash(bytes);
           
             StringBuilder sb = new StringBuilder(hash.Length * 2);
             foreach (byte b in hash)
             {
                 // "X2" gives uppercase hex, 64 characters, unlike the lowercase MD5 output.
                 sb.Append(b.ToString("X2"));
             }
            
            return sb.ToString();
        }

        public static string GetRandomStr(int length)
        {
            string[] sources = { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z","0","1","2","3","4","5","6","7","8","9","A","B","C","D","E","F","G","H","I","J","K","L","M","N","O","P","Q","R","S","T","U","V","W","X","Y","Z"};

            StringBuilder sb = new StringBuilder(length);

            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] randomBytes = new byte[4];
                for (int i = 0; i < length; ++i)
                {
                    rng.GetBytes(randomBytes);
                    // A 32-bit value mod 62 makes the low indexes very slightly more likely,
                    // because 2^32 is not a multiple of 62.
                    sb.Append(sources[BitConverter.ToUInt32(randomBytes, 0) % (uint)sources.Length]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// This method will return false if str is null or empty.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static bool MatchPattern(this string str,string pattern)
        {
            if (str == null || str == string.Empty)
            {
                return false;
            }

            return Regex.IsMatch(str, pattern);
        }

        public static void AppendLineWithTab(this StringBuilder builder, string line)
        {
            builder.AppendLine("\t" + line);
        }

        public static void AppendLineWithNTab(this StringBuilder builder, string line, int n)
        {
            // A negative n is clamped to 0, because the string constructor throws on a negative
            // count.
            builder.AppendLine(new string('\t', Math.Max(n, 0)) + line);
        }

    }
}
