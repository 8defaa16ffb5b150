using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ZalriNor
{
    /// <summary>
    /// Results of the BioSDK710 functions: 0 is success, every error is negative.
    /// </summary>
    public enum ENUM_BSP_ERROR_CODES
    {
        BSP_ERR_HANDLE = -1,
        BSP_ERR_PASSWORD = -2,
        BSP_ERR_LICENSE = -3,
        BSP_ERR_PARAM = -4,
        BSP_ERR_MEM = -5,
        BSP_ERR_SUPPORT = -6,
        BSP_ERR_EXTRACT = -7,
        BSP_ERR_MATCH = -8,
        BSP_ERR_FAIL = -9,
        BSP_WRN_BASE = -100,
        BSP_WRN_OUT_OF_MEMORY = -101,
        BSP_WRN_INVALID_INPUT = -102,
        BSP_WRN_INVALID_HANDLE = -103
    };

    /// <summary>
    /// NFIQ, ISO template extraction and matching of the BioSDK710 native library. Each
    /// StringBuilder receives the error text of a failed call.
    /// </summary>
    public class BioSdk710Wrapper
    {
        [DllImport("BioSDK710", EntryPoint = "ComputeNFIQ")]
        public static extern int ComputeNFIQ(ref int nfiq, ref float confidence, IntPtr image, int width, int height, int bitsPerPixel, int dpi);

        [DllImport("BioSDK710", EntryPoint = "InitExtract")]
        public static extern int InitExtract(string password, string license, int hContext, StringBuilder errorText);

        [DllImport("BioSDK710", EntryPoint = "MaxTemplateSize")]
        public static extern int MaxTemplateSize(ref int templateSize, StringBuilder errorText);

        /// <summary>
        /// The resolutions are in pixels per centimetre (197 for 500 dpi).
        /// </summary>
        [DllImport("BioSDK710", EntryPoint = "ExtractTemplate")]
        public static extern int ExtractTemplate(byte[] image, int height, int width, int resolutionX, int resolutionY, int fingerPosition,
                                                 byte[] template, ref int templateSize, StringBuilder errorText);

        [DllImport("BioSDK710", EntryPoint = "InitMatch")]
        public static extern int InitMatch(string password, string license, ref int hContext, StringBuilder errorText);

        [DllImport("BioSDK710", EntryPoint = "MatchTemplate")]
        public static extern int MatchTemplate(byte[] referenceTemplate, byte[] claimedTemplate, uint referenceSize, uint claimedSize,
                                               ref double score, StringBuilder errorText);
    }
}
