// Stand-in for UnityEngine.Random: one global xorshift128 generator, seeded from the clock at start as Unity's is, whose State can be saved, restored and serialized.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal int s0;
            [SerializeField] internal int s1;
            [SerializeField] internal int s2;
            [SerializeField] internal int s3;
        }

        private static State current = Seeded((int)DateTime.Now.Ticks);

        public static State state
        {
            get => current;
            set => current = value;
        }

        public static void InitState(int seed) => current = Seeded(seed);

        private static State Seeded(int seed)
        {
            State s = new State();
            uint v = (uint)seed;
            s.s0 = (int)v;
            v = v * 1812433253u + 1u;
            s.s1 = (int)v;
            v = v * 1812433253u + 1u;
            s.s2 = (int)v;
            v = v * 1812433253u + 1u;
            s.s3 = (int)v;
            return s;
        }

        private static uint Next()
        {
            uint t = (uint)current.s0;
            t ^= t << 11;
            current.s0 = current.s1;
            current.s1 = current.s2;
            current.s2 = current.s3;
            uint w = (uint)current.s3;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            current.s3 = (int)w;
            return w;
        }

        // A float in [0, 1], both ends included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            long span = (long)maxExclusive - minInclusive;
            long offset = (long)(Next() % (ulong)Math.Abs(span));
            return (int)(span > 0 ? minInclusive + offset : minInclusive - offset);
        }
    }
}
