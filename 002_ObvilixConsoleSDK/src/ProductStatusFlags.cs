using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The protection state that the Anti-Executable product reports in its "Protection" status
    /// item.
    /// </summary>
    [Serializable]
    public enum EAEDeepFreezeStatus
    {
        EFIS_Unprotected = 0,
        EFIS_Protected = 1
    }

    /// <summary>
    /// Flags of the Deep Freeze product's "DFStatus" status item; bit 0x1 marks a frozen
    /// workstation.
    /// </summary>
    [Flags]
    [Serializable]
    public enum EDFIFlags
    {
        EDFIF_SYS_FROZEN = 0x1
    }
}
