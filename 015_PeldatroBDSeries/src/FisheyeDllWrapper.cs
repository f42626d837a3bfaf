/*
 * Declares P/Invoke entry points into a native fisheye library, along with the rotation and
 * projection enums whose integer values fit its arguments. Fisheye_NewObj returns an int handle
 * that each later call takes as hd, and Fisheye_Free releases it. Fisheye_SetParameters receives
 * the view size, centre, diameter, focal length, projection, rotation and input header as plain
 * ints and a float. Fisheye_Dewarp writes into an output buffer given by pointer. The 360 variants
 * take managed byte arrays and have helpers that derive one output dimension from the other.
 */
using System;
using System.Runtime.InteropServices;
using Peldatro.AVIWrapper;
using System.Drawing;

namespace Peldatro.BDSeries
{
    static class GlobalMembersFisheyedll
    {
        /// <summary>
        /// Every import names this constant, so changing it retargets all of them together.
        /// </summary>
        public const string FishEyeDll = "FishEye.dll";
        
        /// <summary>
        /// SetLastError lets callers read the native error code through Marshal.GetLastWin32Error
        /// right after any of these calls fails.
        /// </summary>
        [DllImport(FishEyeDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int Fisheye_NewObj();
        
        [DllImport(FishEyeDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int Fisheye_Free(int hd);
        
        [DllImport(FishEyeDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int Fisheye_SetParameters(int hd, int view_w, int view_h, int cx, int cy, int diameter, float focalLength, int projection, int rotation, ref Avi.BITMAPINFOHEADER input_header);

        /// <summary>
        /// input_bmp and output are raw pointers, so both buffers must stay pinned or unmanaged for
        /// the whole call. out_imgW and out_imgH give the output size.
        /// </summary>
        [DllImport(FishEyeDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Int32 Fisheye_Dewarp(Int32 hd, Int32 pan, Int32 tilt, float zoom ,
            ref Avi.BITMAPINFOHEADER input_header, IntPtr input_bmp, ref Avi.BITMAPINFOHEADER output_header,
            IntPtr output, Int32 out_imgW, Int32 out_imgH);

        /// <summary>
        /// As C# requires for ref arguments, panPt and tiltPt must be assigned before the call; the
        /// native side writes the results back through them.
        /// </summary>
        [DllImport(FishEyeDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int Fisheye_GetPTFromOutImg(int hd, int x, int y, ref int panPt, ref int tiltPt);
        
        [DllImport(FishEyeDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int Fisheye_GetPTValue(int hd, int x, int y, ref int panPt, ref int tiltPt);

        /// <summary>
        /// The headers are passed as in Fisheye_Dewarp; the pixel buffers are byte arrays, pinned
        /// for the call.
        /// </summary>
        [DllImport(FishEyeDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int Fisheye_360_Standard(int hd, int alpha, int beta, int isClockwise, int inStart, int inEnd,
            ref Avi.BITMAPINFOHEADER input_header, byte[] input_bmp, ref Avi.BITMAPINFOHEADER output_header, byte[] output, int out_imgW, int out_imgH);

         /// <summary>
         /// Writes a width into out_imgWPt from the given out_imgH, beta and input range, while the
         /// Get_OutImgH import below works the other way.
         /// </summary>
         [DllImport(FishEyeDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int Fisheye_360_Standard_Get_OutImgW(int hd, int beta, int inStart, int inEnd, int out_imgH, ref int out_imgWPt);

        [DllImport(FishEyeDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int Fisheye_360_Standard_Get_OutImgH(int hd, int beta, int inStart, int inEnd, int out_imgW, ref int out_imgHPt);
    }

    /// <summary>
    /// Members count up from 0. Where one is passed as the int rotation or projection argument,
    /// reordering the members changes the number sent.
    /// </summary>
    public enum FISHEYE_ROTATION
    {
        FISHEYE_NORMAL,
        FISHEYE_FLIP,
        FISHEYE_MIRROR,
        FISHEYE_ROTATE,
        FISHEYE_CLOCKWISE,
        FISHEYE_COUNTERCLOCKWISE
    }
    public enum FISHEYE_PROJECTION
    {
        FISHEYE_EQUIDISTANT,
        FISHEYE_STEREOGRAPHIC
    }
}
