/*
 * Declares P/Invoke signatures into winspool.Drv for spooling one raw print job. A caller opens a
 * printer handle, starts a document and then a page, writes a byte buffer, then ends the page and
 * the document and closes the handle, in that order. Each call returns false on failure, and
 * SetLastError lets Marshal.GetLastWin32Error report why.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartPrint
{
    /// <summary>
    /// The winspool calls OrderPrint.Print uses to send raw bytes to a printer queue.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Level-1 document description for StartDocPrinter. The sequential layout and LPStr fields
        /// match the ANSI "A" entry points, so each string is marshalled as a null-terminated
        /// single-byte string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOC_INFO_1
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In, MarshalAs(UnmanagedType.LPStruct)] DOC_INFO_1 di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// dwWritten can come back smaller than dwCount, so a caller that needs a complete write
        /// must compare the two.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);
    }
}
