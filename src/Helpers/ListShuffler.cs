/*
 * Shuffles a list in place with a Fisher-Yates pass, drawing each index from a cryptographic
 * random source; a list with zero or one item is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Nordador.Helpers
{
    public static class ListShuffler
    {
        public static void Shuffle<T>(this IList<T> list)
        {
            using RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
            int n = list.Count;
            while (n > 1)
            {
                byte[] box = new byte[4];
                uint random;
                do
                {
                    provider.GetBytes(box);
                    random = BitConverter.ToUInt32(box, 0);
                }
                while (!(random < n * (UInt32.MaxValue / n)));
                int k = (int)(random % n);
                n--;
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
