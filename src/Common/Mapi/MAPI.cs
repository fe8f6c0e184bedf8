/*
 * Collects recipients, then copies them into unmanaged memory and passes them with the subject and
 * body to Simple MAPI's MAPISendMail. Because it uses the logon-UI and dialog flags, the mail
 * program may prompt for a logon and shows its compose window instead of sending silently.
 * AddRecipientTo has to be called before SendMailPopup. Recipients accumulate on the instance and
 * are never removed, so a second send also addresses all earlier recipients.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvmeFen.License.Common.Mapi
{
    /// <summary>
    /// Hands a mail to the user's mail program through Simple MAPI (MAPI32.DLL), which opens it in its compose window.
    /// </summary>
    public class MAPI
    {
        #region Simple MAPI

        private const int MAPI_TO = 1;
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;

        /// <summary>
        /// Field order and types follow the native Simple MAPI layout, with strings marshaled as
        /// ANSI; reordering fields breaks what MAPI32.DLL reads. Both are classes, so passing one
        /// to the import passes a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int entryIDSize;
            public IntPtr entryID;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

        #endregion

        #region private members

        private List<MapiRecipDesc> _recipients = new List<MapiRecipDesc>();

        #endregion

        #region public methods

        public void AddRecipientTo(string email)
        {
            MapiRecipDesc recipient = new MapiRecipDesc();
            recipient.recipClass = MAPI_TO;
            recipient.name = email;
            // The "SMTP:" prefix tells MAPI the address type, while the bare address doubles as
            // the display name.
            recipient.address = "SMTP:" + email;
            this._recipients.Add(recipient);
        }

        /// <summary>
        /// Opens the mail program's compose window with the recipients, the subject and the body. Returns the MAPI result code.
        /// </summary>
        public int SendMailPopup(string subject, string body)
        {
            // This is the size of the marshaled native struct, not of the managed object, and it
            // is the stride between recipients in the block.
            int recipientSize = Marshal.SizeOf(typeof(MapiRecipDesc));

            MapiMessage message = new MapiMessage();
            message.subject = subject;
            message.noteText = body;
            message.recipCount = this._recipients.Count;
            message.recips = Marshal.AllocHGlobal(recipientSize * this._recipients.Count);
            try
            {
                for (int i = 0; i < this._recipients.Count; i++)
                {
                    // False means nothing is released first, since the block is freshly allocated.
                    // Each recipient's strings are copied into new unmanaged ANSI memory here,
                    // which is why DestroyStructure is needed below.
                    Marshal.StructureToPtr(this._recipients[i], message.recips + i * recipientSize, false);
                }

                // With a null session and the MAPI_LOGON_UI flag, MAPI logs on itself. The return
                // value is the MAPI result code, where 0 means success.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                // This runs even if MAPISendMail throws. It first frees each recipient's marshaled
                // strings, then the block that held them.
                for (int i = 0; i < this._recipients.Count; i++)
                {
                    Marshal.DestroyStructure(message.recips + i * recipientSize, typeof(MapiRecipDesc));
                }
                Marshal.FreeHGlobal(message.recips);
            }
        }

        #endregion
    }
}
