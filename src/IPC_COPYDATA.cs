/*
 * Sends a string to another window with the Win32 WM_COPYDATA message: callers set
 * DestinationHandle, SourceHandle and SendData, then call Send, which packs the string into a
 * COPYDATASTRUCT and passes it through SendMessage.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Elmerio.TD.Compiler.TDWS
{
    public class IPC_COPYDATA
    {
        public const int WM_COPYDATA = 0x4A;

        /// <summary>
        /// Field order and types must match the native COPYDATASTRUCT layout, because it is passed
        /// by reference to SendMessage.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public Int32 cbData;
            /// <summary>
            /// Marshals the string as a null-terminated ANSI buffer, so the receiving window gets
            /// bytes rather than UTF-16 text.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
        [DllImport("User32.dll",EntryPoint="SendMessage")]
        public static extern int SendMessage(
                int hWnd,		// handle to destination window
                int Msg,		// message
                int wParam,		// handle to sending window
                ref COPYDATASTRUCT lParam 		// data struct
                );

        private int mDestinationHandle;
        public int DestinationHandle
        {
            get {
                return mDestinationHandle;
            }
            set
            {
                mDestinationHandle = value;
            }
        }

        private int mSourceHandle;
        public int SourceHandle
        {
            get
            {
                return mSourceHandle;
            }
            set
            {
                mSourceHandle = value;
            }
        }

        private string mSendData = "";

        public string SendData
        {
            get {
                return mSendData;
                }
            set {
                mSendData = value;
                }
        }

        /// <summary>
        /// Returns the receiver's reply, or returns 0 without sending when DestinationHandle is
        /// zero or negative.
        /// </summary>
        public Int32 Send()
        {
            Int32 returnValue = 0;
            if(mDestinationHandle > 0)
            {
                byte[] sendBytes=System.Text.Encoding.Default.GetBytes(mSendData);
                // Set up the data struct prior to sending
                COPYDATASTRUCT cds;
                cds.dwData = (IntPtr)100;
                cds.lpData = mSendData;
                // Adds one byte for the null terminator that the marshaler appends. For example,
                // "LOADAXL:x" encodes to 9 bytes, so cbData is 10.
                cds.cbData = sendBytes.Length+1;
                returnValue = SendMessage(mDestinationHandle, WM_COPYDATA, SourceHandle, ref cds );
            }
            return returnValue;
        }
    }
}
