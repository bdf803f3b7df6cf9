/*
 * Declares calls into the Windows network management library netapi32.dll, plus constants that
 * mirror Windows network resource values. NetServerEnum and NetServerGetInfo return a buffer that
 * the library allocates. The caller reads that buffer, for example through ServerInfo, and then
 * releases it with NetApiBufferFree. ErrorCodes holds the return codes a caller checks.
 */
using System;
using System.Runtime.InteropServices;

namespace BRIMEBEX.Net.NetworkManagement
{
    #region Net32API
    internal static class Net32API
    {
        [DllImport("netapi32.dll")]
        internal extern static void NetApiBufferFree(IntPtr bufptr);

        /// <summary>
        /// With CharSet.Unicode the domain string is passed as UTF-16. On return, entriesread holds
        /// the number of records written to siPtr and totalentries holds the number available.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern uint NetServerEnum(IntPtr ServerName, uint level, ref IntPtr siPtr, uint prefmaxlen, ref uint entriesread, ref uint totalentries, uint servertype, string domain, IntPtr resumeHandle);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern uint NetServerGetInfo(string ServerName, int level, ref IntPtr buffPtr);

        /// <summary>
        /// The six fields match the sequential layout of the level 101 server record. ServerName
        /// and Comment point to Unicode strings inside the library buffer and stay valid only until
        /// that buffer is freed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal struct ServerInfo
        {
            internal int PlatformID;
            internal IntPtr ServerName;
            internal int VersionMajor;
            internal int VersionMinor;
            internal int Type;
            internal IntPtr Comment;
        }
    }
    #endregion

    #region ErrorCodes
    public enum ErrorCodes
    {
        NO_ERROR = 0,
        ERROR_NO_MORE_ITEMS = 259
    }
    #endregion

    #region NetworkResourceScope
    public enum ResourceScope
    {
        RESOURCE_CONNECTED = 0x0001,
        RESOURCE_GLOBALNET = 0x0002,
        RESOURCE_REMEMBERED = 0x0003,
        RESOURCE_RECENT = 0x0004,
        RESOURCE_CONTEXT = 0x0005
    }
    #endregion

    #region NetworkResourceType
    public enum ResourceType
    {
        RESOURCETYPE_ANY = 0x0000,
        RESOURCETYPE_DISK = 0x0001,
        RESOURCETYPE_PRINT = 0x0002,
        RESOURCETYPE_RESERVED = 0x0008,
    }
    #endregion

    #region NetworkResourceUsage
    public enum ResourceUsage
    {
        RESOURCEUSAGE_CONNECTABLE = 0x00000001,
        RESOURCEUSAGE_CONTAINER = 0x00000002,
        RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
        RESOURCEUSAGE_SIBLING = 0x00000008,
        RESOURCEUSAGE_ATTACHED = 0x00000010,
        /// <summary>
        /// Combines bits 0x1, 0x2 and 0x10 into 0x13, leaving out NOLOCALDEVICE and SIBLING.
        /// </summary>
        RESOURCEUSAGE_ALL = (RESOURCEUSAGE_CONNECTABLE | RESOURCEUSAGE_CONTAINER | RESOURCEUSAGE_ATTACHED),
    }
    #endregion
}
