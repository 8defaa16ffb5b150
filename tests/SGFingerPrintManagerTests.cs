/*
 * Drives the fingerprint manager through its public calls and checks each returned code against
 * ERROR_NONE or a named error. Open initialises the manager, opens device 0, reads the device info
 * into the shared info field and points the SGFPLIB_FINGER environment variable at a PGM file of
 * that size, which the sensor then reports as the finger. Template and Merge size their output
 * buffers through the manager before filling them. xUnit creates a new class instance per test, so
 * manager and info start fresh, while the environment variable is process-wide and carries over
 * from one test to the next.
 */
using System;
using System.Text;
using SecuGen.FDxSDKPro.Windows;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SGFingerPrintManager, as a host program calls it, over the stand-in for sgfplib.
    /// </summary>
    public class SGFingerPrintManagerTests
    {
        /// <summary>
        /// Cast once so that each assertion compares ints, the type the manager calls here return.
        /// </summary>
        private const int NONE = (int)SGFPMError.ERROR_NONE;
        private readonly SGFingerPrintManager manager = new SGFingerPrintManager();
        /// <summary>
        /// Filled by Open and read by the tests for the sensor's width and height.
        /// </summary>
        private readonly SGFPMDeviceInfoParam info = new SGFPMDeviceInfoParam();

        /// <summary>
        /// Opens the device and puts the finger on its sensor (null: no finger).
        /// </summary>
        private void Open(Func<int, int, int> finger)
        {
            Assert.Equal(NONE, manager.Init(SGFPMDeviceName.DEV_AUTO));
            Assert.Equal(NONE, manager.OpenDevice(0));
            Assert.Equal(NONE, manager.GetDeviceInfo(info));
            // Setting the variable to null removes it; otherwise a new temporary PGM of exactly
            // info.ImageWidth by info.ImageHeight pixels is written and its path is stored.
            Environment.SetEnvironmentVariable("SGFPLIB_FINGER", finger == null ? null : Fingers.Write(info.ImageWidth, info.ImageHeight, finger));
        }

        private byte[] Template(SGFPMTemplateFormat format, Func<int, int, int> finger, SGFPMFingerPosition position)
        {
            int size = 0;
            // The format is set first so that GetMaxTemplateSize and CreateTemplate both work in
            // it; the returned buffer has the maximum size, not the extracted size.
            Assert.Equal(NONE, manager.SetTemplateFormat(format));
            Assert.Equal(NONE, manager.GetMaxTemplateSize(ref size));
            byte[] template = new byte[size];
            SGFPMFingerInfo fingerInfo = new SGFPMFingerInfo();
            fingerInfo.FingerNumber = position;
            // Pixels are generated in memory instead of captured, so the template does not depend
            // on the file in SGFPLIB_FINGER.
            Assert.Equal(NONE, manager.CreateTemplate(fingerInfo, Fingers.Pixels(info.ImageWidth, info.ImageHeight, finger), template));
            return template;
        }

        private byte[] Merge(byte[] template1, byte[] template2)
        {
            int size = 0;
            // The merged size is read first so that the output buffer can hold both templates.
            Assert.Equal(NONE, manager.GetTemplateSizeAfterMerge(template1, template2, ref size));
            byte[] merged = new byte[size];
            Assert.Equal(NONE, manager.MergeAnsiTemplate(template1, template2, merged));
            return merged;
        }

        [Fact]
        public void InitForDeviceOrImageSize()
        {
            Assert.Equal(NONE, manager.Init(SGFPMDeviceName.DEV_AUTO));
            // InitEx sets a 64 x 80 image at 500 dpi, so the 5120-byte image below becomes a
            // template without any device being opened.
            Assert.Equal(NONE, manager.InitEx(64, 80, 500));
            Assert.Equal(NONE, manager.CreateTemplate(Fingers.Pixels(64, 80, Fingers.Vertical), new byte[4096]));
        }

        [Fact]
        public void EnumerateDeviceListsStandInDevice()
        {
            SGFPMDeviceList device = new SGFPMDeviceList();

            // No Init precedes this call, so enumeration is shown to work on a fresh manager.
            Assert.Equal(NONE, manager.EnumerateDevice());

            Assert.Equal(1, manager.NumberOfDevice);
            Assert.Equal(NONE, manager.GetEnumDeviceInfo(0, device));
            Assert.Equal(SGFPMDeviceName.DEV_FDU05, device.DevName);
            Assert.Equal("SGFPLIB-STANDIN", Encoding.ASCII.GetString(device.DevSN).TrimEnd('\0'));
            // Index 1 lies past the single listed device and is rejected as an invalid parameter.
            Assert.Equal((int)SGFPMError.ERROR_INVALID_PARAM, manager.GetEnumDeviceInfo(1, device));
        }

        [Fact]
        public void OpenAndCloseDevice()
        {
            Open(null);

            Assert.Equal(NONE, manager.CloseDevice());
            // Once the device is closed, controls report ERROR_DEVICE_NOT_FOUND instead of
            // succeeding.
            Assert.Equal((int)SGFPMError.ERROR_DEVICE_NOT_FOUND, manager.SetLedOn(true));
        }

        [Fact]
        public void DeviceInfoShowsBrightness()
        {
            Open(null);
            // The value 70 must be read back unchanged through GetDeviceInfo.
            Assert.Equal(NONE, manager.SetBrightness(70));

            Assert.Equal(NONE, manager.GetDeviceInfo(info));

            Assert.Equal(70, info.Brightness);
            Assert.True(info.ImageWidth > 0 && info.ImageHeight > 0 && info.ImageDPI > 0);
            Assert.Equal("SGFPLIB-STANDIN", Encoding.ASCII.GetString(info.DeviceSN).TrimEnd('\0'));
        }

        [Fact]
        public void ControlsTakeValuesOnOpenDevice()
        {
            Open(null);

            Assert.Equal(NONE, manager.SetLedOn(true));
            Assert.Equal(NONE, manager.Configure(0));
            Assert.Equal(NONE, manager.SetAutoOnIRLedTouchOn(true, true));
            Assert.Equal(NONE, manager.EnableAutoOnEvent(true, 0));
        }

        [Fact]
        public void GetImageGivesFingerOrTimesOut()
        {
            // x ^ y varies across rows and columns, so a swapped or flipped image would fail the
            // comparison; the byte cast in Pixels keeps only the low 8 bits.
            Func<int, int, int> finger = (x, y) => x ^ y;
            Open(finger);
            byte[] image = new byte[info.ImageWidth * info.ImageHeight];

            Assert.Equal(NONE, manager.GetImage(image));
            Assert.Equal(Fingers.Pixels(info.ImageWidth, info.ImageHeight, finger), image);

            // A path with no file behind it makes GetImage time out instead of returning the
            // previous image.
            Environment.SetEnvironmentVariable("SGFPLIB_FINGER", "/nonexistent/finger.pgm");
            Assert.Equal((int)SGFPMError.ERROR_TIME_OUT, manager.GetImage(image));
        }

        [Fact]
        public void GetImageExWaitsForWantedQuality()
        {
            // Ridges of 100 and 140 give low contrast, so the measured quality is used as the
            // threshold instead of a fixed number.
            Func<int, int, int> faint = (x, y) => y % 8 < 4 ? 100 : 140;
            Open(faint);
            byte[] image = new byte[info.ImageWidth * info.ImageHeight];
            int quality = 0;
            Assert.Equal(NONE, manager.GetImageQuality(info.ImageWidth, info.ImageHeight, Fingers.Pixels(info.ImageWidth, info.ImageHeight, faint), ref quality));

            // Asking exactly the measured quality succeeds within 1000; one point more cannot be
            // reached by the same finger, so the 200 timeout expires.
            Assert.Equal(NONE, manager.GetImageEx(image, 1000, 0, quality));
            Assert.Equal((int)SGFPMError.ERROR_TIME_OUT, manager.GetImageEx(image, 200, 0, quality + 1));
        }

        [Fact]
        public void ImageQualityRanksRidgesAboveBlank()
        {
            int ridged = 0, blank = 0;

            Assert.Equal(NONE, manager.GetImageQuality(64, 64, Fingers.Pixels(64, 64, Fingers.Horizontal), ref ridged));
            Assert.Equal(NONE, manager.GetImageQuality(64, 64, Fingers.Pixels(64, 64, Fingers.Blank), ref blank));

            Assert.True(ridged > blank);
        }

        [Fact]
        public void CreateTemplateInEachFormatOrFailsOnBlank()
        {
            Open(null);
            int size = 0;

            // Each value of the format enum is tried, and the size read back from each template
            // must equal the maximum size used for its buffer.
            foreach (SGFPMTemplateFormat format in Enum.GetValues(typeof(SGFPMTemplateFormat)))
            {
                byte[] template = Template(format, Fingers.Vertical, SGFPMFingerPosition.FINGPOS_RI);
                Assert.Equal(NONE, manager.GetTemplateSize(template, ref size));
                Assert.Equal(template.Length, size);
            }
            // The buffer reuses size from the last pass of the loop; a uniform grey image has no
            // ridges, so extraction fails.
            Assert.Equal((int)SGFPMError.ERROR_EXTRACT_FAIL, manager.CreateTemplate(Fingers.Pixels(info.ImageWidth, info.ImageHeight, Fingers.Blank), new byte[size]));
        }

        [Fact]
        public void MatchTemplateOfSameAndOtherFinger()
        {
            Open(null);
            byte[] horizontal = Template(SGFPMTemplateFormat.SG400, Fingers.Horizontal, SGFPMFingerPosition.FINGPOS_RI);
            byte[] vertical = Template(SGFPMTemplateFormat.SG400, Fingers.Vertical, SGFPMFingerPosition.FINGPOS_RI);
            bool matched = false;
            int same = 0, other = 0;

            // The second template has finger position 0 instead of FINGPOS_RI and still matches
            // the same pattern even at HIGHEST security.
            Assert.Equal(NONE, manager.MatchTemplate(horizontal, Template(SGFPMTemplateFormat.SG400, Fingers.Horizontal, 0), SGFPMSecurityLevel.HIGHEST, ref matched));
            Assert.True(matched);
            // Even LOWEST security rejects perpendicular ridges.
            Assert.Equal(NONE, manager.MatchTemplate(horizontal, vertical, SGFPMSecurityLevel.LOWEST, ref matched));
            Assert.False(matched);
            Assert.Equal(NONE, manager.GetMatchingScore(horizontal, horizontal, ref same));
            Assert.Equal(NONE, manager.GetMatchingScore(horizontal, vertical, ref other));
            Assert.True(same > other);
        }

        [Fact]
        public void MatchMergedTemplatesBySample()
        {
            Open(null);
            // Merging keeps sample order: horizontal is sample 0 and vertical is sample 1, in the
            // ANSI and ISO merges alike.
            byte[] ansi = Merge(Template(SGFPMTemplateFormat.ANSI378, Fingers.Horizontal, 0), Template(SGFPMTemplateFormat.ANSI378, Fingers.Vertical, 0));
            byte[] iso1 = Template(SGFPMTemplateFormat.ISO19794, Fingers.Horizontal, 0);
            byte[] iso2 = Template(SGFPMTemplateFormat.ISO19794, Fingers.Vertical, 0);
            // The ISO output buffer is the sum of both lengths, not a size read from the manager.
            byte[] iso = new byte[iso1.Length + iso2.Length];
            Assert.Equal(NONE, manager.MergeIsoTemplate(iso1, iso2, iso));
            bool matched = false;
            int same = 0, different = 0;

            // Sample 1 against itself, vertical with vertical, matches.
            Assert.Equal(NONE, manager.MatchAnsiTemplate(ansi, 1, ansi, 1, SGFPMSecurityLevel.NORMAL, ref matched));
            Assert.True(matched);
            // Sample 1 against sample 0 compares vertical with horizontal and is rejected.
            Assert.Equal(NONE, manager.MatchIsoTemplate(iso, 1, iso, 0, SGFPMSecurityLevel.NORMAL, ref matched));
            Assert.False(matched);
            // Sample 0 of each format holds the horizontal pattern, so templates of different
            // formats match.
            Assert.Equal(NONE, manager.MatchTemplateEx(ansi, SGFPMTemplateFormat.ANSI378, 0, iso, SGFPMTemplateFormat.ISO19794, 0, SGFPMSecurityLevel.NORMAL, ref matched));
            Assert.True(matched);
            Assert.Equal(NONE, manager.GetMatchingScoreEx(ansi, SGFPMTemplateFormat.ANSI378, 1, iso, SGFPMTemplateFormat.ISO19794, 0, ref different));
            Assert.Equal(NONE, manager.GetIsoMatchingScore(iso, 1, iso, 1, ref same));
            Assert.True(same > different);
            // Index 2 is past the two merged samples and is rejected as an invalid parameter.
            Assert.Equal((int)SGFPMError.ERROR_INVALID_PARAM, manager.GetAnsiMatchingScore(ansi, 2, ansi, 0, ref same));
            // Declaring the ANSI template as ISO19794 gives ERROR_INVALID_TEMPLATE_TYPE.
            Assert.Equal((int)SGFPMError.ERROR_INVALID_TEMPLATE_TYPE, manager.MatchTemplateEx(ansi, SGFPMTemplateFormat.ISO19794, 0, iso, SGFPMTemplateFormat.ISO19794, 0, SGFPMSecurityLevel.NORMAL, ref matched));
        }

        [Fact]
        public void MergedTemplateInfoHoldsBothSamples()
        {
            Open(null);
            SGFPMANSITemplateInfo templateInfo = new SGFPMANSITemplateInfo();

            // Each sample keeps the finger position given when it was created, in merge order.
            byte[] merged = Merge(Template(SGFPMTemplateFormat.ANSI378, Fingers.Horizontal, SGFPMFingerPosition.FINGPOS_RT),
                                  Template(SGFPMTemplateFormat.ANSI378, Fingers.Vertical, SGFPMFingerPosition.FINGPOS_LI));

            Assert.Equal(NONE, manager.GetAnsiTemplateInfo(merged, templateInfo));
            Assert.Equal(2, templateInfo.TotalSamples);
            Assert.Equal(SGFPMFingerPosition.FINGPOS_RT, templateInfo.SampleInfo[0].FingerNumber);
            Assert.Equal(SGFPMFingerPosition.FINGPOS_LI, templateInfo.SampleInfo[1].FingerNumber);
        }

        [Fact]
        public void MinexVersionsAreGiven()
        {
            int extractor = 0, matcher = 0;

            // Both versions come back through ref parameters and only need to be positive.
            Assert.Equal(NONE, manager.GetMinexVersion(ref extractor, ref matcher));

            Assert.True(extractor > 0 && matcher > 0);
        }
    }
}
