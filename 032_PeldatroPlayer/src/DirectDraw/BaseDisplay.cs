using System;
using System.Drawing;
using VideoSource;

namespace Peldatro.DirectDraw
{
    /// <summary>
    /// Picture geometry shared by the displays and the players. A scale is window pixels per source
    /// pixel: with crop the picture covers the window (the larger axis ratio), without crop it fits
    /// inside it (the smaller one).
    /// </summary>
    public abstract class BaseDisplay
    {
        /// <summary>
        /// The scaled picture size, with X and Y the margins cut off each side: positive with crop,
        /// negative (the centring offsets) without. E.g. 640x480 in 800x400: crop gives
        /// (0, 100, 800, 600), no crop (-133, 0, 533, 400).
        /// </summary>
        public static Rectangle AdjustPictureSize(VideoResolution resolution, int width, int height, bool isImageCropEnabled)
        {
            SizeF scale = isImageCropEnabled
                ? CalculateBasePictureScale(resolution, width, height, ImageCrop.Crop)
                : CalculatePictureScaleWithoutCrop(resolution, width, height);
            int pictureWidth = (int)Math.Round(resolution.Width * scale.Width, MidpointRounding.AwayFromZero);
            int pictureHeight = (int)Math.Round(resolution.Height * scale.Height, MidpointRounding.AwayFromZero);
            return new Rectangle((pictureWidth - width) / 2, (pictureHeight - height) / 2, pictureWidth, pictureHeight);
        }

        public static Size CalculateBasePictureSize(VideoResolution resolution, int width, int height, bool isImageCropEnabled)
        {
            return AdjustPictureSize(resolution, width, height, isImageCropEnabled).Size;
        }

        public static SizeF CalculateBasePictureScale(VideoResolution resolution, int width, int height, ImageCrop imageMode)
        {
            if (imageMode != ImageCrop.Crop)
                return CalculatePictureScaleWithoutCrop(resolution, width, height);
            SizeF axes = CalculatePictureScaleInscribed(resolution, width, height);
            float scale = Math.Max(axes.Width, axes.Height);
            return new SizeF(scale, scale);
        }

        /// <summary>
        /// The whole picture inside the window with its aspect kept.
        /// </summary>
        public static SizeF CalculatePictureScaleWithoutCrop(VideoResolution resolution, int width, int height)
        {
            SizeF axes = CalculatePictureScaleInscribed(resolution, width, height);
            float scale = Math.Min(axes.Width, axes.Height);
            return new SizeF(scale, scale);
        }

        /// <summary>
        /// The whole picture stretched to the window, each axis on its own.
        /// </summary>
        public static SizeF CalculatePictureScaleInscribed(VideoResolution resolution, int width, int height)
        {
            return new SizeF((float)width / resolution.Width, (float)height / resolution.Height);
        }
    }
}
