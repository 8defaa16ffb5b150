/*
 * Wraps the native sgfplib fingerprint library for .NET, declaring enums whose values are passed
 * to the native calls as ints, plain data classes for callers, internal structs that mirror native
 * layouts, and the P/Invoke entry points. SGFingerPrintManager creates one native handle in its
 * constructor and keeps it in mSGFPM. Nearly every public method forwards to the matching native
 * export with that handle and returns the native int status unchanged, returning
 * ERROR_CREATION_FAILED instead when the handle is zero. EnumerateDevice caches device records and
 * a count in instance fields, which GetEnumDeviceInfo and NumberOfDevice later read, so
 * enumeration has to run first. Failures come back as int codes comparable with SGFPMError rather
 * than as exceptions, and the finalizer releases the handle through SGFPM_Terminate.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace SecuGen.FDxSDKPro.Windows
{
    /// <summary>
    /// Values are cast to int for SGFPM_Init. EnumerateDevice casts the native DevName back to this
    /// enum, so a native value with no member here still arrives as an unnamed enum value.
    /// </summary>
    public enum SGFPMDeviceName
    {
        DEV_UNKNOWN=0x0,  
DEV_FDP02=0x01,
DEV_FDU02=0x03,  
DEV_FDU03=0x04,  
DEV_FDU04=0x05,
DEV_FDU05=0x06,  
        DEV_AUTO=0xFF
    }; 

    public enum SGFPMPortAddr
    {
        AUTO_DETECT=0,
        LPT1=0x378,
        LPT2=0x278,
        LPT3=0x3BC, 
        USB_AUTO_DETECT=0x255
    };


    /// <summary>
    /// The managed code itself only produces ERROR_NONE, ERROR_CREATION_FAILED and
    /// ERROR_INVALID_PARAM. Every other status is whatever the native call returned, and callers
    /// compare it with these values after an int cast.
    /// </summary>
    public enum SGFPMError
    {
        ERROR_NONE=0,
        ERROR_CREATION_FAILED=1,  
        ERROR_FUNCTION_FAILED=2,
        ERROR_INVALID_PARAM=3,
        ERROR_NOT_USED=4,
        ERROR_DLLLOAD_FAILED=5,
        ERROR_DLLLOAD_FAILED_DRV=6,
        ERROR_DLLLOAD_FAILED_ALGO=7,
        ERROR_SYSLOAD_FAILED=51,
        ERROR_INITIALIZE_FAILED=52,
        ERROR_LINE_DROPPED=53,
        ERROR_TIME_OUT=54,
        ERROR_DEVICE_NOT_FOUND=55,
        ERROR_DRVLOAD_FAILED=56,
        ERROR_WRONG_IMAGE=57,
        ERROR_LACK_OF_BANDWIDTH=58,
        ERROR_DEV_ALREADY_OPEN=59,
        ERROR_GETSN_FAILED=60, 
        ERROR_UNSUPPORTED_DEV=61,  
        ERROR_FEAT_NUMBER=101,
        ERROR_INVALID_TEMPLATE_TYPE=102,
        ERROR_INVALID_TEMPLATE1=103,
        ERROR_INVALID_TEMPLATE2=104,
        ERROR_EXTRACT_FAIL=105, 
        ERROR_MATCH_FAIL=106
    };

    public enum SGFPMMessages
    {
        DEV_AUTOONEVENT=0x8100  
    }; 

    public enum SGFPMAutoOnEvent
    {
        FINGER_OFF=0,
        FINGER_ON=1
    };


    /// <summary>
    /// Ordered from NONE (0) to HIGHEST (9). The match methods pass the member's int value
    /// unchanged as the native seculevel argument.
    /// </summary>
    public enum SGFPMSecurityLevel
    { 
        NONE			= 0,		 
        LOWEST			= 1,
        LOWER			= 2,
        LOW				= 3,
        BELOW_NORMAL	= 4,
        NORMAL			= 5,
        ABOVE_NORMAL	= 6,
        HIGH			= 7,
        HIGHER			= 8,
        HIGHEST			= 9
    }; 

    /// <summary>
    /// Held in SGFPMFingerInfo.FingerNumber. CreateTemplate narrows it to Int16 for the native
    /// struct, and GetAnsiTemplateInfo casts the native Int16 back to this enum.
    /// </summary>
    public enum SGFPMFingerPosition
    {
        FINGPOS_UK=0,			
        FINGPOS_RT=1,	
        FINGPOS_RI=2,	
        FINGPOS_RM=3,	
        FINGPOS_RR=4,	
        FINGPOS_RL=5,	
        FINGPOS_LT=6,	
        FINGPOS_LI=7,	
        FINGPOS_LM=8,	
        FINGPOS_LR=9,
        FINGPOS_LL=10
    }

    /// <summary>
    /// SGFPMFingerInfo.ImpressionType is a plain Int16, so callers must cast these members before
    /// assigning them; the wrapper never converts them.
    /// </summary>
    public enum SGFPMImpressionType
    {
        IMPTYPE_LP=0,
        IMPTYPE_LR=1,
        IMPTYPE_NP=2,
        IMPTYPE_NR=3,
    }

    /// <summary>
    /// Passed as its int value to SetTemplateFormat and as the templateType arguments of
    /// MatchTemplateEx and GetMatchingScoreEx.
    /// </summary>
    public enum SGFPMTemplateFormat
    {
        ANSI378=0x0100,
        SG400=0x0200,
        ISO19794=0x0300
    }

    public enum SGFPMCallBackFuntion
    {

        CALLBACK_LIVE_CAPTURE = 0x1
    };



    /// <summary>
    /// GetAnsiTemplateInfo fills this object. The constructor creates every SampleInfo element in
    /// advance so that method can assign fields without allocating. Only the first TotalSamples
    /// entries are overwritten, and the others keep their default field values.
    /// </summary>
    public class SGFPMANSITemplateInfo
    {
        public int TotalSamples;
        /// <summary>
        /// The array is allocated at full length when the object is built, and the constructor loop
        /// below fills all 225 slots.
        /// </summary>
        public SGFPMFingerInfo[] SampleInfo = new SGFPMFingerInfo[225];

        public SGFPMANSITemplateInfo()
        {
            for (int i = 0; i < 225; i++)
            {
                SampleInfo[i] = new SGFPMFingerInfo();
            }
        }
    };

    /// <summary>
    /// EnumerateDevice builds one of these per device, and GetEnumDeviceInfo copies its fields into
    /// a caller-supplied instance.
    /// </summary>
    public class SGFPMDeviceList
    {
        public SGFPMDeviceName DevName;
        public int DevID;
        /// <summary>
        /// The 16-byte length matches the SizeConst 16 of the native DevSN field. EnumerateDevice
        /// copies the ASCII serial into this buffer starting at byte 0, and any unused trailing
        /// bytes stay zero.
        /// </summary>
        public Byte[] DevSN;
        public Int16 DevType;

        public SGFPMDeviceList()
        {
            DevSN = new Byte[16];
            for (int i = 0; i < 16; i++)
            {
                DevSN[i] = 0;
            }
        }
    };

    /// <summary>
    /// A caller-owned target that GetDeviceInfo overwrites field by field. Until then every number
    /// is 0 and the serial buffer holds 16 zero bytes. After GetDeviceInfo, DeviceSN refers to the
    /// array marshalled from the native struct, not the one allocated here.
    /// </summary>
    public class SGFPMDeviceInfoParam
    {
        public Int32 DeviceID;
        public Byte[] DeviceSN;
        public Int32 ComPort;
        public Int32 ComSpeed;
        public Int32 ImageWidth;
        public Int32 ImageHeight;
        public Int32 Contrast;
        public Int32 Brightness;
        public Int32 Gain;
        public Int32 ImageDPI;
        public Int32 FWVersion;
        public SGFPMDeviceInfoParam()
        {
            Int32 i;
	        DeviceSN = new byte[16];

	        for (i = 0; i < 16; i++) DeviceSN[i] = 0;
            ComPort = 0;
            ComSpeed = 0;
            ImageWidth = 0;
            ImageHeight = 0;
            Contrast = 0;
            Brightness = 0;
            Gain = 0;
            ImageDPI = 0;
            FWVersion = 0;
        }
    };

    public class SGFPMCBLiveCaptureParam
    {
        SGFPMCBLiveCaptureParam()
        {
        }
        private int ErrorCode, ImageHeight , ImageWidth , Quality;
    }
    /// <summary>
    /// The managed counterpart of tagSGFingerInfo. CreateTemplate reads it into the native struct,
    /// and GetAnsiTemplateInfo writes native results back into it.
    /// </summary>
    public class SGFPMFingerInfo
    {
        public SGFPMFingerPosition FingerNumber;
        public Int16 ViewNumber;
        public Int16 ImpressionType;
        public Int16 ImageQuality;
    }

    /// <summary>
    /// Owns one native handle for the object's lifetime. All device, capture, template and matching
    /// calls go through that handle, so a single instance serves as the session with the native
    /// library.
    /// </summary>
    public class SGFingerPrintManager
    {
        /// <summary>
        /// Marshalled as an [Out] array for SGFPM_EnumerateDevice. Field order and Pack = 8 fix the
        /// sequential layout the native side writes. DevSN is an inline ANSI character buffer of 16
        /// bytes; since ByValTStr counts the terminating null within SizeConst, at most 15
        /// characters come back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal struct tagSGDeviceList
        {
            public Int32 DevName;
            public Int32 DevID;
            public Int16 DevType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String DevSN;
        };

        /// <summary>
        /// Passed by ref to SGFPM_GetDeviceInfo, so the declaration order of these fields defines
        /// the layout the native side fills. DeviceSN is marshalled as 16 inline bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal struct tagSGDeviceInfoParam
        {
            public Int32 DeviceID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public Byte[] DeviceSN;
            public Int32 ComPort;
            public Int32 ComSpeed;
            public Int32 ImageWidth;
            public Int32 ImageHeight;
            public Int32 Contrast;
            public Int32 Brightness;
            public Int32 Gain;
            public Int32 ImageDPI;
            public Int32 FWVersion;
        };

        /// <summary>
        /// Four consecutive Int16 fields, 8 bytes in total. It is passed by ref to
        /// SGFPM_CreateTemplate and nested as the element type of tagSGANSITemplateInfo.
        /// </summary>
        internal struct tagSGFingerInfo
        {
            public Int16 FingerNumber;
            public Int16 ViewNumber;
            public Int16 ImpressionType;
            public Int16 ImageQuality;
        };

        /// <summary>
        /// Never passed directly to native code. GetAnsiTemplateInfo copies it into unmanaged
        /// memory and back, and SampleInfo is laid out inline as SizeConst elements after
        /// TotalSamples.
        /// </summary>
        internal struct tagSGANSITemplateInfo
        {
            public Int32 TotalSamples;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public tagSGFingerInfo[] SampleInfo;
        };

        /// <summary>
        /// Every import takes the native handle first and returns an int status. SGFPM_Create
        /// instead receives the handle by ref and writes the new handle into it.
        /// </summary>
        [DllImport("sgfplib", EntryPoint = "SGFPM_Create")]
        private static extern int SGFPM_Create(ref IntPtr handle);

        [DllImport("sgfplib", EntryPoint = "SGFPM_Terminate")]
        internal static extern int SGFPM_Terminate(IntPtr handle);

        /// <summary>
        /// count is passed by ref, so the native side reports how many entries it filled. [Out]
        /// makes the marshaller copy the filled struct array back into the managed array.
        /// </summary>
        [DllImport("sgfplib", EntryPoint = "SGFPM_EnumerateDevice")]
        internal static extern int SGFPM_EnumerateDevice(IntPtr handle, ref int count, [Out] tagSGDeviceList[] dlist);

        [DllImport("sgfplib", EntryPoint = "SGFPM_OpenDevice")]
        internal static extern int SGFPM_OpenDevice(IntPtr handle, int device_id);

        [DllImport("sgfplib", EntryPoint = "SGFPM_SetLedOn")]
        internal static extern int SGFPM_SetLedOn(IntPtr handle, bool ledon);
		
		 [DllImport("sgfplib", EntryPoint = "SGFPM_Configure")]
        internal static extern int SGFPM_Configure(IntPtr handle, int hwnd);

        [DllImport("sgfplib", EntryPoint = "SGFPM_SetBrightness")]
        internal static extern int SGFPM_SetBrightness(IntPtr handle, int brightness);

        [DllImport("sgfplib", EntryPoint = "SGFPM_SetAutoOnIRLedTouchOn")]
        internal static extern int SGFPM_SetAutoOnIRLedTouchOn(IntPtr handle, bool iRLed, bool touchOn);

        [DllImport("sgfplib", EntryPoint = "SGFPM_CloseDevice")]
        internal static extern int SGFPM_CloseDevice(IntPtr handle);

        [DllImport("sgfplib", EntryPoint = "SGFPM_Init")]
        internal static extern int SGFPM_Init(IntPtr handle, int device_name);

        [DllImport("sgfplib", EntryPoint = "SGFPM_InitEx")]
        internal static extern int SGFPM_InitEx(IntPtr handle, int width, int height, int dpi);

        [DllImport("sgfplib", EntryPoint = "SGFPM_SetTemplateFormat")]
        internal static extern int SGFPM_SetTemplateFormat(IntPtr handle, int format);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetMaxTemplateSize")]
        internal static extern int SGFPM_GetMaxTemplateSize(IntPtr handle, ref int size);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetTemplateSize")]
        internal static extern int SGFPM_GetTemplateSize(IntPtr handle, [In] byte[] template, ref int size);

        /// <summary>
        /// The image buffer is allocated by the caller and filled in place. Nothing in the wrapper
        /// checks its length.
        /// </summary>
        [DllImport("sgfplib", EntryPoint = "SGFPM_GetImage")]
        internal static extern int SGFPM_GetImage(IntPtr handle, [Out] byte[] image);

        /// <summary>
        /// The finger record goes by ref, the image as input, and the template as an output buffer
        /// that the native side writes into.
        /// </summary>
        [DllImport("sgfplib", EntryPoint = "SGFPM_CreateTemplate")]
        internal static extern int SGFPM_CreateTemplate(IntPtr handle, ref tagSGFingerInfo sgf, [In] byte[] image, [Out] byte[] template);

        /// <summary>
        /// Takes a raw pointer rather than a struct, which is why GetAnsiTemplateInfo handles the
        /// memory itself with AllocHGlobal and PtrToStructure.
        /// </summary>
        [DllImport("sgfplib", EntryPoint = "SGFPM_GetAnsiTemplateInfo")]
        internal static extern int SGFPM_GetAnsiTemplateInfo(IntPtr handle, [In] byte[] ansiTemplate, IntPtr templateInfo);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetDeviceInfo")]
        internal static extern int SGFPM_GetDeviceInfo(IntPtr handle, ref tagSGDeviceInfoParam param);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetImageEx")]
        internal static extern int SGFPM_GetImageEx(IntPtr handle, [Out] byte[] image, int time, int hwnd, int quality);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetImageQuality")]
        internal static extern int SGFPM_GetImageQuality(IntPtr handle, int width, int height, [In] byte[] image, ref int quality);

        [DllImport("sgfplib", EntryPoint = "SGFPM_EnableAutoOnEvent")]
        internal static extern int SGFPM_EnableAutoOnEvent(IntPtr handle, bool enable, int hwnd, IntPtr reserved);

        [DllImport("sgfplib", EntryPoint = "SGFPM_MatchTemplate")]
        internal static extern int SGFPM_MatchTemplate(IntPtr handle, [In] byte[] template1, [In] byte[] template2, int seculevel, ref bool matched);

        [DllImport("sgfplib", EntryPoint = "SGFPM_MatchTemplateEx")]
        internal static extern int SGFPM_MatchTemplateEx(IntPtr handle, [In] byte[] template1, int templateType1, int sampleNum1, [In] byte[] template2, int templateType2, int sampleNum2, Int32 seculevel, ref bool matched);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetMatchingScore")]
        internal static extern int SGFPM_GetMatchingScore(IntPtr handle, [In] byte[] template1, [In] byte[] template2, ref int score);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetMatchingScoreEx")]
        internal static extern int SGFPM_GetMatchingScoreEx(IntPtr handle, [In] byte[] template1, int templateType1, int sampleNum1, [In] byte[] template2, int templateType2, int sampleNum2, ref int score);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetIsoTemplateSizeAfterMerge")]
        internal static extern int SGFPM_GetIsoTemplateSizeAfterMerge(IntPtr handle, [In] byte[] template1, [In] byte[] template2, ref int size);

        [DllImport("sgfplib", EntryPoint = "SGFPM_MergeIsoTemplate")]
        internal static extern int SGFPM_MergeIsoTemplate(IntPtr handle, [In] byte[] template1, [In] byte[] template2, [Out] byte[] outtemplate);

        [DllImport("sgfplib", EntryPoint = "SGFPM_MergeMultipleIsoTemplates")]
        internal static extern int SGFPM_MergeMultipleIsoTemplates(IntPtr handle, [In] byte[] intemplates, int nTemplates, [Out] byte[] outtemplate);

        [DllImport("sgfplib", EntryPoint = "SGFPM_MatchIsoTemplate")]
        internal static extern int SGFPM_MatchIsoTemplate(IntPtr handle, [In] byte[] template1, int sample1, [In] byte[] template2, int sample2, int seclevel, ref bool matched);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetIsoMatchingScore")]
        internal static extern int SGFPM_GetIsoMatchingScore(IntPtr handle, [In] byte[] template1, int sample1, [In] byte[] template2, int sample2, ref int score);

        [DllImport("sgfplib", EntryPoint = "SGFPM_MergeAnsiTemplate")]
        internal static extern int SGFPM_MergeAnsiTemplate(IntPtr handle, [In] byte[] template1, [In] byte[] template2, [Out] byte[] outtemplate);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetTemplateSizeAfterMerge")]
        internal static extern int SGFPM_GetTemplateSizeAfterMerge(IntPtr handle, [In] byte[] ansitemplate1, [In] byte[] ansitemplate2, ref int size);

        [DllImport("sgfplib", EntryPoint = "SGFPM_MatchAnsiTemplate")]
        internal static extern int SGFPM_MatchAnsiTemplate(IntPtr handle, [In] byte[] template1, int sample1, [In] byte[] template2, int sample2, int seclevel, ref bool matched);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetAnsiMatchingScore")]
        internal static extern int SGFPM_GetAnsiMatchingScore(IntPtr handle, [In] byte[] template1, int sample1, [In] byte[] template2, int sample2, ref int score);

        [DllImport("sgfplib", EntryPoint = "SGFPM_GetMinexVersion")]
        internal static extern int SGFPM_GetMinexVersion(IntPtr handle, ref int extractor, ref int matcher);

        /// <summary>
        /// The native handle. Zero means no handle exists, and most wrapper methods test for that
        /// before calling native code.
        /// </summary>
        private IntPtr mSGFPM = IntPtr.Zero;
        /// <summary>
        /// The device records from the most recent EnumerateDevice call. Null until the first call,
        /// and replaced on each later one.
        /// </summary>
        private SGFPMDeviceList[] m_EnumDevices;
        /// <summary>
        /// The device count that the native enumerator writes by ref. It stays 0 until
        /// EnumerateDevice has run.
        /// </summary>
        private int m_NumberOfDevice;

        /// <summary>
        /// A failed create is reported only through a message box, not an exception. If the handle
        /// is still zero afterwards, the guarded methods return ERROR_CREATION_FAILED instead of
        /// calling native code.
        /// </summary>
        public SGFingerPrintManager()
        {
            int Result = SGFPM_Create(ref mSGFPM);
            if (Result != (int)SGFPMError.ERROR_NONE)
            {
                MessageBox.Show("Error Can not create FingerprintManager Object");
            }

        }

        /// <summary>
        /// Runs on the garbage collector's finalizer thread, so when the native handle is released
        /// depends on collection timing. Termination is skipped when no handle was created.
        /// </summary>
        ~SGFingerPrintManager()
        {
            if (mSGFPM != IntPtr.Zero)
            {
                SGFPM_Terminate(mSGFPM);
            }
        }

        public int CloseDevice()
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_CloseDevice(mSGFPM);
        }

        public int Configure(int hwnd)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_Configure(mSGFPM, hwnd);
        }

        /// <summary>
        /// Sends a default finger record to the native call: position FINGPOS_UK, with view,
        /// impression type and quality all 0. The caller must size minTemplate, because the array
        /// is passed as is for the native side to fill.
        /// </summary>
        public int CreateTemplate(byte[] rawImage, byte[] minTemplate)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            tagSGFingerInfo sgFinger;
            sgFinger.FingerNumber = (Int16)SGFPMFingerPosition.FINGPOS_UK;
            sgFinger.ViewNumber = 0;
            sgFinger.ImpressionType = 0;
            sgFinger.ImageQuality = 0;

            return SGFPM_CreateTemplate(mSGFPM, ref sgFinger, rawImage, minTemplate);
        }

        /// <summary>
        /// When fingerInfo is null, this behaves exactly like the overload above. Otherwise all
        /// four fields come from the caller's object.
        /// </summary>
        public int CreateTemplate(SGFPMFingerInfo fingerInfo, byte[] rawImage, byte[] minTemplate)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            tagSGFingerInfo sgFinger;
            sgFinger.FingerNumber = (Int16)SGFPMFingerPosition.FINGPOS_UK;
            sgFinger.ViewNumber = 0;
            sgFinger.ImpressionType = 0;
            sgFinger.ImageQuality = 0;

            if (fingerInfo != null)
            {
                // The finger position is narrowed to Int16 to match the native finger-info struct.
                sgFinger.FingerNumber = (Int16)fingerInfo.FingerNumber;
                sgFinger.ImpressionType = fingerInfo.ImpressionType;
                sgFinger.ImageQuality = fingerInfo.ImageQuality;
                sgFinger.ViewNumber = fingerInfo.ViewNumber;
            }

            return SGFPM_CreateTemplate(mSGFPM, ref sgFinger, rawImage, minTemplate);
        }

        public int EnableAutoOnEvent([MarshalAs(UnmanagedType.U1)] Boolean enable, int hwnd)
        {
            return SGFPM_EnableAutoOnEvent(mSGFPM, enable, hwnd, mSGFPM);

        }

        /// <summary>
        /// Returns the native enumeration status, or ERROR_CREATION_FAILED without touching the
        /// cache when no handle exists.
        /// </summary>
        public int EnumerateDevice()
        {
            if (mSGFPM != IntPtr.Zero)
            {
                // A fresh ten-slot array of the native layout is handed to the enumerator on every
                // call; m_NumberOfDevice is passed by reference and updated by the call, and the
                // filled records replace any earlier results in m_EnumDevices.
                tagSGDeviceList[] devices = new tagSGDeviceList[10];
                int Result = SGFPM_EnumerateDevice(mSGFPM, ref m_NumberOfDevice, devices);
                // The cache is recreated with ten empty slots, and only the first m_NumberOfDevice
                // of them are filled. For example, if the native side reports 2 devices, slots 0
                // and 1 hold records and slots 2 through 9 stay null.
                m_EnumDevices = new SGFPMDeviceList[10];
                for (int i = 0; i < m_NumberOfDevice; i++)
                {
                    m_EnumDevices[i] = new SGFPMDeviceList();
                    m_EnumDevices[i].DevName = (SGFPMDeviceName)devices[i].DevName;
                    m_EnumDevices[i].DevID = devices[i].DevID;
                    m_EnumDevices[i].DevType = devices[i].DevType;
                    // Converts the marshalled serial string to ASCII bytes in the record's zeroed
                    // 16-byte buffer. A 12-character serial fills bytes 0 to 11 and leaves 12 to
                    // 15 at zero, and any non-ASCII character becomes '?'.
                    System.Text.Encoding.ASCII.GetBytes(devices[i].DevSN, 0, devices[i].DevSN.Length, m_EnumDevices[i].DevSN, 0);
                }
                return Result;
            }
            return (int)SGFPMError.ERROR_CREATION_FAILED;


        }

        /// <summary>
        /// The template buffers and sample numbers pass through unchanged, and the native side
        /// writes the result into score.
        /// </summary>
        public int GetAnsiMatchingScore(byte[] ansiTemplate1, int sampleNum1, byte[] ansiTemplate2, int sampleNum2, ref int score)
        {
            if (mSGFPM == System.IntPtr.Zero)
                return (int) SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetAnsiMatchingScore(mSGFPM, ansiTemplate1, sampleNum1, ansiTemplate2, sampleNum2, ref score);
        }

        public int GetIsoMatchingScore(byte[] isoTemplate1, int sampleNum1, byte[] isoTemplate2, int sampleNum2, ref int score)
        {
            if (mSGFPM == System.IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetIsoMatchingScore(mSGFPM, isoTemplate1, sampleNum1, isoTemplate2, sampleNum2, ref score);
        } 

        /// <summary>
        /// Marshals by hand: it sizes an unmanaged block to the struct, initialises it, lets the
        /// native call fill it, copies it back, and maps the first TotalSamples entries into
        /// templateInfo. templateInfo must be non-null, and its constructor has already created the
        /// SampleInfo elements being assigned.
        /// </summary>
        public int GetAnsiTemplateInfo(byte[] ansiTemplate, SGFPMANSITemplateInfo templateInfo)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            tagSGANSITemplateInfo sgTemplateInfo = new tagSGANSITemplateInfo();
            int Result;
            IntPtr pTemplateInfo;

            // Marshal.SizeOf counts the inline array. That is 4 bytes for TotalSamples plus 255 ×
            // 8 bytes of finger records, 2044 bytes in total.
            pTemplateInfo = Marshal.AllocHGlobal(Marshal.SizeOf(sgTemplateInfo));
            // fDeleteOld is false because the block is freshly allocated and holds no earlier
            // structure to release.
            Marshal.StructureToPtr(sgTemplateInfo, pTemplateInfo, false); 
            Result = SGFPM_GetAnsiTemplateInfo(mSGFPM, ansiTemplate, pTemplateInfo); 


            // The block is read back whatever Result is, so templateInfo is overwritten even when
            // the native call failed. Callers should check the return value before relying on its
            // contents.
            sgTemplateInfo = (tagSGANSITemplateInfo)Marshal.PtrToStructure(pTemplateInfo, typeof(tagSGANSITemplateInfo));

            templateInfo.TotalSamples = sgTemplateInfo.TotalSamples;
            // The loop bound comes from the native TotalSamples. Each native Int16 finger number
            // is widened back to SGFPMFingerPosition.
            for (int i = 0; i < sgTemplateInfo.TotalSamples; i++)
            {
                templateInfo.SampleInfo[i].FingerNumber = (SGFPMFingerPosition)sgTemplateInfo.SampleInfo[i].FingerNumber;
                templateInfo.SampleInfo[i].ImageQuality = sgTemplateInfo.SampleInfo[i].ImageQuality;
                templateInfo.SampleInfo[i].ImpressionType = sgTemplateInfo.SampleInfo[i].ImpressionType;
                templateInfo.SampleInfo[i].ViewNumber = sgTemplateInfo.SampleInfo[i].ViewNumber;
            }

            // The struct has already been copied into managed memory, so the unmanaged block can
            // be released before returning.
            Marshal.FreeHGlobal(pTemplateInfo);
            return Result;

        }

        /// <summary>
        /// The native side fills a local struct by ref, and each field is then copied into pInfo
        /// regardless of Result. pInfo must be non-null, or the first assignment throws.
        /// </summary>
        public int GetDeviceInfo(SGFPMDeviceInfoParam pInfo)
        {
            tagSGDeviceInfoParam info = new tagSGDeviceInfoParam();
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            int Result = SGFPM_GetDeviceInfo(mSGFPM, ref info);

            pInfo.Brightness = info.Brightness;
            pInfo.ComPort = info.ComPort;
            pInfo.ComSpeed = info.ComSpeed;
            pInfo.Contrast = info.Contrast;
            pInfo.DeviceID = info.DeviceID;
            pInfo.FWVersion = info.FWVersion;
            pInfo.Gain = info.Gain;
            pInfo.ImageDPI = info.ImageDPI;
            pInfo.ImageHeight = info.ImageHeight;
            pInfo.ImageWidth = info.ImageWidth;
            // Replaces the caller's array reference with the 16-byte array marshalled from the
            // native struct, not copying into the existing buffer.
            pInfo.DeviceSN = info.DeviceSN;

            return Result;
        }

        /// <summary>
        /// Reads only the cache and makes no native call. nDevs is a zero-based index. With 2
        /// devices enumerated, 0 and 1 succeed and 2 returns ERROR_INVALID_PARAM. Before any
        /// enumeration the count is 0, so any non-negative index is rejected.
        /// </summary>
        public int GetEnumDeviceInfo(int nDevs, SGFPMDeviceList devList)
        {
            if (nDevs >= m_NumberOfDevice)
                return (int)SGFPMError.ERROR_INVALID_PARAM; 

            devList.DevName = m_EnumDevices[nDevs].DevName;
            devList.DevID = m_EnumDevices[nDevs].DevID;
            devList.DevType = m_EnumDevices[nDevs].DevType;
            // devList.DevSN ends up sharing the cached array, so later writes through either
            // reference are visible through the other.
            devList.DevSN = m_EnumDevices[nDevs].DevSN;

            return (int)SGFPMError.ERROR_NONE;
        }
        public int GetImage(byte[] buffer)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetImage(mSGFPM, buffer);
        }

        /// <summary>
        /// The timeout, the display window as an int and the quality value are all forwarded
        /// unchanged. The caller-sized buffer is filled in place.
        /// </summary>
        public int GetImageEx(byte[] buffer, int timeout, int dispWnd, int quality)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetImageEx(mSGFPM, buffer, timeout, dispWnd, quality);
        }

        /// <summary>
        /// width and height describe the layout of buffer for the native quality calculation, and
        /// the result is written into quality.
        /// </summary>
        public int GetImageQuality(int width, int height, byte[] buffer, ref int quality)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetImageQuality(mSGFPM, width, height, buffer, ref quality);
        }

        public int GetMatchingScore(byte[] minTemplate1, byte[] minTemplate2, ref int score)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetMatchingScore(mSGFPM, minTemplate1, minTemplate2, ref score);
        }

        /// <summary>
        /// The template formats cross as the int values of SGFPMTemplateFormat, for example ANSI378
        /// as 0x0100.
        /// </summary>
        public int GetMatchingScoreEx(byte[] minTemplate1, SGFPMTemplateFormat templateType1, int sampleNum1, byte[] minTemplate2, SGFPMTemplateFormat templateType2, int sampleNum2, ref int score)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetMatchingScoreEx(mSGFPM, minTemplate1, (int)templateType1, sampleNum1, minTemplate2, (int)templateType2, sampleNum2, ref score);
        }

        /// <summary>
        /// The native side writes the size into the caller's variable, and the return value is only
        /// the status.
        /// </summary>
        public int GetMaxTemplateSize(ref int size)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetMaxTemplateSize(mSGFPM, ref size);
        }

        public int GetMinexVersion(ref int extractor, ref int matcher)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetMinexVersion(mSGFPM, ref extractor, ref matcher);
        }

        public int GetTemplateSize(byte[] buffer, ref int size)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetTemplateSize(mSGFPM, buffer, ref size);
        }

        /// <summary>
        /// Writes a size for the two given templates into size. MergeAnsiTemplate below fills its
        /// caller-supplied output buffer with no length check of its own.
        /// </summary>
        public int GetTemplateSizeAfterMerge(byte[] ansiTemplate1, byte[] ansiTemplate2, ref int size)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_GetTemplateSizeAfterMerge(mSGFPM, ansiTemplate1, ansiTemplate2, ref size);
        }

        /// <summary>
        /// Passes the enum's int value, so DEV_AUTO goes to the native side as 0xFF.
        /// </summary>
        public int Init(SGFPMDeviceName devName)
        {
            if (mSGFPM != IntPtr.Zero)
                return SGFPM_Init(mSGFPM, (int)devName);

            return (int)SGFPMError.ERROR_CREATION_FAILED;
        }

        public int InitEx(int width, int height, int dpi)
        {
            if (mSGFPM == System.IntPtr.Zero)
               return (int) SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_InitEx(mSGFPM, width, height, dpi);
        }

        /// <summary>
        /// secuLevel crosses as 0 to 9. matched is written by the native call and means nothing
        /// unless the status is ERROR_NONE.
        /// </summary>
        public int MatchAnsiTemplate(byte[] ansiTemplate1, int sampleNum1, byte[] ansiTemplate2, int sampleNum2, SGFPMSecurityLevel secuLevel, ref bool matched)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_MatchAnsiTemplate(mSGFPM, ansiTemplate1, sampleNum1, ansiTemplate2, sampleNum2, (int)secuLevel, ref matched);
        }

        public int MatchIsoTemplate(byte[] isoTemplate1, int sampleNum1, byte[] isoTemplate2, int sampleNum2, SGFPMSecurityLevel secuLevel, ref bool matched)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_MatchIsoTemplate(mSGFPM, isoTemplate1, sampleNum1, isoTemplate2, sampleNum2, (int)secuLevel, ref matched);
        }

        public int MatchTemplate(byte[] minTemplate1, byte[] minTemplate2, SGFPMSecurityLevel secuLevel, ref bool matched)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_MatchTemplate(mSGFPM, minTemplate1, minTemplate2, (int)secuLevel, ref matched);
        }

        /// <summary>
        /// Both template formats and the security level are cast to int, and the sample numbers are
        /// forwarded as given.
        /// </summary>
        public int MatchTemplateEx(byte[] minTemplate1, SGFPMTemplateFormat templateType1, int sampleNum1, byte[] minTemplate2, SGFPMTemplateFormat templateType2, int sampleNum2, SGFPMSecurityLevel secuLevel, ref bool matched)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_MatchTemplateEx(mSGFPM, minTemplate1, (int)templateType1, sampleNum1, minTemplate2, (int)templateType2, sampleNum2, (int)secuLevel, ref matched);
        }

        /// <summary>
        /// outTemplate is caller-allocated and filled in place by the native merge.
        /// </summary>
        public int MergeAnsiTemplate(byte[] ansiTemplate1, byte[] ansiTemplate2, byte[] outTemplate)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_MergeAnsiTemplate(mSGFPM, ansiTemplate1, ansiTemplate2, outTemplate);
        }

        /// <summary>
        /// devId is forwarded unchanged. The enumerated records expose a DevID of the same int
        /// type.
        /// </summary>
        public int OpenDevice(int devId)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_OpenDevice(mSGFPM, devId); 

        }

        public int SetAutoOnIRLedTouchOn([MarshalAs(UnmanagedType.U1)] Boolean iRLed, [MarshalAs(UnmanagedType.U1)]Boolean touchOn)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;
            return SGFPM_SetAutoOnIRLedTouchOn(mSGFPM, iRLed, touchOn);

        }

        public int SetBrightness(int brightness)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;
            return SGFPM_SetBrightness(mSGFPM, brightness);
        }

        public int SetLedOn([MarshalAs(UnmanagedType.U1)] Boolean on)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_SetLedOn(mSGFPM, on);
        }

        /// <summary>
        /// Same pattern as MergeAnsiTemplate: two input templates and a caller-allocated output
        /// buffer filled by the native side.
        /// </summary>
        public int MergeIsoTemplate(byte[] template1, byte[] template2, byte[] outtemplate)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_MergeIsoTemplate(mSGFPM, template1, template2, outtemplate);
        }

        /// <summary>
        /// Selects the format by passing the int value of the enum member, for example ISO19794 as
        /// 0x0300.
        /// </summary>
        public int SetTemplateFormat(SGFPMTemplateFormat format)
        {
            if (mSGFPM == IntPtr.Zero)
                return (int)SGFPMError.ERROR_CREATION_FAILED;

            return SGFPM_SetTemplateFormat(mSGFPM, (int)format);
        }

        /// <summary>
        /// Returns the count stored by the last EnumerateDevice call. It is 0 before the first
        /// call, and valid GetEnumDeviceInfo indices run from 0 to one less than this value.
        /// </summary>
        public int NumberOfDevice
        {
            get
            {
                return m_NumberOfDevice; 
            }
        }

    }

}
