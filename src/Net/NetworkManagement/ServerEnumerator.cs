/*
 * Enumerates the names that the network reports for a kind of server, through NetServerEnum at
 * level 101. The whole list is read, and the library buffer freed, when the enumerator is made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BRIMEBEX.Net.NetworkManagement
{
    #region ServerType
    /// <summary>
    /// The server type bits that NetServerEnum filters on.
    /// </summary>
    public enum ServerType : uint
    {
        DomainEnum = 0x80000000
    }
    #endregion

    public class ServerEnumerator : IEnumerator
    {
        private const uint Level101 = 101;
        /// <summary>
        /// 0xFFFFFFFF asks NetServerEnum to allocate a buffer as large as the whole list needs, so
        /// one call reads it.
        /// </summary>
        private const uint MaxPreferredLength = 0xFFFFFFFF;

        private List<string> _names = new List<string>();
        /// <summary>
        /// Starts before the first name, so reading Current before MoveNext, or after Reset, fails
        /// with the list's ArgumentOutOfRangeException.
        /// </summary>
        private int _index = -1;

        public ServerEnumerator(ServerType serverType)
        {
            IntPtr buffer = IntPtr.Zero;
            uint entriesRead = 0;
            uint totalEntries = 0;

            // The call comes before the try, so the finally frees whatever buffer it returned,
            // even when it reports an error.
            uint result = Net32API.NetServerEnum(IntPtr.Zero, Level101, ref buffer, MaxPreferredLength,
                ref entriesRead, ref totalEntries, (uint)serverType, null, IntPtr.Zero);
            try
            {
                if (result != (uint)ErrorCodes.NO_ERROR)
                    throw new ExternalException("NetServerEnum failed", (int)result);

                int recordSize = Marshal.SizeOf(typeof(Net32API.ServerInfo));
                for (int i = 0; i < entriesRead; i++)
                {
                    // Records lie back to back, so record i starts i * recordSize bytes in; for
                    // example, the third starts at buffer + 2 * recordSize. The product is taken
                    // as long so the address arithmetic cannot overflow int.
                    Net32API.ServerInfo info = (Net32API.ServerInfo)Marshal.PtrToStructure(
                        new IntPtr(buffer.ToInt64() + (long)i * recordSize), typeof(Net32API.ServerInfo));
                    // The name is copied into a managed string here, because the buffer it points
                    // into is freed in the finally.
                    _names.Add(Marshal.PtrToStringUni(info.ServerName));
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    Net32API.NetApiBufferFree(buffer);
            }
        }

        public object Current
        {
            get { return _names[_index]; }
        }

        public bool MoveNext()
        {
            // Past the end the index stays on the last name, so Current still returns it; an empty
            // list returns false at once.
            if (_index + 1 >= _names.Count)
                return false;
            _index++;
            return true;
        }

        public void Reset()
        {
            _index = -1;
        }
    }
}
