using System.Drawing;
using System.Drawing.Imaging;
using Xunit;
using ZalriNor;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// TorraNor and BioSDK710Exception, as a host program calls them.
    /// </summary>
    public class ZalriNorTests
    {
        [Fact]
        public void ShowErrorGivesCodeAndTextOrUnknown()
        {
            int code = (int)ENUM_BSP_ERROR_CODES.BSP_ERR_EXTRACT;
            Assert.Equal(code + ": Error on feature extraction", new BioSDK710Exception(code).ShowError());
            Assert.Equal("Unknown error", new BioSDK710Exception(12345).ShowError());
            Assert.Equal("Unknown error", new BioSDK710Exception().ShowError());
        }

        [Fact]
        public void GetFingerBitmapKeepsPixelsInGreyPalette()
        {
            byte[] raw = new byte[8 * 2];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = (byte)(i * 16);
            }

            Bitmap bitmap = new TorraNor(null).GetFingerBitmap(raw, 8, 2);

            Assert.Equal(new Size(8, 2), bitmap.Size);
            Assert.Equal(PixelFormat.Format8bppIndexed, bitmap.PixelFormat);
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), bitmap.Palette.Entries[200].ToArgb());
            Assert.Equal(raw[13], bitmap.GetPixel(5, 1).R);
        }
    }
}
