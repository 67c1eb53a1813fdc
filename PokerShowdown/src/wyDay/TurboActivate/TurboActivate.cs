/*
 * Declares enums for licensing calls: activation scope and trial flags, a date-check flag, and the
 * possible genuineness outcomes.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace wyDay.TurboActivate
{
    [Flags]
    public enum TA_Flags : uint
    {
        TA_SYSTEM = 1 << 0,
        TA_USER = 1 << 1,
        TA_DISALLOW_VM = 1 << 2,
        /// <summary>
        /// Bit 3 is unused here. These values are combined with bitwise OR.
        /// </summary>
        TA_UNVERIFIED_TRIAL = 1 << 4,
        TA_VERIFIED_TRIAL = 1 << 5
    }

    [Flags]
    public enum TA_DateCheckFlags : uint
    {
        TA_HAS_NOT_EXPIRED = 1 << 0,
    }

    public enum IsGenuineResult
    {
        Genuine,
        GenuineFeaturesChanged,
        NotGenuine,
        NotGenuineInVM,
        InternetError
    }
}
