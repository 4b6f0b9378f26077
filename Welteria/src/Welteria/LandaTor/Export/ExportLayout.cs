using System.Drawing;
using Welteria.CCTVModel;
using Welteria.LandaTor.Export.Layouts;
using System.Drawing.Imaging;
using System.Runtime.Serialization;

namespace Welteria.LandaTor.Export
{
  [DataContract]
  [System.Reflection.Obfuscation(Feature = "rename", Exclude = true)]
  public class ExportLayout : IExportLayout
  {
    public ExportLayout(
      string name,
      string description,
      Size containerSize,
      RectangleF activeRegion,
      bool fixedSize = true, 
      bool showMetadata = true, 
      bool applyAspectRatioCorrection = true)
    {
      Name = name;
      Description = description;
      ContainerSize = containerSize;
      ActiveRegion = activeRegion;
      FixedSize = fixedSize;
      ShowMetadata = showMetadata;
      ApplyAspectRatioCorrection = applyAspectRatioCorrection;
    }

    [DataMember]
    public string Name
    {
      get; private set;
    }

    [DataMember]
    public string Description
    {
      get; private set;
    }

    /// <summary>
    /// Returns a new sample laid out for export. On the original-size path the input sample is
    /// released, so callers must not use it afterwards.
    /// </summary>
    public VideoSample Transform(VideoSample sample, int hourCorrection)
    {
      // Transform the sample, apply an optional daylight correction hour offset
      var time = sample.TimeStamp;
      // 36,000,000,000 ticks of 100 ns make one hour. A correction of 2 adds 72,000,000,000 to
      // both playback and display time. A correction of 0 keeps the original time.
      if (hourCorrection != 0)
        time = new SvSampleTime(
                    time.PlaybackTime + (hourCorrection * System.TimeSpan.TicksPerHour),
                    time.DisplayTime + (hourCorrection * System.TimeSpan.TicksPerHour),
                    time.DaylightOffset,
                    time.HasDaylightOffset,
                    time.TimezoneOffset,
                    time.HasTimeZoneOffset);

      // Are we using a fixed size layout, in which all cases are tiled within one image?
      if (FixedSize)
        return SubRegionHelper.
          Transform(sample, time, ContainerSize, ActiveRegion, ApplyAspectRatioCorrection, ShowMetadata);

      // No, we're using original size; transform to single image output
      // Compute the new size
      Size newSize = Size.Empty;
      // Aspect correction sizes the output from the scaled Image, otherwise from RawImage.
      // ShowMetadata adds TitlesHeight rows below the picture for captions.
      if (ApplyAspectRatioCorrection)
        newSize = new Size( sample.Image.Width, sample.Image.Height + (ShowMetadata ? SubRegionHelper.TitlesHeight : 0));
      else
        newSize = new Size(sample.RawImage.Width, sample.RawImage.Height + (ShowMetadata ? SubRegionHelper.TitlesHeight : 0));

      // The pixel format always comes from RawImage, even when the scaled Image is drawn.
      Bitmap newBitmap = new Bitmap(newSize.Width, newSize.Height, sample.RawImage.PixelFormat);
      var g = Graphics.FromImage(newBitmap);
      if (ApplyAspectRatioCorrection)
        g.DrawImage(sample.Image, new Point(0, 0));
      else
        g.DrawImageUnscaled(sample.RawImage, 0, 0);
      g.Dispose();

      // Create a new transformed variant
      VideoSampleDescription newDesc = new VideoSampleDescription(
        newSize.Width, newSize.Height, sample.Description.Planes,
        newSize.Width, newSize.Height, sample.Description.Format);

      // The source sample is released right after; its bitmap has already been drawn into
      // newBitmap.
      var newSample = new VideoSample(null, sample.Parent, newDesc, sample.TimeStamp, newBitmap);
      sample.Release();
      // If we are drawing the metadata, it is written into the rows added below the picture
      if (ShowMetadata)
        newSample = SubRegionHelper.WriteMetadata(newSample, time, false, System.Drawing.Rectangle.Empty);

      return newSample;
    }

    /// <summary>
    /// No longer used (see IExportLayout); a layout has no thumbnail.
    /// </summary>
    public Image Thumbnail
    {
      get { return null; }
    }

    [DataMember]
    public bool FixedSize
    {
      get; private set;
    }

    [DataMember]
    public bool ShowMetadata
    {
      get; private set;
    }

    [DataMember]
    public bool ApplyAspectRatioCorrection
    {
      get; private set;
    }

    [DataMember]
    public Size ContainerSize
    {
      get; private set;
    }

    [DataMember]
    public RectangleF ActiveRegion
    {
      get; private set;
    }
  }
}
