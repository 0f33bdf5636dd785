using System;
using System.Linq;
using Dorleria.NetExam.Common.Enums;
using Hasp;

namespace Dorleria.NetExam.Common
{
    public static class ProtectionWrapper
    {
        private static HaspKey s_key;

        /// <summary>Finds the protection key; throws <see cref="UnauthorizedAccessException"/> when none is present.</summary>
        public static void EnsureInitialized() =>
            s_key ??= HaspKey.Attached.FirstOrDefault() ?? throw new UnauthorizedAccessException("The protection key was not found.");

        /// <summary>Whether a present key licenses one of the given products (e.g. DBInfo.SupportedProductIdList).</summary>
        public static bool HasFeature(int[] productIds) =>
            productIds != null && HaspKey.Attached.Any(key => key.Features.Any(productIds.Contains));

        /// <summary>The product the key licenses.</summary>
        public static EProductType ProductType
        {
            get
            {
                EnsureInitialized();
                return s_key.Features.Contains((int)EProductType.Gims) ? EProductType.Gims : EProductType.Default;
            }
        }

        /// <summary>The number of client workstations the key licenses.</summary>
        public static int MaxConnections
        {
            get
            {
                EnsureInitialized();
                return s_key.Seats;
            }
        }
    }
}
