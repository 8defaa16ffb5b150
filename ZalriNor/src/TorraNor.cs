/*
 * Drives a fingerprint scanner through CSD200Wrapper and uses BioSdk710Wrapper for NFIQ scoring,
 * template extraction and template matching. A capture works through callbacks. captureFP
 * registers the result and preview callbacks, starts the device, and blocks on a static
 * AutoResetEvent. UserResultFunc copies the native image into m_dstArray, flips its rows and sets
 * that event. cancelCapture, deInitializeScanner and a device detach also set the event, but they
 * leave no image. initializeScanner must run first, because it registers the connection callback
 * that maintains bConnected. Results reach callers through the CallHandler event, from
 * BeginCapture and from each preview frame.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ZalriNor
{
    /// <summary>
    /// Class for obtaining the Callback Result image and raw byte array.
    /// </summary>
    public class TorraNor
    {
        
        /// <summary>
        /// Receives height before width, and the same order is used at every raise site in this
        /// class.
        /// </summary>
        public delegate void HandlerFunction(byte[] ImgData, int height,
                                               int width, int status,string ErrMsg, bool complete,
                                               byte[] ISOFeature, int quality, int FinNFIQ);

        /// <summary>
        /// Raised by BeginCapture with the final result and by UserPreviewFunc for every preview
        /// frame, so subscribers run on whichever thread makes those calls.
        /// </summary>
        public event HandlerFunction CallHandler;

        /// <summary>
        /// Static, so every TorraNor instance shares one capture signal. A Set from any instance
        /// ends the wait of whichever captureFP is blocked. Being auto-reset, one wait consumes
        /// each signal.
        /// </summary>
        static AutoResetEvent captureCompleteEvent = new AutoResetEvent(false);
        /// <summary>
        /// Wraps the event in an array so that WaitHandle.WaitAny can wait on it with a timeout.
        /// </summary>
        static WaitHandle[] waitHandles = new WaitHandle[] { captureCompleteEvent };
        /// <summary>
        /// Changed only by DeviceConnectedFunc, so it stays false until the connection callback
        /// registered in initializeScanner has reported a device.
        /// </summary>
        private bool bConnected = false;
        private int m_Width;
        private int m_Height;
        /// <summary>
        /// Holds the latest result image. UserResultFunc writes it and captureFP clears it at the
        /// start, so a null here after the wait means no image arrived.
        /// </summary>
        private byte[] m_dstArray = null;
        /// <summary>
        /// A value of zero or less makes captureFP fall back to
        /// CSD200APICodes.CAPTURE_TIMEOUT_MILLISECONDS (30000 ms).
        /// </summary>
        private int m_nTimeOutVal = 0;
        private bool bExtract_Init;
        /// <summary>
        /// Together with bExtract_Init, makes the SDK initialize only once until
        /// DeviceConnectedFunc clears both flags on a detach.
        /// </summary>
        private bool bMatch_Init;
        private string m_strBioType = "";

        public void OnCallHandler(byte[] rawData, int height,
                                      int width, int status,string errorMessage, bool complete, byte[] isoData,int quality,int finalNFIQ)
        {

            // Skips the raise when nothing has subscribed, so calling this with no subscribers
            // does nothing.
            if (CallHandler != null)
            {
                CallHandler(rawData, height, width, status,errorMessage, complete, isoData,quality,finalNFIQ);
            }

        }



        // Function specific to API. For returning the delegate object.
        public TorraNor(object objParent)
        {
            this.m_dstArray = null;
            // Defaults of 320 by 480 apply until the first result image overwrites them with the
            // real dimensions.
            this.m_Width = 320;
            this.m_Height = 480;
            this.bExtract_Init = false;
            this.bMatch_Init = false;

            // The callback delegates are kept in fields so they stay reachable as long as this
            // object, for as long as native code may call them.
            _CallbackDeviceConnectedDelegate = new CSD200Wrapper.CG4_CallbackDeviceIsConnected(DeviceConnectedFunc);
            _CallbackResultImageDelegate = new CSD200Wrapper.CG4_CallbackResultImage(UserResultFunc);
            _CallbackPreviewImageDelegate = new CSD200Wrapper.CG4_CallbackPreviewImage(UserPreviewFunc);

        }

        public bool isDeviceConnected()
        {
            bool val = false;
            CSD200Wrapper.CG4ScannerExist csd200 = new CSD200Wrapper.CG4ScannerExist();

            // Returns true only when the query succeeds and its bCSD200 flag is set. A failed
            // query counts as not connected.
            CSD200Wrapper.ReturnCodes retval = CSD200Wrapper.CG4_Main_GetConnectedScanner(ref csd200);

            if (CSD200Wrapper.ReturnCodes.CG4_STATUS_OK == retval)
            {
                if (csd200.bCSD200)
                {
                    val = true; //Device is connected
                }

            }

            return val;//No, Device is not connected.

        }//End of isDeviceConnected()

        public bool isDeviceInitialized()
        {
            // Without a reported connection, this tears down the native session before answering
            // false.
            if (bConnected == false)
            {
                CSD200Wrapper.CG4_Main_DeInitialize();
                return false;
            }
            bool val = false;

            CSD200Wrapper.CG4RunningInfo csd200 = new CSD200Wrapper.CG4RunningInfo();

            CSD200Wrapper.ReturnCodes retval = CSD200Wrapper.CG4_Main_GetRunningInfo(ref csd200);

            if (CSD200Wrapper.ReturnCodes.CG4_STATUS_OK == retval)
            {
                if (csd200.bIsInitialized)
                {
                    val = true; //Device is initialized
                }

            }

            return val;//No, Device is not initialized.
        }// End of isDeviceInitialized()

        public int InitDevice(int nDevID)
        {
            return initializeScanner();
        }


        /// <summary>
        /// Function initializes the Device scanner and returns true if successful.
        /// </summary>
        public int initializeScanner()
        {
            int rtnCode = -1;

            //Free resources if needed
            CSD200Wrapper.CG4_Main_DeInitialize();

            // The LEDs are switched off right after initializing, whether or not initialization
            // succeeded.
            CSD200Wrapper.ReturnCodes nres = CSD200Wrapper.CG4_Main_Initialize(CSD200Wrapper.CG4ScannerType.CG4_SCANNER_CSD200);
            CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 0);
            if (nres != CSD200Wrapper.ReturnCodes.CG4_STATUS_OK)
            {
                // A failed initialize returns the native code as an int, and no connection
                // callback is registered.
                rtnCode = Convert.ToInt32(nres);
                return rtnCode;
            }
            else
            {
                // From here the method returns SUCCESS even if registering the callback fails;
                // that failure only skips the calibration below.
                rtnCode = CSD200APICodes.SUCCESS;
            }
            //register device connected callback to know when device is got detached.
            nres = CSD200Wrapper.CG4_Capture_RegisterCallbackDeviceIsConnected(_CallbackDeviceConnectedDelegate, this);

            if (nres == CSD200Wrapper.ReturnCodes.CG4_STATUS_OK)
            {
                CSD200Wrapper.CG4_Capture_Calibration();
                CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 0);
            }

            return rtnCode;

        }//End of initializeScanner()

        public int UnInitDevice()
        {
            return deInitializeScanner();
        }

        /// <summary>
        /// Sets the event first, so that a captureFP blocked in WaitAny returns before the session
        /// is torn down.
        /// </summary>
        public int deInitializeScanner()
        {
            //To cancel any  capture in progress.
            captureCompleteEvent.Set();
            //Free resources if needed
            CSD200Wrapper.ReturnCodes csdRet = CSD200Wrapper.CG4_Main_DeInitialize();
            CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 0);
            return Convert.ToInt32(csdRet);
        }

        public int GetDeviceType()
        {
            return 0;
        }

        public void SetThresholdQuality(int nVal)
        {


            return;
        }

        public void SetCaptureTimeout(int val)
        {
            m_nTimeOutVal = val;
            return ;
        }

        public void SetFingerprintBiometricDataType(string strBioType)
        {
            m_strBioType = strBioType;
            return;
        }

        public int GetAttachedDeviceVendorID()
        {
            // These identifiers, like the make and model below, are fixed values and are not read
            // from the device.
            return 0x017a;
        }

        public int GetAttachedDeviceID()
        {
            return 0x0a9e;

        }

        public string GetDeviceMake()
        {
            return "3M";
        }

        public string GetDeviceModel()
        {
            return "CSD200";

        }

        /// <summary>
        /// Copies characters up to the first NUL or the end of the array. For example,
        /// {'A','B','\0','C'} gives "AB".
        /// </summary>
        private string CopyString(char[] szString)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < szString.Length; i++)
            {
                if (szString[i] == '\0') {break;}
                sb.Append(szString[i]);
            }
            return sb.ToString();
        }

        public int calibrateSensor(string strMsg)
        {
            // The modal box blocks until the user presses OK, so calibration starts only after the
            // user acknowledges strMsg.
            MessageBox.Show(strMsg, "3M Cogent CSD200", MessageBoxButtons.OK);

            #region "Calibration Form - Header Part"
            Form CalibForm = null;
            Label l1 = null;
            Label l2 = null;
            #endregion
            #region Calibration Form

            CalibForm = new Form();
            CalibForm.Size = new System.Drawing.Size(365, 75);
            CalibForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            CalibForm.Text = "";
            CalibForm.ControlBox = true;
            CalibForm.BackColor = System.Drawing.Color.WhiteSmoke;
            // The form is borderless and non-modal, so it only shows status while calibration
            // runs.
            CalibForm.FormBorderStyle = FormBorderStyle.None;

            l1 = new Label();
            l1.AutoSize = true;
            l1.BackColor = System.Drawing.Color.WhiteSmoke;
            l1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            l1.Location = new System.Drawing.Point(73, 22);
            l1.Size = new System.Drawing.Size(110, 14);
            l1.TabIndex = 0;
            l1.Text = "Calibrating Scanner...";

            l2 = new Label();
            l2.AutoSize = true;
            l2.BackColor = System.Drawing.Color.WhiteSmoke;
            l2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            l2.Location = new System.Drawing.Point(73, 39);
            l2.Size = new System.Drawing.Size(218, 14);
            l2.TabIndex = 1;
            l2.Text = "Please DO NOT keep finger on sensor.";

            CalibForm.Controls.Add(l1);
            CalibForm.Controls.Add(l2);

            #endregion
            // Refresh forces the form to paint now, because the blocking calibration call below
            // leaves no chance for queued paint messages.
            CalibForm.Show();
            CalibForm.Refresh();

            // The LED is on during calibration and is switched off again only on the success path.
            CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 1);
            CSD200Wrapper.ReturnCodes nres = CSD200Wrapper.CG4_Capture_Calibration();
            // Both paths close the form and return the native code as an int. A failure also shows
            // the code in a message box.
            if (nres != CSD200Wrapper.ReturnCodes.CG4_STATUS_OK)
            {
                CalibForm.Close();
                MessageBox.Show("Calibration Failed. Error :" + Convert.ToInt32(nres));
                return Convert.ToInt32(nres);
            }
            else
            {
                CalibForm.Close();
                CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 0);
                return Convert.ToInt32(nres);

            }

        }

        /// <summary>
        /// Function for capturing fingerprint.
        /// </summary>
        /// <param name="captureTimeOutMillis">capture timemout in milliseconds</param>
        /// <param name="captureBytes">buffer for return raw image data</param>
        /// <param name="width">width of the image</param>
        /// <param name="height">height of the image</param>
        /// <returns>capture status</returns>
        public int captureFP(Int32 captureTimeOutMillis, 
                                      ref byte[] captureBytes, 
                                      ref int width, ref int height)

        {
            // Stays -1 when SetMode or Start fails. In those cases width and height are left as
            // the caller passed them.
            int nRetCode = -1;
            // Cleared so that the result callback allocates a fresh buffer, and so that a null
            // after the wait shows that no image arrived.
            m_dstArray = null;
  
            IntPtr templateBuffMem = IntPtr.Zero;
            IntPtr nfiqMem = IntPtr.Zero;
            IntPtr isoTemplateTempBuffSizeMem = IntPtr.Zero;
            IntPtr templateWrapTempBuffSizeMem = IntPtr.Zero;

            Int32 captureTimeOut = captureTimeOutMillis;
            CSD200Wrapper.ReturnCodes csdRet;

            // For example, BeginCapture with the default m_nTimeOutVal of 0 waits up to 30000 ms.
            if (captureTimeOut <= 0)
            {
                captureTimeOut = CSD200APICodes.CAPTURE_TIMEOUT_MILLISECONDS;

            }
            
            // Register the preview image call back
            //If you don't want preview Image, pass NULL
            csdRet = CSD200Wrapper.CG4_Capture_RegisterCallbackPreviewImage(_CallbackPreviewImageDelegate, null);
            // csdRet is overwritten here, so only the registration of the result callback is
            // checked.
            csdRet = CSD200Wrapper.CG4_Capture_RegisterCallbackResultImage(_CallbackResultImageDelegate, null);
            if (csdRet != CSD200Wrapper.ReturnCodes.CG4_STATUS_OK)
            {
                m_dstArray = null;
                captureBytes = null;
                width = 0;
                height = 0;
                return Convert.ToInt32(csdRet);
            }

            CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 1);

            //Set Flat Single Finger
            csdRet = CSD200Wrapper.CG4_Capture_SetMode(CSD200Wrapper.CG4ImageType.CG4_FLAT_SINGLE_FINGER,
                                                            CSD200Wrapper.CG4ImageResolution.CG4_IMAGE_RESOLUTION_500,
                                                            true, false,
                                                            ref templateBuffMem,
                                                            ref templateWrapTempBuffSizeMem,
                                                            ref nfiqMem,
                                                            ref isoTemplateTempBuffSizeMem);
            // On failure the LED is switched off and the method falls through with nRetCode still
            // -1 and a null image.
            if (csdRet != CSD200Wrapper.ReturnCodes.CG4_STATUS_OK)
            {
                CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 0);
                m_dstArray = null;
            }
            else
            {
                //Set Number of Frames
                csdRet = CSD200Wrapper.CG4_Capture_Start(1, true);
                // A Start failure aborts the device before the LED is switched off.
                if (csdRet != CSD200Wrapper.ReturnCodes.CG4_STATUS_OK)
                {
                    CSD200Wrapper.CG4_Capture_Abort();
                    CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 0);
                    m_dstArray = null;
                }
                else
                {
                    // Reset clears any signal left by an earlier cancel or deinitialize. Otherwise
                    // WaitAny would return at once.
                    captureCompleteEvent.Reset();
                    
                     // Run user function in another thread
                    ThreadPool.QueueUserWorkItem(new WaitCallback(UserTakingFunc), waitHandles[0]);
                    // WaitAny returns 0 when the result callback sets the event, or
                    // WaitHandle.WaitTimeout when captureTimeOut elapses first.
                    int capRes = WaitHandle.WaitAny(waitHandles, captureTimeOut);
                    CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 0);

                    // A cancel, deinitialize or detach also ends the wait, but leaves no image, so
                    // the capture fails.
                    nRetCode = m_dstArray != null ? Convert.ToInt32(csdRet) : -1;

                    // A timeout overrides everything else. The device is aborted, any late image
                    // is dropped, and ERROR_TIMEOUT (-5555) is returned.
                    if (capRes == WaitHandle.WaitTimeout)
                    {
                        CSD200Wrapper.CG4_Capture_Abort();
                        m_dstArray = null;
                        nRetCode = CSD200APICodes.ERROR_TIMEOUT;
                        
                    }
                }
            }

            // Hands out the same array that m_dstArray holds, so the caller and the next
            // ExtractTemplate call share one buffer.
            captureBytes = m_dstArray;
            if (captureBytes != null)
            {
                // Width and height come from the fields that UserResultFunc set from the native
                // image.
                width = m_Width;
                height = m_Height;
            }

            return nRetCode;
        }//End of captureFP()

        public void BeginCapture()
        {
            // Runs a full capture with m_nTimeOutVal and reports it through CallHandler. Status 0
            // means success, a negative status means failure, and a positive status gives an empty
            // message with complete left false.
            int ret = -1;
            string sMessage = "";
            byte[] bExtractedTempData = null;
            byte[] captureBytes = null;
            int nQuality = 0;
            int nFNfiq = 0;
            bool bCompleted = false;
            int outWidth = 0, outHeight = 0;
            // Calls the six-argument overload, so NFIQ and an ISO template are computed as well
            // when an image arrives.
            ret = captureFP(m_nTimeOutVal, ref captureBytes, ref outWidth, ref outHeight, ref nFNfiq, ref bExtractedTempData);
            if (ret < 0)
                sMessage = "Capture Failed!!";
            else if (ret == 0)
            {
                sMessage = "Captured Successfully!!";
                bCompleted = true;
            }

            // Maps NFIQ to quality in steps of 20, for example 1 to 100, 3 to 60 and 5 to 20. Any
            // other value, including 0 after a failed capture, leaves quality at 0.
            if (nFNfiq == 5)
                nQuality = 20;
            else if (nFNfiq == 4)
                nQuality = 40;
            else if (nFNfiq == 3)
                nQuality = 60;
            else if (nFNfiq == 2)
                nQuality = 80;
            else if (nFNfiq == 1)
                nQuality = 100;
            // Trying to wait for thread to exit, during close
            captureCompleteEvent.WaitOne(300);
            // The wait above is bounded at 300 ms, and the handler is raised whether or not the
            // event was signalled.
            OnCallHandler(captureBytes, outHeight, outWidth, ret, sMessage, bCompleted, bExtractedTempData, nQuality, nFNfiq);
        }
        /// <summary>
        /// Function for capturing fingerprint and getting ISO template
        /// </summary>
        /// <param name="captureTimeOutMillis">capture time out in milliseconds</param>
        /// <param name="captureBytes">buffer for return raw image data</param>
        /// <param name="width">width of the image</param>
        /// <param name="height">height of the image</param>
        /// <param name="nfiq">NFIQ value of the captured image</param>
        /// <param name="isoTemplateBytes">buffer for return ISO template</param>
        /// <returns>capture status</returns>
        public int captureFP(Int32 captureTimeOutMillis,
                                      ref byte[] captureBytes,
                                      ref int width,
                                      ref int height,
                                      ref int nfiq,
                                      ref byte[] isoTemplateBytes)
        {
            // Wraps the basic captureFP. When an image arrives it also computes NFIQ and extracts
            // a template.
            int nRetCode = -1;

            // Outputs are zeroed first, so a failed capture returns a null image and a size of 0
            // by 0.
            captureBytes = null;
            width = 0;
            height = 0;
 
            //capature fingerprint.
            nRetCode = captureFP(captureTimeOutMillis,  ref captureBytes, ref width, ref height);

            if (captureBytes != null)
            {
                // Allocate memory
                IntPtr m_pInImageBuffer;
                // ComputeNFIQ takes an unmanaged pointer, so the image is copied into HGlobal
                // memory and freed as soon as the call returns.
                m_pInImageBuffer = Marshal.AllocHGlobal(captureBytes.Length);
                Marshal.Copy(captureBytes, 0, m_pInImageBuffer, captureBytes.Length);

                int pnNfiqValue = 0;
                // Passes m_Width and m_Height, which equal the returned width and height on
                // success, with 8 bits per pixel and the 500 resolution used by the capture mode.
                // The call's own return value is ignored.
                float fConfidence = 0;
                // Calculate Nfiq value
                BioSdk710Wrapper.ComputeNFIQ(ref pnNfiqValue, 
                                            ref fConfidence,
                                            m_pInImageBuffer,
                                            this.m_Width, 
                                            this.m_Height, 
                                            8, 
                                            500);
                Marshal.FreeHGlobal(m_pInImageBuffer);
                nfiq = pnNfiqValue;
                //extract template
                int extractRetVal = ExtractTemplate(m_dstArray, m_Width, m_Height, ref isoTemplateBytes);
                // Only a negative extraction result replaces the capture code. A positive result
                // is the template length, and the capture status is kept.
                if (extractRetVal < 0)
                {
                    nRetCode = extractRetVal;
                }

            }
            else
            {
                // Without an image this sets the event and aborts the device, and nfiq and
                // isoTemplateBytes keep the values passed in.
                cancelCapture();
            }

            return nRetCode;

        }

        public string GetDeviceSerialNumber()
        {
            return GetSerialNumber();
        }

        public string GetSerialNumber()
        {
            CSD200Wrapper.CG4PropertyInfo csd200 = new CSD200Wrapper.CG4PropertyInfo();

            // The return code of the device-info call is not checked, and the serial is taken from
            // whatever the structure then holds.
            CSD200Wrapper.CG4_Main_GetDeviceInfo(ref csd200);

            return CopyString(csd200.szSerial);

        }//End of GetSerialNumber()


        public int cancelCapture()
        {
            // Setting the event releases a captureFP blocked in WaitAny, which then finds no image
            // and returns -1. The returned value is the code from the abort call.
            captureCompleteEvent.Set();
            CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 0);
            return Convert.ToInt32(CSD200Wrapper.CG4_Capture_Abort());

        }//End of cancelCapture()
        
        private void UserTakingFunc(object pContext)
        {
           
        }//End of UserTakingFunc()

        /// <summary>
        /// Function for getting the 8 bit gray scale bitmap image from the 
        /// input raw bytes.
        /// </summary>
        /// <param name="buffer">buffer to the raw image data</param>
        /// <param name="width">width of the raw image data</param>
        /// <param name="height">height of the raw image</param>
        /// <returns>converted Bitmap</returns>
        public Bitmap GetFingerBitmap(byte[] buffer, int width, int height)
        {
            try
            {
                // Builds an 8-bit indexed bitmap from one byte per pixel. Any exception is shown
                // in a message box and gives null.
                Bitmap grayBitmap = new Bitmap(width, height, PixelFormat.Format8bppIndexed);

                BitmapData bmpData = grayBitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                Marshal.Copy(buffer, 0, bmpData.Scan0, width * height);
                grayBitmap.UnlockBits(bmpData);

                // Change the palette.
                ColorPalette tempPalette = grayBitmap.Palette;
                // An indexed bitmap's palette is not grey by default, so each entry i is set to
                // (i,i,i). This lets byte 0 show black and byte 255 show white.
                for (int i = 0; i < 256; i++)
                {
                    tempPalette.Entries[i] = Color.FromArgb(i, i, i);
                }
                grayBitmap.Palette = tempPalette;

                return grayBitmap;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + ":" + ex.StackTrace);
                return null;
            }
        }//End of GetFingerBitmap()


        /// <summary>
        /// Reverses row order in place by swapping row i with row H-1-i. For W=320 and H=480, rows
        /// start at offsets 0 and 479*320=153280, and 240 swaps are made. With an odd H the middle
        /// row stays put.
        /// </summary>
        private void FlipRawImageBottomUp(byte[] srcArray, int W, int H)
        {
            int nTop = 0;
            int nTopReSize = (H - 1) * W;

            byte[] tempArray = null;


            for (int i = 0; i < H / 2; i++)
            {
                // The row buffer is allocated anew on each pass.
                tempArray = new byte[W];
                Array.Copy(srcArray, nTop, tempArray, 0, W);
                Array.Copy(srcArray, nTopReSize, srcArray, nTop, W);
                Array.Copy(tempArray, 0, srcArray, nTopReSize, W);
                nTop += W;
                nTopReSize -= W;
            }

        }//End of FlipRawImageBottomUp()

        /// <summary>
        /// Runs as the native connection callback, and tracks attach and detach in bConnected.
        /// </summary>
        private void DeviceConnectedFunc(object Context, bool bIsExist)
        {
            try
            {
                if (!bIsExist)
                {
                    // A detach of a connected device ends any capture wait and clears both SDK
                    // flags, so extraction and matching re-initialize on their next use.
                    if (bConnected)
                    {
                        captureCompleteEvent.Set();
                        bExtract_Init = false;
                        bMatch_Init = false;
                    }

                    bConnected = false;
                }
                else
                {
                    bConnected = true;
                }
            }
            catch (Exception)
            {

            }

        }//End of DeviceConnectedFunc


        /// Function for getting the Callback image buffer
        /// 
        private void UserResultFunc(object pContext,
                                           int imageStatus,
                                           CSD200Wrapper.ImageData image,
                                           CSD200Wrapper.CG4ImageType imageType,
                                           int detectedObjects)
        {

            try
            {

                // Beeps as soon as the result callback is entered, before the image is copied.
                CSD200Wrapper.CG4_Controls_Beeper(3);

                // Stores the real dimensions, which override the 320 by 480 defaults used by
                // captureFP and the NFIQ call.
                m_Width = image.Width;
                m_Height = image.Height;

                int lnArraySize = image.Width * image.Height;

                // The buffer is reused when it already exists. captureFP nulls it at the start of
                // each capture, so one capture normally gets a fresh array of Width*Height bytes.
                if (m_dstArray == null)
                {
                    m_dstArray = new byte[lnArraySize];
                }

                // Clears the whole buffer, then copies exactly Width*Height bytes from the native
                // image.
                Array.Clear(m_dstArray, 0, m_dstArray.Length);

                Marshal.Copy(image.Buffer, m_dstArray, 0, lnArraySize);

                CSD200Wrapper.CG4_Controls_SetLEDs(CSD200Wrapper.CG4LedType.CG4_LED_EXTEND, 0);

                //This function for flipping the Image.
                FlipRawImageBottomUp(m_dstArray, image.Width, image.Height);

                // The signal comes last, so captureFP only reads m_dstArray once it is filled and
                // flipped. If an exception skips this line, captureFP waits until its timeout.
                captureCompleteEvent.Set();

                return;

            }
            catch (Exception)
            {

            }

        }//End of UserResultFunc()

        private void UserPreviewFunc(object pContext, CSD200Wrapper.ImageData image)
        {
            try
            {
                // Each frame gets its own array and is not stored, so preview frames never touch
                // m_dstArray.
                int lnArraySize = image.Width * image.Height;
                // Wait for 200 ms and send preview; a sleep, so the capture's signal is left to
                // captureFP.
                Thread.Sleep(200);
                {
                    byte[] dstArray = new byte[lnArraySize];
                    Array.Clear(dstArray, 0, lnArraySize);

                    Marshal.Copy(image.Buffer, dstArray, 0, lnArraySize);

                    //This function for flipping the Image.
                    FlipRawImageBottomUp(dstArray, image.Width, image.Height);

                    // Preview frames are raised with status 0 and complete false, with no
                    // template, and with fixed quality 60 and NFIQ 3 instead of measured values.
                    OnCallHandler(dstArray, image.Height, image.Width, 0, "", false, null, 60, 3);
                }
            }
            catch (Exception)
            {

            }
        }

        private int MaxTemplateSize()
        {
            int hEnrollmentContext = 0;
            StringBuilder buildStr = new StringBuilder(256);
            // Throws BioSDK710Exception if extraction cannot be initialized. This path does not
            // set bExtract_Init.
            int result = BioSdk710Wrapper.InitExtract(string.Empty, string.Empty, hEnrollmentContext, buildStr);
            if (result < 0)
            {
                throw new BioSDK710Exception(result);
            }

            int nTemplateSize = 0;
            buildStr = new StringBuilder(256);
            result = BioSdk710Wrapper.MaxTemplateSize(ref nTemplateSize, buildStr);

            // Returns the SDK's result code. The size written into nTemplateSize is not returned.
            return result;
        }

        /// <summary>
        /// Function to extract ISO template from raw image.
        /// </summary>
        /// <param name="bImage">buffer to the raw image data</param>
        /// <param name="bTemplateData">buffer for returning ISO template</param>
        /// <returns>length of the ISO template</returns>
        private int ExtractTemplate(byte[] bImage, int width, int height, ref byte[] bTemplateData)
        {
            // Returns a negative SDK error, or the template length with the template in
            // bTemplateData. A length of 0 sets bTemplateData to null.
            int ret = -1;

            int hEnrollmentContext = 0;
            StringBuilder buildStr = new StringBuilder(256);

            // Initializes extraction only once per connection, and throws BioSDK710Exception if
            // that fails.
            if (!bExtract_Init)
            {
                ret = BioSdk710Wrapper.InitExtract(string.Empty, string.Empty, hEnrollmentContext, buildStr);
                if (ret < 0)
                {
                    throw new BioSDK710Exception(ret);
                }
                bExtract_Init = true;
            }

            int uiTemplateSize = 0;
            buildStr = new StringBuilder(256);
            // Output goes into a fixed 2048-byte scratch buffer, and only the reported
            // uiTemplateSize bytes are copied out.
            byte[] Template = new byte[2048];
            byte[] TempData = null;
            // The SDK call takes height before width.
            int result = BioSdk710Wrapper.ExtractTemplate(bImage, height, width, 197, 197, 0, Template, ref uiTemplateSize, buildStr);
            if (result < 0)
            {
                return result;
            }

            if (uiTemplateSize > 0)
            {
                TempData = new byte[uiTemplateSize];
                Array.Copy(Template, TempData, uiTemplateSize);
            }

            // On an SDK error the early return above leaves bTemplateData unchanged. Only this
            // path assigns it.
            bTemplateData = TempData;

            return uiTemplateSize;
        }//End of ExtractTemplate()

        /// <summary>
        /// Function to match a ISO template pair.
        /// </summary>
        /// <param name="inReferenceTemplateDataArray">reference ISO template</param>
        /// <param name="inClaimedTemplateDataArray">claimed ISO template</param>
        /// <returns>true if the both templates are matched, otherwise false</returns>
        public bool matchTemplates(byte[] inReferenceTemplateDataArray, byte[] inClaimedTemplateDataArray)
        {
            // Returns true when the score reaches MIN_MATCHSCORE. It returns false when either
            // template is null, and it throws BioSDK710Exception when initialization or matching
            // fails.
            int ret = -1;

            int hMatchContext = 0;
            StringBuilder buildStr = new StringBuilder(256);

            // Initialize matching context
            if (!bMatch_Init)
            {
                // Initializes matching only once per connection, since bMatch_Init is cleared on a
                // detach.
                ret = BioSdk710Wrapper.InitMatch(string.Empty, string.Empty, ref hMatchContext, buildStr);
                if (ret < 0)
                {
                    throw new BioSDK710Exception(ret);
                }
                bMatch_Init = true;
            }
            // Match Templates

            bool retVal = false;
            // With a null template no match is attempted, even if matching was initialized above.
            if (null != inReferenceTemplateDataArray && null != inClaimedTemplateDataArray)
            {
                double dScore = -1;
                buildStr = new StringBuilder(256);

                uint ref_size = Convert.ToUInt32(inReferenceTemplateDataArray.Length);
                uint claim_size = Convert.ToUInt32(inClaimedTemplateDataArray.Length);
                int result = BioSdk710Wrapper.MatchTemplate(inReferenceTemplateDataArray, inClaimedTemplateDataArray, ref_size, claim_size, ref dScore, buildStr);
                if (result != 0)
                {
                    throw new BioSDK710Exception(result);
                }

                // The threshold is inclusive. For example, 10000.0 matches while 9999.5 does not.
                if (dScore >= CSD200APICodes.MIN_MATCHSCORE)
                    retVal = true;
                else
                    retVal = false;
            }
            return retVal;

        }

        // Fields
        private CSD200Wrapper.CG4_CallbackDeviceIsConnected _CallbackDeviceConnectedDelegate;
        /// <summary>
        /// Like the connection delegate, this is created in the constructor and registered on every
        /// captureFP call.
        /// </summary>
        private CSD200Wrapper.CG4_CallbackResultImage _CallbackResultImageDelegate;
        private CSD200Wrapper.CG4_CallbackPreviewImage _CallbackPreviewImageDelegate;

    }//End of TorraNor

}
