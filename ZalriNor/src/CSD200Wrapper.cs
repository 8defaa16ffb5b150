/*
 * Declares the native scanner library's enums, structures, callback delegates and entry points in
 * the forms TorraNor calls. Every entry point returns a ReturnCodes value, of which only
 * CG4_STATUS_OK, zero, is named. The delegates receive a context object marshalled as a COM
 * IUnknown together with status values, and images reach managed code through the preview and
 * result callbacks as ImageData values whose Buffer points to native pixel memory.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalriNor
{
    /// <summary>
    /// Types and functions of the CSD200 scanner's native library, in the forms TorraNor calls.
    /// </summary>
    public class CSD200Wrapper
    {
        /// <summary>
        /// Any nonzero code the library returns arrives as an unnamed value of this enum, so
        /// callers can only compare it against CG4_STATUS_OK.
        /// </summary>
        public enum ReturnCodes
        {
            CG4_STATUS_OK = 0
        };

        public enum CG4ScannerType
        {
            CG4_SCANNER_CSD200 = 1
        };

        public enum CG4LedType
        {
            CG4_LED_EXTEND = 0
        };

        public enum CG4ImageType
        {
            CG4_FLAT_SINGLE_FINGER = 0
        };

        public enum CG4ImageResolution
        {
            /// <summary>
            /// The enum value is the resolution in dots per inch itself, 500.
            /// </summary>
            CG4_IMAGE_RESOLUTION_500 = 500
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct CG4ScannerExist
        {
            /// <summary>
            /// A bool field in a sequential struct marshals by default as a 4-byte Win32 BOOL, so
            /// the native side sees an int here.
            /// </summary>
            public bool bCSD200;
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct CG4RunningInfo
        {
            /// <summary>
            /// Also a 4-byte BOOL on the native side; it reports whether the library is currently
            /// initialised.
            /// </summary>
            public bool bIsInitialized;
        };

        /// <summary>
        /// The serial comes back as one byte per character, NUL-ended when shorter than the array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CG4PropertyInfo
        {
            /// <summary>
            /// ByValArray with SizeConst 32 embeds 32 characters inline, and CharSet.Ansi makes
            /// each one a single byte, so the managed array always has length 32 and the text ends
            /// at its first NUL.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szSerial;
        };

        /// <summary>
        /// One byte per pixel, Width * Height bytes, rows bottom-up.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ImageData
        {
            public int Width;
            public int Height;
            /// <summary>
            /// A native pointer: reading Width * Height bytes from it, for example 96 * 128 =
            /// 12288, gives one image.
            /// </summary>
            public IntPtr Buffer;
        };

        /// <summary>
        /// The context registered with a callback is handed back to it as the same object.
        /// </summary>
        public delegate void CG4_CallbackDeviceIsConnected([MarshalAs(UnmanagedType.IUnknown)] object Context, bool bIsExist);

        /// <summary>
        /// ImageData is passed by value, so its width, height and pointer are copied into the
        /// callback while the pixels stay in native memory.
        /// </summary>
        public delegate void CG4_CallbackResultImage([MarshalAs(UnmanagedType.IUnknown)] object pContext, int imageStatus, ImageData image, CG4ImageType imageType, int detectedObjects);

        public delegate void CG4_CallbackPreviewImage([MarshalAs(UnmanagedType.IUnknown)] object pContext, ImageData image);

        [DllImport("CSD200", EntryPoint = "CG4_Main_GetConnectedScanner")]
        public static extern ReturnCodes CG4_Main_GetConnectedScanner(ref CG4ScannerExist scanners);

        [DllImport("CSD200", EntryPoint = "CG4_Main_Initialize")]
        public static extern ReturnCodes CG4_Main_Initialize(CG4ScannerType scannerType);

        [DllImport("CSD200", EntryPoint = "CG4_Main_DeInitialize")]
        public static extern ReturnCodes CG4_Main_DeInitialize();

        [DllImport("CSD200", EntryPoint = "CG4_Main_GetRunningInfo")]
        public static extern ReturnCodes CG4_Main_GetRunningInfo(ref CG4RunningInfo info);

        [DllImport("CSD200", EntryPoint = "CG4_Main_GetDeviceInfo")]
        public static extern ReturnCodes CG4_Main_GetDeviceInfo(ref CG4PropertyInfo info);

        [DllImport("CSD200", EntryPoint = "CG4_Controls_SetLEDs")]
        public static extern ReturnCodes CG4_Controls_SetLEDs(CG4LedType led, int value);

        [DllImport("CSD200", EntryPoint = "CG4_Controls_Beeper")]
        public static extern ReturnCodes CG4_Controls_Beeper(int beeps);

        /// <summary>
        /// Native code keeps only a function pointer to the delegate, so the caller must keep the
        /// delegate object referenced for as long as the library may call it, or the garbage
        /// collector can collect it.
        /// </summary>
        [DllImport("CSD200", EntryPoint = "CG4_Capture_RegisterCallbackDeviceIsConnected")]
        public static extern ReturnCodes CG4_Capture_RegisterCallbackDeviceIsConnected(CG4_CallbackDeviceIsConnected callback, [MarshalAs(UnmanagedType.IUnknown)] object context);

        [DllImport("CSD200", EntryPoint = "CG4_Capture_RegisterCallbackPreviewImage")]
        public static extern ReturnCodes CG4_Capture_RegisterCallbackPreviewImage(CG4_CallbackPreviewImage callback, [MarshalAs(UnmanagedType.IUnknown)] object context);

        [DllImport("CSD200", EntryPoint = "CG4_Capture_RegisterCallbackResultImage")]
        public static extern ReturnCodes CG4_Capture_RegisterCallbackResultImage(CG4_CallbackResultImage callback, [MarshalAs(UnmanagedType.IUnknown)] object context);

        [DllImport("CSD200", EntryPoint = "CG4_Capture_Calibration")]
        public static extern ReturnCodes CG4_Capture_Calibration();

        /// <summary>
        /// The four IntPtr buffers are passed by reference for the device's own template, NFIQ
        /// and ISO outputs.
        /// </summary>
        [DllImport("CSD200", EntryPoint = "CG4_Capture_SetMode")]
        public static extern ReturnCodes CG4_Capture_SetMode(CG4ImageType imageType, CG4ImageResolution resolution, bool bPreview, bool bTemplate,
                                                             ref IntPtr templateBuffer, ref IntPtr templateSize, ref IntPtr nfiq, ref IntPtr isoTemplateSize);

        /// <summary>
        /// Both bool parameters marshal as 4-byte BOOL by default, like the struct fields above.
        /// </summary>
        [DllImport("CSD200", EntryPoint = "CG4_Capture_Start")]
        public static extern ReturnCodes CG4_Capture_Start(int numberOfFrames, bool bAutoCapture);

        [DllImport("CSD200", EntryPoint = "CG4_Capture_Abort")]
        public static extern ReturnCodes CG4_Capture_Abort();
    }
}
