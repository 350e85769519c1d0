/*
 * Turns the shell icon for a file path into a WPF ImageSource: GetExeIcon asks the Windows shell
 * for an icon handle, copies it into a bitmap and then releases the handle. The shell call fills a
 * SHFILEINFO structure, whose field layout has to match the native one for the marshaller to fill
 * it.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ElmeZa.UI.Helpers
{
    public static class IconHelper
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_LARGEICON = 0x000000000;
        private const uint SHGFI_SMALLICON = 0x000000001;

        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }
        public static ImageSource GetExeIcon(string path, bool largeIcon = true)
        {
            var shinfo = new SHFILEINFO();
            // Large or small is chosen by the lowest flag bit, and SHGFI_ICON asks the shell to
            // put an icon handle in hIcon.
            uint flags = SHGFI_ICON | (largeIcon ? SHGFI_LARGEICON : SHGFI_SMALLICON);

            SHGetFileInfo(path, 0, ref shinfo, (uint)System.Runtime.InteropServices.Marshal.SizeOf(shinfo), flags);

            // A zero handle means the shell returned no icon, so callers must handle a null
            // result.
            if (shinfo.hIcon == IntPtr.Zero)
                return null;

            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    shinfo.hIcon,
                    Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // The handle belongs to this method and is released whether or not the conversion
                // succeeds.
                DestroyIcon(shinfo.hIcon);
            }
        }
    }
}
