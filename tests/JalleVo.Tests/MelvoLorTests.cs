using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace JalleVo.Tests
{
  public class MelvoLorTests
  {
    /// <summary>
    /// Returns ffprobe's standard output, trimmed. It is read to the end before WaitForExit, so a
    /// full pipe cannot stall the tool.
    /// </summary>
    static string Probe(string arguments)
    {
      var info = new ProcessStartInfo("ffprobe", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
      using (Process probe = Process.Start(info))
      {
        string output = probe.StandardOutput.ReadToEnd();
        probe.WaitForExit();
        return output.Trim();
      }
    }

    [Fact]
    public void FramesAndAudioSentThroughTheServiceEndInAVideoFile()
    {
      string folder = Path.Combine(Path.GetTempPath(), "melvolor-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      const int width = 320, height = 240;
      const long frameTicks = 400000; // 25 frames a second in 100 ns ticks

      var client = global::MelvoLor.MelvoLor.CreateServer(folder);
      Assert.True(client.Create("clip.avi", width, height, 8000, 1));

      var frame = new byte[width * height * 3];
      for (int i = 0; i < 4; i++)
      {
        // Every frame gets different bytes, so the encoder sees changing pictures.
        for (int p = 0; p < frame.Length; p++) frame[p] = (byte)(p * (i + 1));
        // Frames 0 to 3 go through the MMF path, frame 4 as a byte array and frame 5 as a bitmap:
        // six frames, matching the count checked below.
        Assert.True(client.EncodeVideoMMF(i * frameTicks, frame, width, height, 2));
      }
      Assert.True(client.EncodeVideo(4 * frameTicks, frame, width, height, 2));
      using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
      {
        long bytesSent;
        Assert.True(client.EncodeVideo(5 * frameTicks, bitmap, width, height, 2, out bytesSent));
        // A 320x240 24-bit bitmap sends 320 * 240 * 3 = 230400 bytes, the same as the byte-array
        // frames.
        Assert.Equal(frame.Length, bytesSent);
      }
      // Five audio blocks, time-stamped 2,000,000 ticks (0.2 s) apart.
      for (int block = 0; block < 5; block++)
        Assert.True(client.EncodeAudio(block * 2000000, 8000, 1, new byte[3200]));

      Assert.True(client.Close());

      string file = Path.Combine(folder, "clip.avi");
      Assert.Equal("6", Probe("-v error -select_streams v:0 -count_frames -show_entries stream=nb_read_frames -of csv=p=0 \"" + file + "\""));
      Assert.Equal("320,240", Probe("-v error -select_streams v:0 -show_entries stream=width,height -of csv=p=0 \"" + file + "\""));
      Assert.Equal("audio", Probe("-v error -select_streams a:0 -show_entries stream=codec_type -of csv=p=0 \"" + file + "\""));
    }

    [Fact]
    public void CreateAndCloseReportAFileTheEncoderCouldNotWrite()
    {
      string folder = Path.Combine(Path.GetTempPath(), "melvolor-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);

      var client = global::MelvoLor.MelvoLor.CreateServer(folder);
      // A subfolder that does not exist makes Create fail, and a later Create still succeeds.
      Assert.False(client.Create(Path.Combine("missing", "clip.avi"), 320, 240, 0, 0));
      Assert.True(client.Create("empty.avi", 320, 240, 0, 0));
      // Closing a file that received no frames reports failure and leaves no file behind.
      Assert.False(client.Close());
      Assert.False(File.Exists(Path.Combine(folder, "empty.avi")));
    }

    [Fact]
    public void HostedProcessKeepsEveryOutputLineOnceWaitReturns()
    {
      // HostedProcess is not public, so it is reached by reflection. The field and member names
      // here must match it exactly.
      Type type = typeof(global::MelvoLor.MelvoLor).Assembly.GetType("MelvoLor.HostedProcess");
      object hosted = Activator.CreateInstance(type);
      var info = (ProcessStartInfo)type.GetField("processStartInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hosted);
      info.FileName = "seq";
      info.Arguments = "1 20000";
      type.GetProperty("StoreAllOutput").SetValue(hosted, true);
      type.GetMethod("Start").Invoke(hosted, null);

      Assert.True((bool)type.GetMethod("Wait").Invoke(hosted, new object[] { 10000 }));
      // 20000 lines check that no output line arriving near the end is lost once Wait has
      // returned.
      string expected = string.Join(Environment.NewLine, Enumerable.Range(1, 20000)) + Environment.NewLine;
      Assert.Equal(expected, (string)type.GetProperty("Output").GetValue(hosted));
    }

    [Fact]
    public void BitmapsOfAnyLayoutArriveAsTheirPictureAndALargerFrameIsRefused()
    {
      string folder = Path.Combine(Path.GetTempPath(), "melvolor-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      const int width = 322, height = 240; // 966 bytes a row, padded to 968 in a 24-bit bitmap
      Color colour = Color.FromArgb(200, 40, 90);

      var client = global::MelvoLor.MelvoLor.CreateServer(folder);
      Assert.True(client.Create("bitmaps.avi", width, height, 0, 0));
      int frame = 0;
      // A 32-bit ARGB bitmap and a row-padded 24-bit bitmap must each send exactly width * height
      // * 3 bytes.
      foreach (PixelFormat format in new[] { PixelFormat.Format32bppArgb, PixelFormat.Format24bppRgb })
      {
        using (var bitmap = new Bitmap(width, height, format))
        {
          using (Graphics graphics = Graphics.FromImage(bitmap)) graphics.Clear(colour);
          long bytesSent;
          Assert.True(client.EncodeVideo(frame++ * 400000, bitmap, width, height, 2, out bytesSent));
          Assert.Equal(width * height * 3, bytesSent);
        }
      }
      // A frame larger than the size given to Create is refused with an exception and adds no
      // frame.
      Assert.Throws<ArgumentException>(() => client.EncodeVideoMMF(frame * 400000, new byte[width * height * 3 * 4], width * 2, height * 2, 2));
      Assert.True(client.Close());

      string raw = Path.Combine(folder, "bitmaps.rgb");
      using (Process decode = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -i \"" + Path.Combine(folder, "bitmaps.avi") + "\" -f rawvideo -pix_fmt rgb24 \"" + raw + "\"") { UseShellExecute = false }))
        decode.WaitForExit();
      byte[] pixels = File.ReadAllBytes(raw);
      // Only the two bitmap frames are in the file.
      Assert.Equal(2 * width * height * 3, pixels.Length);
      for (int p = 0; p < pixels.Length; p += 3)
      {
        // A tolerance of 12 on each channel allows for loss in encoding and colour conversion.
        Assert.InRange(pixels[p], colour.R - 12, colour.R + 12);
        Assert.InRange(pixels[p + 1], colour.G - 12, colour.G + 12);
        Assert.InRange(pixels[p + 2], colour.B - 12, colour.B + 12);
      }
    }
  }
}
