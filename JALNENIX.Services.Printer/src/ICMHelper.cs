/*
 * Applies ICC colour correction to a GDI+ bitmap through the Windows colour management library
 * (mscms.dll) before it is printed. The public entry point resolves a bundled input profile and
 * checks that both profile files exist. It then hands the work to a private routine that opens the
 * two profiles and builds a single transform from input to printer. That routine rewrites the
 * locked pixel buffer through the transform and then closes the profiles and the transform. When a
 * file is missing, nothing is done and the bitmap is left unchanged.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.Extensions;

namespace JALNENIX.Services.Printer
{
    public class ICMHelper
    {
        #region DLLImport
        /// <summary>
        /// Returns a native profile handle for the described profile; the handle must later be
        /// passed to CloseColorProfile.
        /// </summary>
        [DllImport("mscms.dll", SetLastError = true)]
        public static extern IntPtr OpenColorProfile(ref tagPROFILE pProfile, uint AccessMode, uint ShareMode, uint CreateMode);

        /// <summary>
        /// The intents array is marshalled as 32-bit unsigned values, one for each profile in the
        /// chain.
        /// </summary>
        [DllImport("mscms.dll", SetLastError = true)]
        public static extern IntPtr CreateMultiProfileTransform(IntPtr[] profiles, uint numOfProfiles, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4)] uint[] intents, uint numOfIntents, uint flags, uint indexPreferredCMM);

        /// <summary>
        /// Source and destination may be the same buffer; the callback may be null when no progress
        /// reporting is wanted.
        /// </summary>
        [DllImport("mscms.dll", SetLastError = true)]
        public static extern bool TranslateBitmapBits(IntPtr pTransform, IntPtr inBuffer, BMFORMAT inFormat, uint width, uint height, uint stride, IntPtr outBuffer, BMFORMAT outFormat, uint outStride, ICMProgressProcCallback pfCallback, int CallBackParam);

        [DllImport("mscms.dll", SetLastError = true)]
        public static extern bool CloseColorProfile(IntPtr profile);

        [DllImport("mscms.dll", SetLastError = true)]
        public static extern bool DeleteColorTransform(IntPtr transform);
        #endregion

        #region CallBack
        /// <summary>
        /// Progress callback signature for TranslateBitmapBits; this class passes null, so it is
        /// never invoked here.
        /// </summary>
        public delegate bool ICMProgressProcCallback(uint ulMax, uint ulCurrent, int ulCallbackData);
        #endregion

        #region BMFORMAT
        /// <summary>
        /// Pixel layout codes understood by the colour management API. Only BM_xRGBQUADS and
        /// BM_RGBTRIPLETS are chosen by this class.
        /// </summary>
        public enum BMFORMAT
        {
            BM_x555RGB = 0x0000,
            BM_x555XYZ = 0x0101,
            BM_x555Yxy = 0x0102,
            BM_x555Lab = 0x0103,
            BM_x555G3CH = 0x0104,
            BM_RGBTRIPLETS = 0x0002,
            BM_BGRTRIPLETS = 0x0004,
            BM_XYZTRIPLETS = 0x0201,
            BM_YxyTRIPLETS = 0x0202,
            BM_LabTRIPLETS = 0x0203,
            BM_G3CHTRIPLETS = 0x0204,
            BM_5CHANNEL = 0x0205,
            BM_6CHANNEL = 0x0206,
            BM_7CHANNEL = 0x0207,
            BM_8CHANNEL = 0x0208,
            BM_GRAY = 0x0209,
            BM_xRGBQUADS = 0x0008,
            BM_xBGRQUADS = 0x0010,
            BM_xG3CHQUADS = 0x0304,
            BM_KYMCQUADS = 0x0305,
            BM_CMYKQUADS = 0x0020,
            BM_10b_RGB = 0x0009,
            BM_10b_XYZ = 0x0401,
            BM_10b_Yxy = 0x0402,
            BM_10b_Lab = 0x0403,
            BM_10b_G3CH = 0x0404,
            BM_NAMED_INDEX = 0x0405,
            BM_16b_RGB = 0x000A,
            BM_16b_XYZ = 0x0501,
            BM_16b_Yxy = 0x0502,
            BM_16b_Lab = 0x0503,
            BM_16b_G3CH = 0x0504,
            BM_16b_GRAY = 0x0505,
            BM_565RGB = 0x0001
        }
        #endregion

        #region structures
        //GDI+ does not provide an equivalent structure so one was defined.
        public struct tagPROFILE
        {
            /// <summary>
            /// Field order matches the native PROFILE layout, so the fields must not be reordered.
            /// </summary>
            public uint dwType;
            public String pProfileData;
            public uint cbDataSize;
        }
        #endregion

        //Apply icm on bitmap, and then can be printer
        public void ApplyIcm(ref Bitmap bitmap, String icmFile)
        {
            // The input profile path is resolved before the argument checks, but the profile is
            // only used when the printer profile exists too.
            String inputIcm = ResourceFileExt.GetResourceFilePath("./Res/ICM/input.icm");

            if (String.IsNullOrEmpty(icmFile)) { return; }
            // With no usable printer profile, the call returns quietly and the bitmap stays as it
            // was.
            if (!System.IO.File.Exists(icmFile)) { return; }

            if (System.IO.File.Exists(inputIcm))
            {
                ApplyIcms(ref bitmap, inputIcm, icmFile);
            }
            return;
        }

        private void ApplyIcms(ref Bitmap bitmap, String inputIcm, String outputIcm)
        {
            try
            {
                #region 1. LOAD Profiles
                IntPtr[] aProfile = new IntPtr[2];

                //get input
                tagPROFILE profileInput = new tagPROFILE();
                // Type 1 tells the API that pProfileData holds a file name rather than profile
                // bytes in memory.
                profileInput.dwType = 0x00000001;
                profileInput.pProfileData = inputIcm;
                // Size counts the characters plus a terminator, e.g. a 20-character path gives 21.
                profileInput.cbDataSize = (uint)(profileInput.pProfileData.Length + 1);

                // Opens the file read-only and shared for reading, requiring that it already
                // exist.
                aProfile[0] = OpenColorProfile(ref profileInput, 1, 1, 3);

                //get printer
                tagPROFILE profileOutput = new tagPROFILE();
                profileOutput.dwType = 0x00000001;
                profileOutput.pProfileData = outputIcm;
                profileOutput.cbDataSize = (uint)(profileOutput.pProfileData.Length + 1);
                aProfile[1] = OpenColorProfile(ref profileOutput, 1, 1, 3);
                #endregion

                #region 2. CreatTransportMultiProfile
                // Intent 0 (perceptual) is used for both profiles in the chain.
                uint[] aIntents = new uint[2];
                aIntents[0] = 0;
                aIntents[1] = 0;
                // The order of aProfile fixes the direction of the conversion, from the input
                // profile to the printer profile.
                IntPtr transform = CreateMultiProfileTransform(aProfile, 2, aIntents, 2, 0x00000003, 0);
                #endregion

                #region 3. Apply The Tran
                BitmapData bitmapData;
                // Locks the whole image in its own pixel format, so no format conversion happens
                // before translation.
                bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, bitmap.PixelFormat);

                // Source and destination share Scan0 and stride, so the pixels are overwritten in
                // place; a 32-bit pixel is read as a 4-byte quad whose top byte is not a colour, any
                // other as a 3-byte triplet.
                BMFORMAT format = Image.GetPixelFormatSize(bitmapData.PixelFormat) == 32 ? BMFORMAT.BM_xRGBQUADS : BMFORMAT.BM_RGBTRIPLETS;
                TranslateBitmapBits(transform, bitmapData.Scan0, format, (uint)bitmapData.Width, (uint)bitmapData.Height, (uint)bitmapData.Stride,
                    bitmapData.Scan0, format, (uint)bitmapData.Stride, null, 0);

                // Unlocking writes the translated pixels back into the same Bitmap object the
                // caller holds.
                bitmap.UnlockBits(bitmapData);
                #endregion

                #region 4. Release the the resource
                // Release happens only after UnlockBits, since the transform must stay valid while
                // the pixels are being translated.
                CloseColorProfile(aProfile[0]);
                CloseColorProfile(aProfile[1]);
                DeleteColorTransform(transform);
                #endregion
            }
            catch (Exception)
            {
            }
            return;
        }
    }
}
