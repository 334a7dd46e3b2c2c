/*
 * Turns a score or a string into a Base64 token using Rijndael in CBC mode with 128-bit blocks and
 * PKCS7 padding, a key embedded in the class, and an IV built from a timestamp. With the default
 * timestamp of 0, the IV comes from the current DataCache timestamp. CheckEncryption encrypts the
 * same text again with the given timestamp and compares the strings, so a token only matches the
 * timestamp it was made with.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
    public static class Encryption
    {
        const string ENCRYPTION_KEY = "YOUR_ENCRYPTION_KEY_HERE_32CHARS";

        public static string Encrypt(int score, double timestamp = 0.0)
        {
            return Encrypt(string.Empty + score, timestamp);
        }

        public static string Encrypt(string str, double timestamp = 0.0)
        {
            // The (long) cast drops any fraction, so timestamps that differ only after the decimal
            // point give the same IV.
            string iv = GetIV((long)timestamp);

            RijndaelManaged crypto = new RijndaelManaged();
            crypto.Mode = CipherMode.CBC;
            crypto.Padding = PaddingMode.PKCS7;
            crypto.KeySize = 128;
            crypto.BlockSize = 128;
            byte[] keyArray = Encoding.UTF8.GetBytes(ENCRYPTION_KEY);
            // The key's UTF-8 bytes are cut at 32 or padded with zero bytes up to 32.
            byte[] pwdBytes = new byte[32];
            int len = keyArray.Length;
            if (len > pwdBytes.Length)
            {
                len = pwdBytes.Length;
            }
            Array.Copy(keyArray, pwdBytes, len);
            crypto.Key = pwdBytes;

            // For a timestamp of 8 or more characters, GetIV yields 16 letters from A to J, which
            // is 16 UTF-8 bytes, one block.
            crypto.IV = Encoding.UTF8.GetBytes(iv);

            ICryptoTransform cryptoTransform = crypto.CreateEncryptor();
            byte[] plainText = Encoding.UTF8.GetBytes(str);
            return Convert.ToBase64String(cryptoTransform.TransformFinalBlock(plainText, 0, plainText.Length));
        }

        public static bool CheckEncryption(int score, string encryptedString, double timestamp)
        {
            return CheckEncryption(string.Empty + score, encryptedString, timestamp);
        }

        public static bool CheckEncryption(string str, string encryptedString, double timestamp)
        {
            string encryptedScoreForCheck = Encrypt(str, timestamp);
            return encryptedString == encryptedScoreForCheck;
        }

        private static string GetIV(long timestamp = 0)
        {
            // The ternary mixes double and long, so the value is formatted as a double; a
            // non-digit in it, such as a decimal point, maps to A below.
            string value = string.Empty + ((timestamp == 0) ? GetTimeStamp() : timestamp);
            string iv = string.Empty;

            if (value.Length < 8)
            {
                return string.Empty;
            }

            // Takes the last 8 characters from right to left and prepends each one so the order is
            // kept, then doubles the string. For example, 1234567890 ends in 34567890, which gives
            // DEFGHIJA and the IV DEFGHIJADEFGHIJA.
            int len = value.Length - 1;
            for (int i = 0; i < 8; i++)
            {
                int digit;
                if (!int.TryParse(string.Empty + value[len - i], out digit))
                {
                    digit = 0;
                }
                iv = GetCharFromInt(digit) + iv;
            }

            return iv + iv;
        }

        public static double GetTimeStamp()
        {
            return Cache.DataCache.GetTimeStamp();
        }

        /// <summary>
        /// Maps digits 0 to 9 to A to J; any other value gives A.
        /// </summary>
        private static string GetCharFromInt(int i)
        {
            switch (i)
            {
                case 0:
                    return "A";
                case 1:
                    return "B";
                case 2:
                    return "C";
                case 3:
                    return "D";
                case 4:
                    return "E";
                case 5:
                    return "F";
                case 6:
                    return "G";
                case 7:
                    return "H";
                case 8:
                    return "I";
                case 9:
                    return "J";
            }
            return "A";
        }
    }
}
