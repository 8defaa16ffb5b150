/*
 * Drives TorraNor and BioSDK710Exception through their public calls. The CSD200_FINGER environment
 * variable names the PGM file that the sensor reports as the finger. Scanner sets it and starts a
 * new TorraNor, and Template overwrites it before each capture, so the file written last decides
 * what the next capture sees. Because the variable is process-wide, the assembly attribute turns
 * off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalriNor;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// TorraNor and BioSDK710Exception, as a host program calls them, over the stand-ins for the
    /// CSD200 scanner and BioSDK710.
    /// </summary>
    public class ZalriNorTests
    {
        /// <summary>
        /// Fingers are written at 96 x 128, and the capture test expects exactly these dimensions
        /// back.
        /// </summary>
        private const int Width = 96;
        private const int Height = 128;

        /// <summary>
        /// Puts the finger on the sensor (a path with no file: no finger) and starts the scanner.
        /// </summary>
        private static TorraNor Scanner(string finger)
        {
            Environment.SetEnvironmentVariable("CSD200_FINGER", finger);
            TorraNor scanner = new TorraNor(null);
            // Index 0 selects the first scanner, and any result other than SUCCESS fails the test.
            Assert.Equal(CSD200APICodes.SUCCESS, scanner.InitDevice(0));
            return scanner;
        }

        private static byte[] Template(TorraNor scanner, Func<int, int, int> finger)
        {
            Environment.SetEnvironmentVariable("CSD200_FINGER", Fingers.Write(Width, Height, finger));
            byte[] image = null, template = null;
            int width = 0, height = 0, nfiq = 0;
            // Any result of zero or above is accepted before the template is returned.
            Assert.True(scanner.captureFP(5000, ref image, ref width, ref height, ref nfiq, ref template) >= 0);
            return template;
        }

        [Fact]
        public void ShowErrorGivesCodeAndTextOrUnknown()
        {
            int code = (int)ENUM_BSP_ERROR_CODES.BSP_ERR_EXTRACT;
            // The text is the numeric code, a colon and the description, so BSP_ERR_EXTRACT reads
            // "-7: Error on feature extraction"; an unlisted code, or no code at all, gives the
            // fixed text.
            Assert.Equal(code + ": Error on feature extraction", new BioSDK710Exception(code).ShowError());
            Assert.Equal("Unknown error", new BioSDK710Exception(12345).ShowError());
            Assert.Equal("Unknown error", new BioSDK710Exception().ShowError());
        }

        [Fact]
        public void GetFingerBitmapKeepsPixelsInGreyPalette()
        {
            // The value (x + 8y) * 16 rises from 0 to 240 across both rows, so pixel (5, 1) is raw
            // index 13 with the value 208.
            byte[] raw = Fingers.Pixels(8, 2, (x, y) => (x + 8 * y) * 16);

            Bitmap bitmap = new TorraNor(null).GetFingerBitmap(raw, 8, 2);

            Assert.Equal(new Size(8, 2), bitmap.Size);
            Assert.Equal(PixelFormat.Format8bppIndexed, bitmap.PixelFormat);
            // Palette entry i is the grey (i, i, i), so GetPixel's red channel equals the raw byte
            // and shows that the rows keep their order.
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), bitmap.Palette.Entries[200].ToArgb());
            Assert.Equal(raw[13], bitmap.GetPixel(5, 1).R);
        }

        [Fact]
        public void ScannerIsConnected()
        {
            Assert.True(new TorraNor(null).isDeviceConnected());
        }

        [Fact]
        public void InitializeAndDeinitializeScanner()
        {
            TorraNor scanner = Scanner(null);
            Assert.True(scanner.isDeviceInitialized());

            // UnInitDevice returns 0, and afterwards the running state reads false.
            Assert.Equal(0, scanner.UnInitDevice());
            Assert.False(scanner.isDeviceInitialized());
        }

        [Fact]
        public void SerialNumberIsReadFromDevice()
        {
            Assert.Equal("CSD200-STANDIN-0001", Scanner(null).GetDeviceSerialNumber());
        }

        [Fact]
        public void CalibrateSensorAfterMessageBox()
        {
            TorraNor scanner = Scanner(null);
            // A WinForms timer ticks on this thread's message loop, which keeps running while the
            // modal box is shown, so after 200 ms the open forms are closed and the call can
            // return.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
            closer.Interval = 200;
            closer.Tick += (sender, e) =>
            {
                // OpenForms shrinks as forms close, so it is copied into a list before iterating.
                foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
                {
                    form.Close();
                }
            };
            closer.Start();

            Assert.Equal(0, scanner.calibrateSensor("Remove your finger."));
            closer.Stop();
        }

        [Fact]
        public void CaptureGivesImageTopRowFirstOrTimesOut()
        {
            TorraNor scanner = Scanner(Fingers.Write(Width, Height, (x, y) => y));
            byte[] image = null;
            int width = 0, height = 0;

            // Rows valued by y show that the image comes back top row first, although the native
            // buffer is bottom-up.
            Assert.Equal(0, scanner.captureFP(5000, ref image, ref width, ref height));
            Assert.Equal(Fingers.Pixels(Width, Height, (x, y) => y), image);
            Assert.Equal(Width, width);
            Assert.Equal(Height, height);

            Environment.SetEnvironmentVariable("CSD200_FINGER", "/nonexistent/finger.pgm");
            // With no file behind the path there is no finger, so the 300 timeout gives
            // ERROR_TIMEOUT and image is set back to null.
            Assert.Equal(CSD200APICodes.ERROR_TIMEOUT, scanner.captureFP(300, ref image, ref width, ref height));
            Assert.Null(image);
        }

        [Fact]
        public void CaptureGivesNfiqAndTemplateOrExtractionError()
        {
            TorraNor scanner = Scanner(Fingers.Write(Width, Height, Fingers.Horizontal));
            byte[] image = null, template = null;
            int width = 0, height = 0, nfiq = 0;

            Assert.Equal(0, scanner.captureFP(5000, ref image, ref width, ref height, ref nfiq, ref template));
            // The horizontal ridge pattern is graded NFIQ 1.
            Assert.Equal(1, nfiq);
            Assert.NotEmpty(template);

            Environment.SetEnvironmentVariable("CSD200_FINGER", Fingers.Write(Width, Height, Fingers.Blank));
            int result = scanner.captureFP(5000, ref image, ref width, ref height, ref nfiq, ref template);
            // Extraction failure comes back as the negative BSP_ERR_EXTRACT value, not as an
            // exception, and NFIQ is still reported as 5 for the blank image.
            Assert.Equal((int)ENUM_BSP_ERROR_CODES.BSP_ERR_EXTRACT, result);
            Assert.Equal(5, nfiq);
        }

        [Fact]
        public void BeginCaptureRaisesPreviewsAndOneResult()
        {
            TorraNor scanner = Scanner(Fingers.Write(Width, Height, Fingers.Vertical));
            List<bool> completes = new List<bool>();
            int status = -1, quality = 0;
            // Previews arrive with complete false and the single result with complete true; the
            // lock keeps the list consistent if the handler runs on another thread.
            scanner.CallHandler += (image, height, width, s, message, complete, iso, q, nfiq) =>
            {
                lock (completes)
                {
                    completes.Add(complete);
                    if (complete)
                    {
                        status = s;
                        quality = q;
                    }
                }
            };
            scanner.SetCaptureTimeout(5000);

            // The assertions follow directly, so all events must already have been raised when
            // BeginCapture returns.
            scanner.BeginCapture();

            Assert.Contains(false, completes);
            Assert.Single(completes, true);
            Assert.Equal(0, status);
            // Status 0 marks success, and quality 100 is reported for the vertical pattern.
            Assert.Equal(100, quality);
        }

        [Fact]
        public void CancelCaptureEndsWaitForFingerAsFailure()
        {
            TorraNor scanner = Scanner("/nonexistent/finger.pgm");
            Stopwatch watch = Stopwatch.StartNew();
            // After 500 ms another thread cancels, so the capture, allowed 20000, must end with a
            // negative result within 5000 ms and leave image null.
            new Thread(() =>
            {
                Thread.Sleep(500);
                scanner.cancelCapture();
            }).Start();
            byte[] image = null;
            int width = 0, height = 0;

            Assert.True(scanner.captureFP(20000, ref image, ref width, ref height) < 0);
            Assert.True(watch.ElapsedMilliseconds < 5000);
            Assert.Null(image);
        }

        [Fact]
        public void MatchTemplatesOfSameAndOtherFinger()
        {
            TorraNor scanner = Scanner(null);
            byte[] horizontal = Template(scanner, Fingers.Horizontal);

            // Two captures of the same pattern match, and perpendicular patterns do not.
            Assert.True(scanner.matchTemplates(horizontal, Template(scanner, Fingers.Horizontal)));
            Assert.False(scanner.matchTemplates(horizontal, Template(scanner, Fingers.Vertical)));
            // A null template gives false, while three bytes that form no valid template raise
            // BioSDK710Exception carrying BSP_ERR_MATCH.
            Assert.False(scanner.matchTemplates(horizontal, null));
            BioSDK710Exception error = Assert.Throws<BioSDK710Exception>(() => scanner.matchTemplates(horizontal, new byte[] { 1, 2, 3 }));
            Assert.Equal((int)ENUM_BSP_ERROR_CODES.BSP_ERR_MATCH, error.errorCode);
        }
    }
}
