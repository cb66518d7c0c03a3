// Stand-in for DCFAModule, the maker's native encryption module, which these machines lack.
// Only the members EncryptionManager calls. A real reversible cipher: a random 16-byte nonce
// followed by the data XORed with a SHA-256 key stream of (key bytes, nonce, block counter).
// Different key bytes give a different stream, so data only decrypts with the key that made it.
using System;
using System.Security.Cryptography;

namespace DravoNor.ZENTENIA.Util
{
    public static class DCFAModule
    {
        private const int NonceSize = 16;

        /// <summary>Size of the cipher text for a plain text of the given length.</summary>
        public static int CSize(int plainLength)
        {
            return plainLength < 0 ? -1 : plainLength + NonceSize;
        }

        /// <summary>Size of the plain text held in a cipher text; negative when it is no cipher text.</summary>
        public static int PSize(byte[] cipher)
        {
            return cipher == null || cipher.Length < NonceSize ? -1 : cipher.Length - NonceSize;
        }

        /// <summary>Encrypts plain into output; returns the bytes written or a negative error.</summary>
        public static int DataEC(byte[] key, byte[] plain, byte[] output)
        {
            if (key == null || key.Length == 0 || plain == null || output == null || output.Length < CSize(plain.Length))
            {
                return -1;
            }
            var nonce = new byte[NonceSize];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(nonce);
            }
            Buffer.BlockCopy(nonce, 0, output, 0, NonceSize);
            Apply(key, nonce, plain, 0, output, NonceSize, plain.Length);
            return plain.Length + NonceSize;
        }

        /// <summary>Decrypts cipher into output; returns the bytes written or a negative error.</summary>
        public static int DataDC(byte[] key, byte[] cipher, byte[] output)
        {
            int size = PSize(cipher);
            if (key == null || key.Length == 0 || size < 0 || output == null || output.Length < size)
            {
                return -1;
            }
            var nonce = new byte[NonceSize];
            Buffer.BlockCopy(cipher, 0, nonce, 0, NonceSize);
            Apply(key, nonce, cipher, NonceSize, output, 0, size);
            return size;
        }

        private static void Apply(byte[] key, byte[] nonce, byte[] src, int srcOffset, byte[] dst, int dstOffset, int count)
        {
            using (var sha = SHA256.Create())
            {
                var seed = new byte[key.Length + NonceSize + 4];
                Buffer.BlockCopy(key, 0, seed, 0, key.Length);
                Buffer.BlockCopy(nonce, 0, seed, key.Length, NonceSize);
                byte[] block = null;
                for (int i = 0; i < count; i++)
                {
                    if (i % 32 == 0)
                    {
                        BitConverter.GetBytes(i / 32).CopyTo(seed, key.Length + NonceSize);
                        block = sha.ComputeHash(seed);
                    }
                    dst[dstOffset + i] = (byte)(src[srcOffset + i] ^ block[i % 32]);
                }
            }
        }
    }
}
