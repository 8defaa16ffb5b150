/*
 * Initialises the fingerprint manager with automatic device choice, lists each enumerated device,
 * opens the first one and prints its image geometry and brightness. It then captures two images
 * into one reused buffer and turns each into a template whose buffer has the maximum template
 * size. Finally it prints the matching score and the match decision at normal security. Each step
 * runs only while result still holds ERROR_NONE, so the first failing call skips what follows and
 * its code is printed before exiting with 1. The device is closed both on a failed capture and at
 * the end.
 */
using System;
using System.Text;
using SecuGen.FDxSDKPro.Windows;

namespace SecuGenExample
{
    /// <summary>
    /// Opens the first device, captures the finger twice and matches the two templates.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            SGFingerPrintManager manager = new SGFingerPrintManager();
            SGFPMDeviceList device = new SGFPMDeviceList();
            int result = manager.Init(SGFPMDeviceName.DEV_AUTO);
            if (result == (int)SGFPMError.ERROR_NONE)
            {
                result = manager.EnumerateDevice();
            }
            // The condition rechecks result, so a failed Init or EnumerateDevice skips the listing
            // entirely.
            for (int i = 0; result == (int)SGFPMError.ERROR_NONE && i < manager.NumberOfDevice; i++)
            {
                manager.GetEnumDeviceInfo(i, device);
                // The serial bytes are padded with NUL characters, so trailing zeros are trimmed
                // before printing.
                Console.WriteLine("Device " + i + ": " + device.DevName + ", id " + device.DevID + ", serial " + Encoding.ASCII.GetString(device.DevSN).TrimEnd('\0'));
            }
            if (result == (int)SGFPMError.ERROR_NONE)
            {
                // The shared device object still holds the last listed entry, so entry 0 is
                // fetched again before opening the first device.
                manager.GetEnumDeviceInfo(0, device);
                result = manager.OpenDevice(device.DevID);
            }
            if (result != (int)SGFPMError.ERROR_NONE)
            {
                Console.WriteLine("No device: " + (SGFPMError)result);
                return 1;
            }

            SGFPMDeviceInfoParam info = new SGFPMDeviceInfoParam();
            manager.GetDeviceInfo(info);
            Console.WriteLine("Image: " + info.ImageWidth + " x " + info.ImageHeight + " at " + info.ImageDPI + " dpi, brightness " + info.Brightness);

            int size = 0;
            manager.GetMaxTemplateSize(ref size);
            // One byte per pixel, so for example a 260 x 300 image needs 78000 bytes.
            byte[] image = new byte[info.ImageWidth * info.ImageHeight];
            byte[][] templates = { new byte[size], new byte[size] };
            for (int i = 0; i < templates.Length && result == (int)SGFPMError.ERROR_NONE; i++)
            {
                result = manager.GetImage(image);
                if (result == (int)SGFPMError.ERROR_NONE)
                {
                    result = manager.CreateTemplate(image, templates[i]);
                }
            }
            if (result != (int)SGFPMError.ERROR_NONE)
            {
                Console.WriteLine("Capture failed: " + (SGFPMError)result);
                manager.CloseDevice();
                return 1;
            }

            int score = 0;
            bool matched = false;
            manager.GetMatchingScore(templates[0], templates[1], ref score);
            manager.MatchTemplate(templates[0], templates[1], SGFPMSecurityLevel.NORMAL, ref matched);
            Console.WriteLine("Score: " + score);
            Console.WriteLine("Match: " + matched);

            manager.CloseDevice();
            return 0;
        }//End of Main()
    }
}
