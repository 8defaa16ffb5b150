using System;
using System.IO;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Fingers for the stand-in sensors: 8-bit grey PGM files in the temporary folder.
    /// </summary>
    internal static class Fingers
    {
        public static readonly Func<int, int, int> Horizontal = (x, y) => y % 8 < 4 ? 0 : 255;
        public static readonly Func<int, int, int> Vertical = (x, y) => x % 8 < 4 ? 0 : 255;
        public static readonly Func<int, int, int> Blank = (x, y) => 128;

        public static byte[] Pixels(int width, int height, Func<int, int, int> pixel)
        {
            byte[] pixels = new byte[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = (byte)pixel(i % width, i / width);
            }
            return pixels;
        }

        /// <summary>
        /// Writes the finger, top row first, and returns its path.
        /// </summary>
        public static string Write(int width, int height, Func<int, int, int> pixel)
        {
            string path = Path.GetTempFileName();
            using (FileStream file = File.Create(path))
            {
                byte[] header = Encoding.ASCII.GetBytes("P5 " + width + " " + height + " 255\n");
                file.Write(header, 0, header.Length);
                file.Write(Pixels(width, height, pixel), 0, width * height);
            }
            return path;
        }
    }
}
