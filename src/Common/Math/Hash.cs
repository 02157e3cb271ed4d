using System;
using System.Security.Cryptography;
using System.Text;

namespace RalveZo.Common.Math
{
    public static class Hash
    {
        /// <summary>
        /// Generates a location based hash value of 3 co-ordinates.
        /// </summary>
        public static int GenerateLocationBasedHash<T>(T x, T y, T z) where T : IConvertible
        {
            // Initial prime number value
            const int PRIME_NUMBER = 17;

            // Distinct prime multipliers make coordinate order matter, so (1,2,3) and (3,2,1)
            // usually hash differently. In the default unchecked context, overflow wraps.
            return ((PRIME_NUMBER * 23 + x.GetHashCode()) * 47 + y.GetHashCode()) * 59 + z.GetHashCode();
        }

        /// <summary>
        /// Employs XOR operator combining the 3 lots of 8 bytes returned from SHA256.ComputeHash() to ensure a bigger range of values (64 bits).
        /// Intended originally for creating a unique hash of string values to identify RFA family types. 
        /// </summary>
        public static long GetInt64HashCode(string strText)
        {
            long hashCode = 0;
            // Null or empty text always yields 0.
            if (!string.IsNullOrEmpty(strText))
            {
                //Convert the string into an array of Bytes
                var byteContents = Encoding.Unicode.GetBytes(strText);

                //Create a new instance of the SHA256 object to create a hash value
                var hashText = new SHA256CryptoServiceProvider();

                //Create the hash value from the Bytes array builds a 32 byte hash
                var hashCodeBytes = hashText.ComputeHash(byteContents);

                // Bytes 0–7, 8–15 and 24–31 are folded together, and bytes 16–23 are not used.
                // BitConverter reads them in the machine's byte order.
                long val1 = BitConverter.ToInt64(hashCodeBytes, 0);
                long val2 = BitConverter.ToInt64(hashCodeBytes, 8);
                long val3 = BitConverter.ToInt64(hashCodeBytes, 24);
                hashCode = val1 ^ val2 ^ val3;
            }

            return hashCode;
        }
    }
}
