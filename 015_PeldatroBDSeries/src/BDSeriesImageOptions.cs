/*
 * Holds a BD series camera's image settings on top of the shared image options. Sharpness and
 * exposure compensation are stored here. Colour level is kept in the base saturation field, so
 * ColorLevel and Saturation read and write one value. Each setting has an Is...Supported flag, and
 * all of them start as true. Clone copies every value and flag into a new instance.
 */
using System;

namespace Peldatro.BDSeries
{
  [Serializable]
  public class BDSeriesImageOptions : VideoSource.ImageOptions
  {
    protected byte sharpness;
    protected byte colorLevel;
    protected byte expcomp;
    public bool IsContrastSupported
    { 
      get { return isContrastSupported; }
      set { isContrastSupported = value; }
    }
    public bool IsBrightnessSupported
    {
      get { return isBrightnessSupported; }
      set { isBrightnessSupported = value; }
    }
    public byte Sharpness
    {
      get
      {
        return sharpness;
      }
      set
      { 
        sharpness = value;
      }
    }
    public bool IsSharpnessSupported
    {
      get { return isSharpnessSupported; }
      set { isSharpnessSupported = value; }
    }
    /// <summary>
    /// ColorLevel is another name for the base saturation value: setting ColorLevel to 128 makes
    /// Saturation read 128 too.
    /// </summary>
    public byte ColorLevel
    {
      get
      {
        return saturation;
      }
      set
      {
        saturation = value;
      }
    }
    public bool IsColorLevelSupported
    {
      get { return isColorLevelSupported; }
      set { isColorLevelSupported = value; }
    }

    public byte Expcomp
    {
      get { return expcomp; }
      set { expcomp = value; }
    }

    public bool IsExpcompSupported
    {
      get { return isExpcompSupported; }
      set { isExpcompSupported = value; }
    }

    public bool IsHueSupported
    {
      get { return isHueSupported; }
      set { isHueSupported = value; }
    }

    /// <summary>
    /// The flags start as true, so a new instance reports every option as supported until a caller
    /// clears a flag.
    /// </summary>
    protected bool isContrastSupported = true;
    protected bool isBrightnessSupported = true;
    protected bool isSharpnessSupported = true;
    protected bool isColorLevelSupported = true;
    protected bool isExpcompSupported = true;
    protected bool isHueSupported = true;

    /// <summary>
    /// Пустой конструктор
    /// </summary>
    public BDSeriesImageOptions()
    {
    }

    /// <summary>
    /// The colour level is the saturation; hue is passed as zero here and callers set it afterwards if needed.
    /// </summary>
    public BDSeriesImageOptions(byte brightness, byte colorLevel, byte contrast, byte sharpness) : base(brightness, 0, 0, contrast)
    {
      this.saturation = colorLevel;
      this.sharpness = sharpness;
    }

    /// <summary>
    /// The object initializer runs after the constructor and overwrites the values passed to it.
    /// The copy therefore takes brightness, hue, contrast, saturation, sharpness, exposure
    /// compensation and all six flags from this instance.
    /// </summary>
    public override object Clone()
    {
      return new BDSeriesImageOptions(brightness, colorLevel, contrast, sharpness) 
      { 
        expcomp = this.expcomp, 
        Hue = this.Hue, 
        Brightness = this.Brightness,
        ColorLevel = this.ColorLevel, 
        Contrast = this.Contrast, 
        Saturation = this.Saturation,
        Sharpness = this.Sharpness,
        isExpcompSupported = this.isExpcompSupported,
        isColorLevelSupported = this.isColorLevelSupported,
        isSharpnessSupported = this.isSharpnessSupported,
        isBrightnessSupported = this.isBrightnessSupported,
        isContrastSupported = this.isContrastSupported,
        isHueSupported = this.isHueSupported
      };
    }
  }
}
