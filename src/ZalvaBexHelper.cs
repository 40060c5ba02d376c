/*
 * Builds the signed string for gateway requests and returns: the salt first, then each non-empty
 * value in the given column order, joined with pipes. It returns that string along with its
 * uppercase SHA-512 hex digest.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;


namespace Nop.Plugin.Payments.ZalvaBex
{
    public class ZalvaBexHelper
    {

        /// <summary>
        /// data must contain "salt". Columns that are missing from data or have null or empty
        /// values add nothing; for example, salt "S" with amount "10" and city "" gives "S|10".
        /// </summary>
        public string[] gethash(string[] hash_columns, IDictionary<string, string> data)
        {

            string hashinput = data["salt"];
            foreach (string column in hash_columns)
            {
                if (data.ContainsKey(column))
                {
                    if (!String.IsNullOrEmpty(data[column]))
                    {
                        hashinput = hashinput + '|' + data[column];
                    }
                }
            }
            return new string[] { hashinput, Generatehash512(hashinput) };
        }
        /**
         * Calculates hash based on hashing algorithm SHA-512.
         *
         * @param String text to hash
         *
         * @return String SHA-512 hash as upper-case hex
         */
        public String Generatehash512(String text)
        {
            // Hashes the UTF-8 bytes, so non-ASCII values count as their multi-byte encoding; the
            // 64-byte digest becomes 128 hex characters.
            byte[] message = Encoding.UTF8.GetBytes(text);

            byte[] hashValue;
            SHA512Managed sha512 = new SHA512Managed();
            String hex = "";
            hashValue = sha512.ComputeHash(message);
            foreach (byte x in hashValue)
            {
                hex += String.Format("{0:x2}", x);
            }
            return hex.ToUpper();

        }
    }
}
