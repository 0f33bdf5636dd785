// Stand-in for FakeO (not served): random numbers.
using System;

namespace FakeO
{
    public static class Number
    {
        internal static readonly Random Random = new Random();

        public static int Next(int max) => Random.Next(max);
    }
}
