using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Org.Mentalis.Utilities
{
    #region RestartOptions Enum
    /// <summary>
    /// Options available for restarting or shutting down the computer.
    /// </summary>
    public enum RestartOptions
    {
        /// <summary>
        /// Log off the current user.
        /// </summary>
        LogOff = 0,
        /// <summary>
        /// Switch the computer off after all applications are shut down.
        /// </summary>
        PowerOff = 8,
        /// <summary>
        /// Restart the computer after the applications are shut down.
        /// </summary>
        Reboot = 2,
        /// <summary>
        /// Close applications and display a message stating that it is now safe to switch off the machine.
        /// </summary>
        ShutDown = 1,
        /// <summary>
        /// Suspend the computer.
        /// </summary>
        Suspend = -1,
        /// <summary>
        /// Hibernate the computer.
        /// </summary>
        Hibernate = -2
    }
    #endregion

    #region LUID Structure
    /// <summary>
    /// Represents a locally unique identifier (LUID).
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack = 1 )]
    internal struct LUID
    {
        /// <summary>
        /// The low 32 bits of the 64-bit LUID.
        /// </summary>
        public int LowPart;
        /// <summary>
        /// The high 32 bits of the 64-bit LUID.
        /// </summary>
        public int HighPart;
    }
    #endregion
    #region LUID_AND_ATTRIBUTES
    /// <summary>
    /// Represents a LUID and its attributes. This structure is an element of an array of type LUID_AND_ATTRIBUTES_ARRAY.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LUID_AND_ATTRIBUTES
    {
        /// <summary>
        /// Specifies a LUID value for a privilege.
        /// </summary>
        public LUID pLuid;
        /// <summary>
        /// Specifies attributes of the privilege. This value contains up to 32 one-bit flags.
        /// </summary>
        public int Attributes;
    }
    #endregion
    #region TOKEN_PRIVILEGES Structure
    /// <summary>
    /// Represents information about a token.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack = 1 )]
    internal struct TOKEN_PRIVILEGES
    {
        /// <summary>
        /// Specifies the number of entries in the Privileges array.
        /// </summary>
        public int PrivilegeCount;
        /// <summary>
        /// Specifies an array of LUID_AND_ATTRIBUTES structures, each of which represents a privilege and its attributes. Each LUID_AND_ATTRIBUTES structure specifies the LUID value of a privilege and attributes that indicate whether the privilege is enabled.
        /// </summary>
        public LUID_AND_ATTRIBUTES Privileges;
    }
    #endregion
}
