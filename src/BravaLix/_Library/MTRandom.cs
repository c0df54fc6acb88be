/*
 * Produces pseudo-random numbers from a Mersenne Twister state of 624 words kept by each instance.
 * The constructor fills the table from a Guid-derived seed. NextUInt32 regenerates the whole table
 * when its index runs past the end and tempers one word per call. NextDouble joins two words into
 * a 53-bit fraction, and Next scales that fraction to an integer bound.
 */
using System;

namespace BravaLix._Library
{
    /// <summary>
    /// Mersenne Twister (MT19937) random source. Each instance takes its own seed.
    /// </summary>
    public class MTRandom
    {
        private const int N = 624;
        private const int M = 397;
        private const uint MatrixA = 0x9908b0df;
        private const uint UpperMask = 0x80000000;
        private const uint LowerMask = 0x7fffffff;

        private readonly uint[] mt = new uint[N];
        private int mti;

        public MTRandom()
        {
            uint seed = (uint)Guid.NewGuid().GetHashCode();
            mt[0] = seed;
            // The loop leaves mti at N, so the first draw regenerates the table before any word is
            // handed out.
            for (mti = 1; mti < N; mti++)
            {
                mt[mti] = 1812433253u * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
            }
        }

        private uint NextUInt32()
        {
            if (mti >= N)
            {
                for (int k = 0; k < N; k++)
                {
                    uint y = (mt[k] & UpperMask) | (mt[(k + 1) % N] & LowerMask);
                    // For k + M past the end, the index wraps to entries already regenerated in
                    // this pass.
                    mt[k] = mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1) != 0 ? MatrixA : 0);
                }
                mti = 0;
            }
            uint x = mt[mti++];
            x ^= x >> 11;
            x ^= (x << 7) & 0x9d2c5680;
            x ^= (x << 15) & 0xefc60000;
            x ^= x >> 18;
            return x;
        }

        /// <summary>
        /// A value in [0, 1) with 53 random bits.
        /// </summary>
        public double NextDouble()
        {
            uint a = NextUInt32() >> 5;
            uint b = NextUInt32() >> 6;
            // a keeps 27 bits and b keeps 26, so a * 2^26 + b is a 53-bit integer below 2^53 and
            // the quotient lies in [0, 1).
            return (a * 67108864.0 + b) / 9007199254740992.0;
        }

        /// <summary>
        /// A value in [0, max).
        /// </summary>
        public int Next(int max)
        {
            return (int)(NextDouble() * max);
        }
    }
}
