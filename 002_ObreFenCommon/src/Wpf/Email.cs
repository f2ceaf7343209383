/*
 * Sends an e-mail through the user's own mail program (Simple MAPI): it opens with the
 * recipients (separated by ';' or ','), subject, text and attached files filled in, so nothing
 * goes to a mail server the app would have to know.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ObreFen.Common.Models
{
    /// <summary>
    /// Opens the user's own mail program through Simple MAPI with a prepared message. Recipients
    /// and attachment descriptors are marshalled into unmanaged arrays, MAPISendMail is called with
    /// a dialog so the user can edit before sending, and the arrays are then destroyed and freed.
    /// The return value only reports whether MAPI returned success.
    /// </summary>
    public static class Email
    {
        /// <summary>
        /// Asks the mail program to show the message to the user instead of sending it silently.
        /// </summary>
        private const int MAPI_DIALOG = 0x8;
        private const int MAPI_TO = 1;
        private const int MAPI_CC = 2;

        public static bool SendMail(string to, string subject, string body, string cc, string[] attachments)
        {
            var recipients = Split(to).Select(x => Recipient(x, MAPI_TO)).Concat(Split(cc).Select(x => Recipient(x, MAPI_CC))).ToArray();
            // Position -1 keeps the attachment out of the body text, and the file name alone is
            // shown as its name. A null array means no attachments.
            var files = (attachments ?? new string[0]).Select(x => new MapiFileDesc { position = -1, path = x, name = System.IO.Path.GetFileName(x) }).ToArray();
            var message = new MapiMessage { subject = subject, noteText = body };
            var recipientsPointer = ToUnmanaged(recipients);
            var filesPointer = ToUnmanaged(files);
            try
            {
                message.recips = recipientsPointer;
                message.recipCount = recipients.Length;
                message.files = filesPointer;
                message.fileCount = files.Length;
                // A null session lets MAPI log on by itself, and a zero window means no parent
                // window. Any nonzero code, such as the user cancelling, yields false.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_DIALOG, 0) == 0;
            }
            finally
            {
                Free<MapiRecipDesc>(recipientsPointer, recipients.Length);
                Free<MapiFileDesc>(filesPointer, files.Length);
            }
        }

        private static string[] Split(string addresses) => (addresses ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();

        /// <summary>
        /// The "SMTP:" prefix gives MAPI a ready address, so it does not have to resolve the name.
        /// </summary>
        private static MapiRecipDesc Recipient(string address, int kind) => new MapiRecipDesc { name = address, address = "SMTP:" + address, recipClass = kind };

        /// <summary>
        /// Writes the items back to back in one block. An empty array yields IntPtr.Zero, which
        /// Free then skips. fDeleteOld is false because the fresh memory holds no earlier
        /// structure.
        /// </summary>
        private static IntPtr ToUnmanaged<T>(T[] items)
        {
            if (items.Length == 0)
            {
                return IntPtr.Zero;
            }

            var size = Marshal.SizeOf<T>();
            var pointer = Marshal.AllocHGlobal(size * items.Length);
            for (var i = 0; i < items.Length; i++)
            {
                Marshal.StructureToPtr(items[i], pointer + i * size, false);
            }

            return pointer;
        }

        /// <summary>
        /// DestroyStructure releases the string copies StructureToPtr made before the block itself
        /// is freed. The count must match the array length used to build the block.
        /// </summary>
        private static void Free<T>(IntPtr pointer, int count)
        {
            if (pointer == IntPtr.Zero)
            {
                return;
            }

            var size = Marshal.SizeOf<T>();
            for (var i = 0; i < count; i++)
            {
                Marshal.DestroyStructure<T>(pointer + i * size);
            }

            Marshal.FreeHGlobal(pointer);
        }

        /// <summary>
        /// MapiMessage is a class, so the marshaller passes a pointer to its fields, which is the
        /// form the function takes.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// Field order and types must match the native Simple MAPI layout, because the fields are
        /// read by position. Unset strings go as null pointers.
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
            public int eIDSize;
            public IntPtr entryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }
    }
}
