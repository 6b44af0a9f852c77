/*
 * Encrypts a string into a stream and reads it back using Windows data protection. The key's
 * UTF-16 bytes act as extra entropy, so decryption needs the same key and scope. The writer
 * returns the byte count, which the reader needs to know how much to read.
 */
using System;

using System.Security.Cryptography;



namespace BriroVan.ServerCommunication

{

    internal class EncryptionHelper

    {

        internal static int EncryptDataToStream(

            string ClearText, string Key, DataProtectionScope Scope, System.IO.Stream S)

        {

            // Text and key are turned into UTF-16 bytes, so an empty ClearText or Key gives zero
            // bytes and is rejected below.
            byte[] buffer = System.Text.Encoding.Unicode.GetBytes(ClearText);

            byte[] entropy = System.Text.Encoding.Unicode.GetBytes(Key);



            if (buffer == null)

            {

                throw new ArgumentNullException("Buffer");

            }



            if (buffer.Length == 0)

            {

                throw new ArgumentException("The buffer length was 0.", "Buffer");

            }



            if (entropy == null)

            {

                throw new ArgumentNullException("Entropy");

            }



            if (entropy.Length == 0)

            {

                throw new ArgumentException("The entropy length was 0.", "Entropy");

            }



            if (S == null)

            {

                throw new ArgumentNullException("S");

            }



            int Length = 0;

            // The protected blob is longer than the clear text. If the stream cannot be written,
            // nothing is written and 0 is returned.
            byte[] encrypted_buffer = ProtectedData.Protect(buffer, entropy, Scope);

            if (S.CanWrite && encrypted_buffer != null)

            {

                S.Write(encrypted_buffer, 0, encrypted_buffer.Length);

                Length = encrypted_buffer.Length;

            }



            return Length;

        }



        internal static string DecryptDataFromStream(

            string Key, DataProtectionScope Scope, System.IO.Stream S, int Length)

        {

            byte[] entropy = System.Text.Encoding.Unicode.GetBytes(Key);



            if (S == null)

            {

                throw new ArgumentNullException("S");

            }



            // Length should be the value EncryptDataToStream returned, so exactly the protected
            // blob is read.
            if (Length <= 0)

            {

                throw new ArgumentException("The given length was 0.", "Length");

            }



            if (entropy == null)

            {

                throw new ArgumentNullException("Entropy");

            }



            if (entropy.Length == 0)

            {

                throw new ArgumentException("The entropy length was 0.", "Entropy");

            }



            byte[] buffer = new byte[Length];

            byte[] decrypted_buffer;



            if (S.CanRead)

            {

                S.Read(buffer, 0, Length);

                // Unprotect throws a CryptographicException when the key, the scope or the
                // protecting user or machine differs.
                decrypted_buffer = ProtectedData.Unprotect(buffer, entropy, Scope);

            }

            else

                throw new System.IO.IOException("Could not read the stream.");



            // Decodes with the same UTF-16 encoding used when encrypting.
            return System.Text.Encoding.Unicode.GetString(decrypted_buffer);

        }

    }

}
