/*
 * Opens a cash drawer by writing a fixed byte sequence straight to a named Windows printer through
 * the spooler API in winspool.drv. OpenCashDrawer rejects an empty printer name and hands the
 * bytes to sendRaw. sendRaw opens the printer, starts a RAW document and page, writes the buffer,
 * then ends the page and the document in that order. It returns true only when every byte was
 * accepted; any failed step or exception returns false.
 */
using System;
using System.Runtime.InteropServices;

namespace PrintingService.SlipPrinters
{
    /// <summary>
    /// Opens the cash drawer wired to a slip printer: the ESC/POS drawer kick (ESC p 0 25 250) sent raw through the spooler.
    /// </summary>
    public static class CashDrawer
    {
        /// <summary>
        /// The bytes are sent unchanged; the RAW data type tells the spooler to pass them to the
        /// printer without rendering them.
        /// </summary>
        private static readonly byte[] mDrawerKick = { 0x1B, 0x70, 0x00, 0x19, 0xFA };

        /// <summary>
        /// Sequential layout with Unicode strings matches the DOC_INFO_1 structure that
        /// StartDocPrinterW reads at level 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOCINFO
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPWStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPWStr)] public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO di);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// Sends the drawer kick to the printer; true when the printer took all of it.
        /// </summary>
        public static bool OpenCashDrawer(string pPrinterName)
        {
            if (string.IsNullOrEmpty(pPrinterName))
            {
                return false;
            }
            return sendRaw(pPrinterName, mDrawerKick);
        }

        private static bool sendRaw(string pPrinterName, byte[] pBytes)
        {
            IntPtr printer = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                if (!OpenPrinter(pPrinterName.Normalize(), out printer, IntPtr.Zero))
                {
                    return false;
                }
                // pOutputFile stays null, so the job goes to the printer rather than to a file.
                var info = new DOCINFO { pDocName = "Cash Drawer", pDataType = "RAW" };
                if (!StartDocPrinter(printer, 1, info))
                {
                    return false;
                }
                bool written = false;
                if (StartPagePrinter(printer))
                {
                    // WritePrinter takes an unmanaged pointer, so the bytes are copied into memory
                    // allocated here and released in finally.
                    buffer = Marshal.AllocCoTaskMem(pBytes.Length);
                    Marshal.Copy(pBytes, 0, buffer, pBytes.Length);
                    // A short write counts as failure even when WritePrinter itself reports
                    // success.
                    written = WritePrinter(printer, buffer, pBytes.Length, out int count) && count == pBytes.Length;
                    EndPagePrinter(printer);
                }
                // EndDocPrinter runs even when StartPagePrinter fails, so a document that was
                // started is always ended.
                EndDocPrinter(printer);
                return written;
            }
            catch (Exception)
            {
                // No Windows spooler on this machine (winspool.drv missing)
                return false;
            }
            finally
            {
                if (buffer != IntPtr.Zero) Marshal.FreeCoTaskMem(buffer);
                // Once the printer is opened, its handle is closed on every path, including the
                // early returns above.
                if (printer != IntPtr.Zero) ClosePrinter(printer);
            }
        }
    }
}
