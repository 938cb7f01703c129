/*
 * Both Encrypt and Decrypt return the text they are given, so values passed through them, such as
 * photo Metadata, stay readable as written.
 */
using System;


namespace CALLAREL.PhotoTag.Dto
{
    public class ParamEncryptor
    {
        private const string param_key = @"param_key.txt";

        private static string _pass;

        static ParamEncryptor()
        {

        }

        /// <summary>
        /// The one-argument overload passes a 120-minute span, but the result does not depend on
        /// it.
        /// </summary>
        public static string Encrypt(string text) { return Encrypt(text, new TimeSpan(0, 120, 0)); }

        public static string Encrypt(string text, TimeSpan expiration)
        {
            return text;
        }

        public static string Decrypt(string text)
        {
            return text;
        }
    }
}
