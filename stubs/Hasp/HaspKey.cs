// Stand-in for the HASP protection key (a USB device) and its driver. The first commit names no type of the real
// library, so this is the plainest form: the list of keys plugged into this PC. No key is ever present here.
using System.Collections.Generic;

namespace Hasp
{
    public sealed class HaspKey
    {
        private HaspKey() { }

        /// <summary>The keys plugged into this PC: none.</summary>
        public static IReadOnlyList<HaspKey> Attached { get; } = new HaspKey[0];

        /// <summary>The product features (product ids) the key licenses.</summary>
        public IReadOnlyList<int> Features { get; } = new int[0];

        /// <summary>The number of client workstations the key licenses.</summary>
        public int Seats { get; }
    }
}
