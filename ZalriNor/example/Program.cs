/*
 * Starts the scanner at index 0, prints its serial, captures two fingerprints with a 10000 timeout
 * each and prints whether their templates match. The image, size and quality variables are shared
 * by both captures, so the printed NFIQ belongs to the second capture. A failed start exits with
 * 1, and a failed capture also uninitialises the scanner before exiting with 1.
 */
using System;
using ZalriNor;

namespace ZalriNorExample
{
    /// <summary>
    /// Starts the CSD200 scanner, captures the finger twice and matches the two ISO templates.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            TorraNor scanner = new TorraNor(null);
            int result = scanner.InitDevice(0);
            if (result != CSD200APICodes.SUCCESS)
            {
                Console.WriteLine("Initialisation failed: " + result);
                return 1;
            }
            Console.WriteLine("Serial: " + scanner.GetDeviceSerialNumber());

            byte[] image = null, first = null, second = null;
            int width = 0, height = 0, nfiq = 0;
            result = scanner.captureFP(10000, ref image, ref width, ref height, ref nfiq, ref first);
            // The second capture runs only if the first one returned SUCCESS.
            if (result == CSD200APICodes.SUCCESS)
            {
                result = scanner.captureFP(10000, ref image, ref width, ref height, ref nfiq, ref second);
            }
            if (result != CSD200APICodes.SUCCESS)
            {
                Console.WriteLine("Capture failed: " + result);
                scanner.UnInitDevice();
                return 1;
            }
            Console.WriteLine("NFIQ: " + nfiq);
            Console.WriteLine("Template size: " + first.Length);
            Console.WriteLine("Match: " + scanner.matchTemplates(first, second));

            scanner.UnInitDevice();
            return 0;
        }//End of Main()
    }
}
