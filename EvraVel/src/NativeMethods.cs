/*
 * Loads an image stored as a resource inside a native module file. It maps the module with
 * LoadLibraryEx, looks up the resource by id, copies its bytes into managed memory, decodes them
 * with System.Drawing and then releases the module.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace EvraVel
{
    public class NativeMethods
    {
        [DllImport("Kernel32.dll")]
        private static extern IntPtr FindResource(IntPtr module, int resId, int type);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadResource(IntPtr module, IntPtr resInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint SizeofResource(IntPtr module, IntPtr resInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(
            [MarshalAs(UnmanagedType.LPWStr)] string lpFileName, IntPtr file, uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr module);

        /// <summary>
        /// The caller owns the returned Image and its MemoryStream; the result is null only if an
        /// exception escapes first.
        /// </summary>
        public static Image LoadImageFromDllResource(string dll, int resId)
        {
            IntPtr module = LoadLibraryEx(dll, IntPtr.Zero, 0x00000002);
            Image resImage = null;

            try
            {
                IntPtr hResInfo = FindResource(module, resId, 10);
                uint resSize = SizeofResource(module, hResInfo);
                IntPtr hResData = LoadResource(module, hResInfo);

                // The bytes must be copied before FreeLibrary runs in finally, because the
                // resource memory belongs to the loaded module.
                byte[] resData = new byte[resSize];
                Marshal.Copy(hResData, resData, 0, (int)resSize);

                // The image reads its stream for as long as it lives, so the stream is left open.
                resImage = Image.FromStream(new MemoryStream(resData));
            }
            finally
            {
                // Runs on every path, including when decoding throws, so the module handle is
                // released and any exception still reaches the caller.
                FreeLibrary(module);
            }

            return resImage;
        }
    }
}
