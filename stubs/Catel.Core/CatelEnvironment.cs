// Stand-in for Catel.Core 4 (not served): CatelEnvironment.

namespace Catel
{
    public static class CatelEnvironment
    {
        // No designer (Visual Studio / Blend) hosts this build: code always runs in run-time mode.
        public static bool IsInDesignMode => false;

        /// <summary>
        /// initializeDesignTime is ignored in this stub, unlike Catel.
        /// </summary>
        public static bool GetIsInDesignMode(bool initializeDesignTime) => IsInDesignMode;
    }
}
