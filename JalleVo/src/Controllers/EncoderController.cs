/*
 * Runs one encoding session per process over HTTP, with all state kept in static fields that every
 * request shares. Create checks a relative output path that must stay inside the destination
 * folder, reads four numeric settings, builds the encoder wrapper and then records the path. A
 * non-null path marks an open session. EncodeVideoMMF, EncodeVideo and EncodeAudio refuse work
 * until that point; each parses frame metadata and hands the wrapper a pointer or a stream. Close
 * finishes the wrapper, releases the memory-mapped file and clears the path so that Create can run
 * again.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;

using NLog;

namespace JalleVo.Controllers
{
  /// <summary>
  /// Web API builds a fresh controller for each request, so nothing survives between calls except
  /// the static fields at the end of the class.
  /// </summary>
  public class EncoderController : ApiController
  {
    public EncoderController()
    {
    }

    [HttpPost]
    public HttpResponseMessage Create()
    {
      logger.Debug("/Encoder/Create");

      // .Result blocks the request thread until the whole form body has been read. The body is
      // read before the session check, so even a refused call consumes it.
      var formData = Request.Content.ReadAsFormDataAsync().Result;

      // A non-null _path means a session is already open. A second Create is refused rather than
      // replacing the running wrapper.
      if (_path != null)
      {
        logger.Debug("/Encoder/Create BadRequest: Call close first");
        logger.Debug("/Encoder/Create    _path = {0}", _path);

        return Request.CreateResponse(HttpStatusCode.BadRequest, "call Close first");
      }

      // _path is set only once every check has passed, so a refused Create leaves no session open.
      string path = formData["Path"];

      logger.Debug("/Encoder/Create Create with path {0}", path);

      // A rooted path would make the combination below ignore the output folder, so only
      // relative paths are accepted.
      if (path == null || Path.IsPathRooted(path))
      {
        string msg = "/Encoder/Create BadRequest: Path must be relative";
        logger.Debug(msg);

        return Request.CreateResponse(HttpStatusCode.BadRequest, msg);
      }

      // This catches relative paths that climb out of the folder. For example, "..\x.mp4" passes
      // the rooted check above but resolves to the parent of the output folder, so it is refused
      // here.
      if (!IsInsideDestination(Path.Combine(JalleVo_Main.DestinationPath, path)))
      {
        string msg = "/Encoder/Create BadRequest: Path must stay inside the output folder";
        logger.Debug(msg);

        return Request.CreateResponse(HttpStatusCode.BadRequest, msg);
      }

      // Presence is checked before parsing so that an absent field gets its own message instead of
      // a parse error.
      string sWidth = formData["Width"],
             sHeight = formData["Height"],
             sSamplerate = formData["Samplerate"],
             sChannels = formData["Channels"];

      logger.Debug("/Encoder/Create Create with Width:{0}, Height:{1}, Samplerate:{2}, Channels:{3}",
                   sWidth, sHeight, sSamplerate, sChannels);

      if (sWidth == null || sHeight == null || sSamplerate == null || sChannels == null)
      {
        logger.Debug("/Encoder/Create BadRequest: Missing form value. Height, Width, Samplerate, Channels are all required, even if zero.");

        return Request.CreateResponse(HttpStatusCode.BadRequest, "Missing form value. Height, Width, Samplerate, Channels are all required, even if zero.");
      }

      int width, height, samplerate, channels;

      // Int32.Parse throws on text such as "1920.0" or on values outside the int range such as
      // "3000000000". Either case lands in the catch and returns 400 with the exception message.
      try
      {
        width = Int32.Parse(sWidth);
        height = Int32.Parse(sHeight);
        samplerate = Int32.Parse(sSamplerate);
        channels = Int32.Parse(sChannels);
      }
      catch (Exception e)
      {
        logger.Debug("/Encoder/Create Failed to parse one of the form values");
        logger.Debug(e.ToString());

        return Request.CreateResponse(HttpStatusCode.BadRequest, "Failed to parse one of the form values: " + e.Message);
      }

      logger.Debug("/Encoder/Create Create EncoderWrapper");

      // Each Create that passes the checks replaces whatever wrapper the static field held before.
      encoderWrapper = new WelteriaEncoderWrapper();

      logger.Debug("/Encoder/Create Initialise EncoderWrapper");

      // A failed native Create (such as an output file that cannot be opened) opens no session.
      int result = encoderWrapper.Create(Path.Combine(JalleVo_Main.DestinationPath, path), width, height, samplerate, channels);
      if (result != 0)
      {
        logger.Debug("/Encoder/Create InternalServerError: EncoderWrapper.Create returned {0}", result);

        return Request.CreateResponse(HttpStatusCode.InternalServerError, result);
      }
      // Only the relative path is stored, and other actions read it solely to test for null.
      _path = path;

      logger.Debug("/Encoder/Create Send OK response");

      return Request.CreateResponse(HttpStatusCode.OK, "hello");
    }

    /// <summary>
    /// Both paths are resolved with GetFullPath, which collapses ".." segments, and then compared
    /// by prefix without regard to case. The base always gets exactly one trailing separator, so a
    /// sibling folder does not match. For example, "C:\out2\a" does not start with "C:\out\". Any
    /// exception while resolving, such as invalid characters, counts as outside.
    /// </summary>
    private static bool IsInsideDestination(string candidate)
    {
      try
      {
        string baseFull = Path.GetFullPath(JalleVo_Main.DestinationPath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
        string targetFull = Path.GetFullPath(candidate);

        return targetFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
      }
      catch (Exception e)
      {
        logger.Debug(e.ToString());

        return false;
      }
    }

    /// <summary>
    /// Returns the raw value, which may be null or empty, after logging a warning. Callers depend
    /// on the Parse that follows to throw and reject it. A null collection or an empty field name
    /// throws ArgumentException, which EncodeVideoMMF's catch also turns into a 400.
    /// </summary>
    private string GetFromForm(NameValueCollection formData, string fieldName)
    {
      if (formData == null) throw new ArgumentException("GetFromForm requires formData", "formData");
      if (String.IsNullOrEmpty(fieldName)) throw new ArgumentException("GetFromForm requires fieldName", "fieldName");

      var val = formData[fieldName];

      if (String.IsNullOrEmpty(val)) logger.Warn("BadRequest: GetFromForm(..., \"{0}\") == null or empty", fieldName);

      return val;
    }

    /// <summary>
    /// Writes one "key: value" line per field. It is used only to log the whole form after a parse
    /// failure.
    /// </summary>
    private string PrintFormData(NameValueCollection formData)
    {
      var builder = new StringBuilder();

      foreach(var key in formData.AllKeys)
      {
        var val = formData[key];

        builder.AppendLine(string.Format("{0}: {1}", key, val));
      }

      return builder.ToString();
    }

    /// <summary>
    /// Frame bytes are read in place from a memory-mapped file shared with the client, and the
    /// request carries only metadata and the map's name. The unsafe context is needed to take a raw
    /// pointer into the view.
    /// </summary>
    [HttpPost]
    unsafe public HttpResponseMessage EncodeVideoMMF()
    {
      logger.Debug("/Encoder/EncodeVideoMMF Handling EncodeVideoInMMF");

      if (_path == null)
      {
        logger.Debug("/Encoder/EncodeVideoMMF BadRequest: call create first");

        return Request.CreateResponse(HttpStatusCode.BadRequest, "call Create first");
      }

      byte* bptr = null;
      long timestamp = 0;
      Int32 size = 0;
      string mmfName = null;
      int width = 0, height = 0, format = 0;

      var formData = Request.Content.ReadAsFormDataAsync().Result;

      try
      {
        timestamp = Int64.Parse(GetFromForm(formData, "Timestamp"));
        // DataSize sets both the length of the view mapped below and the byte count handed to the
        // encoder.
        size = Int32.Parse(GetFromForm(formData, "DataSize"));
        mmfName = GetFromForm(formData, "MMFName");
        width = Int32.Parse(GetFromForm(formData, "Width"));
        height = Int32.Parse(GetFromForm(formData, "Height"));
        format = Int32.Parse(GetFromForm(formData, "Format"));
      }
      catch (Exception e)
      {
        logger.Debug("/Encoder/EncodeVideoMMF BadRequest: Bad form in Request");
        logger.Debug(e.ToString());
        logger.Debug(PrintFormData(formData));

        return Request.CreateResponse(HttpStatusCode.BadRequest, "Bad form in Request" + Environment.NewLine + e.Message);
      }

      // The map is opened on the first frame of a session and kept in the static field. Later
      // frames reuse it, and the MMFName they send is not used to reopen anything until Close
      // disposes the map.
      if (memoryMappedFile == null)
      {
        try
        {
          // The client backs the map with a file of this name in the temporary folder, which
          // both processes can open.
          memoryMappedFile = MemoryMappedFile.CreateFromFile(Path.Combine(Path.GetTempPath(), mmfName), FileMode.Open, null, 0, MemoryMappedFileAccess.Read);
        }
        catch (Exception e)
        {
          logger.Debug("/Encoder/EncodeVideoMMF BadRequest: Could not open memory mapped file");
          logger.Debug(e.ToString());

          return Request.CreateResponse(HttpStatusCode.BadRequest, "Could not open memory mapped file");
        }
      }

      if (memoryMappedFile == null)
      {
        logger.Debug("/Encoder/EncodeVideoMMF BadRequest: Could not open memory mapped file");

        return Request.CreateResponse(HttpStatusCode.BadRequest, "Could not open memory mapped file");
      }
      
      MemoryMappedViewAccessor mmva = null;

      try
      {
        // The view starts at offset 0 and spans size bytes. A size larger than the backing file
        // throws and returns 400. A DataSize of 0 maps up to the end of the file, yet 0 is still
        // passed to the encoder as the size.
        mmva = memoryMappedFile.CreateViewAccessor(0, size, MemoryMappedFileAccess.Read);

        // AcquirePointer raises the handle's reference count, so it must be balanced by
        // ReleasePointer before the view is disposed.
        mmva.SafeMemoryMappedViewHandle.AcquirePointer(ref bptr);
      }
      catch (Exception e)
      {
        logger.Debug("/Encoder/EncodeVideoMMF BadRequest: Could not create view accessor");
        logger.Debug(e.Message);

        return Request.CreateResponse(HttpStatusCode.BadRequest, "Could not create view accessor");
      }

      IntPtr newMmfPtr = (IntPtr)bptr;

      if (newMmfPtr != IntPtr.Zero)
      {
        try
        {
          // The pointer is valid only while the view is held. For that reason the release and
          // dispose run after the encoder returns, on both the failure and the success branch.
          if (!encoderWrapper.EncodeVideoFrame(timestamp, newMmfPtr, size, width, height, format))
          {
            if (mmva != null)
            {
              mmva.SafeMemoryMappedViewHandle.ReleasePointer();
              mmva.Dispose();
            }

            logger.Debug("/Encoder/EncodeVideoMMF InternalServerError: Frame was not compressed");

            return Request.CreateResponse(HttpStatusCode.InternalServerError, "Frame was not compressed");
          }

          if (mmva != null)
          {
            mmva.SafeMemoryMappedViewHandle.ReleasePointer();
            mmva.Dispose();
          }
        }
        catch (Exception e)
        {
          logger.Debug("/Encoder/EncodeVideoMMF InternalServerError: Frame was not compressed");
          logger.Debug(e.Message);

          return Request.CreateResponse(HttpStatusCode.InternalServerError, "Frame was not compressed");
        }

        logger.Trace("/Encoder/EncodeVideoMMF OK: Frame was compressed");

        return Request.CreateResponse(HttpStatusCode.OK, "size=???");
      }
      else
      {
        logger.Debug("/Encoder/EncodeVideoMMF BadRequest: Invalid mmf pointer");

        return Request.CreateResponse(HttpStatusCode.BadRequest, "Invalid mmf pointer");
      }
    }

    /// <summary>
    /// Works like EncodeVideoMMF, but the frame bytes arrive in a multipart body. A part holding
    /// URL-encoded form data carries the metadata, and any other part is taken as the frame stream.
    /// </summary>
    [HttpPost]
    public HttpResponseMessage EncodeVideo()
    {
      logger.Debug("/Encoder/EncodeVideo Handling EncodeVideo");

      if (_path == null)
      {
        logger.Debug("/Encoder/EncodeVideo BadRequest: call create first");

        return Request.CreateResponse(HttpStatusCode.BadRequest, "call Create first");
      }

      var provider = Request.Content.ReadAsMultipartAsync().Result;
      Stream stream = null;
      long timestamp = 0;
      int width = 0, height = 0, format = 0;

      // Every part is scanned. With several stream parts the last one wins, and with several form
      // parts the last parsed values win. If no form part is present, timestamp, width, height and
      // format stay 0 and are still passed to the encoder.
      foreach(var item in provider.Contents)
      {
        if (item.IsFormData())
        {
          var formData = item.ReadAsFormDataAsync().Result;

          try
          {
            timestamp = Int64.Parse(formData["Timestamp"]);
            width = Int32.Parse(formData["Width"]);
            height = Int32.Parse(formData["Height"]);
            format = Int32.Parse(formData["Format"]);
          }
          catch (Exception e)
          {
            logger.Debug("/Encoder/EncodeVideo BadRequest: Bad form in Request");
            logger.Debug(e.Message);

            return Request.CreateResponse(HttpStatusCode.BadRequest, "Bad form in Request" + Environment.NewLine + e.Message);
          }
        }
        else
        {
          // The stream stays open after the loop and is disposed on each exit path below once the
          // encoder has used it.
          stream = item.ReadAsStreamAsync().Result;
        }
      }

      if (stream != null)
      {
        // Each exit below forces a full garbage collection and disposes the stream before
        // responding, whether the encoder returned false, threw or succeeded.
        try
        {
          if (!encoderWrapper.EncodeVideoFrame(timestamp, stream, width, height, format))
          {
            GC.Collect();
            stream.Dispose();

            logger.Debug("/Encoder/EncodeVideo InternalServerError: Frame was not compressed");

            return Request.CreateResponse(HttpStatusCode.InternalServerError, "Frame was not compressed");
          }
        }
        catch (Exception e)
        {
          GC.Collect();
          stream.Dispose();

          logger.Debug("/Encoder/EncodeVideo InternalServerError: Frame was not compressed");
          logger.Debug(e.Message);

          return Request.CreateResponse(HttpStatusCode.InternalServerError, "Frame was not compressed");
        }

        GC.Collect();
        stream.Dispose();

        logger.Trace("OK: Frame was compressed");

        return Request.CreateResponse(HttpStatusCode.OK, "size=???");
      }
      else
      {
        GC.Collect();

        logger.Debug("/Encoder/EncodeVideo BadRequest: no stream in request");

        return Request.CreateResponse(HttpStatusCode.BadRequest, "Could not get stream from Request");
      }
    }

    /// <summary>
    /// Mirrors EncodeVideo for audio frames, reading timestamp, sample rate and channel count from
    /// the form part and passing the other part's stream to the wrapper.
    /// </summary>
    [HttpPost]
    public HttpResponseMessage EncodeAudio()
    {
      logger.Debug("/Encoder/EncodeAudio Handling EncodeAudio");

      if (_path == null)
      {
        logger.Debug("/Encoder/EncodeAudio BadRequest: call create first");

        return Request.CreateResponse(HttpStatusCode.BadRequest, "call Create first");
      }

      var provider = Request.Content.ReadAsMultipartAsync().Result;
      Stream stream = null;
      long timestamp = 0;
      int channels = 0, samplerate = 0;

      foreach (var item in provider.Contents)
      {
        if (item.IsFormData())
        {
          var formData = item.ReadAsFormDataAsync().Result;

          try
          {
            timestamp = Int64.Parse(formData["Timestamp"]);
            samplerate = Int32.Parse(formData["Samplerate"]);
            channels = Int32.Parse(formData["Channels"]);
          }
          catch (Exception)
          {
            logger.Debug("/Encoder/EncodeAudio BadRequest: bad form in request");

            return Request.CreateResponse(HttpStatusCode.BadRequest, "Bad form in Request");
          }
        }
        else
        {
          stream = item.ReadAsStreamAsync().Result;
        }
      }

      if (stream != null)
      {
        try
        {
          if (!encoderWrapper.EncodeAudioFrame(timestamp, stream, samplerate, channels))
          {
            GC.Collect();
            stream.Dispose();

            logger.Debug("/Encoder/EncodeAudio InternalServerError: Frame was not compressed");

            return Request.CreateResponse(HttpStatusCode.InternalServerError, "Frame was not compressed");
          }
        }
        catch (Exception e)
        {
          GC.Collect();
          stream.Dispose();

          logger.Debug("/Encoder/EncodeAudio InternalServerError: Frame was not compressed");
          logger.Debug(e.Message);

          return Request.CreateResponse(HttpStatusCode.InternalServerError, "Frame was not compressed");
        }

        GC.Collect();
        stream.Dispose();

        logger.Trace("OK: Frame was compressed");

        return Request.CreateResponse(HttpStatusCode.OK, "size=???");
      }
      else
      {
        GC.Collect();

        logger.Debug("/Encoder/EncodeAudio BadRequest: no stream in request");

        return Request.CreateResponse(HttpStatusCode.BadRequest, "Could not get stream from Request");
      }
    }

    /// <summary>
    /// Served as GET. A nonzero result from the wrapper still tears the session down; it only
    /// changes the status to 500, with the code as the body.
    /// </summary>
    [HttpGet]
    public HttpResponseMessage Close()
    {
      logger.Debug("/Encoder/Close");

      if (_path == null)
      {
        return Request.CreateResponse(HttpStatusCode.BadRequest, "call Create first");
      }

      // Finishes the file and ends the session, so a new Create is accepted.
      int result = encoderWrapper.Close();

      // Disposing and nulling the map lets the first frame of the next session open a map under
      // the name it sends.
      if (memoryMappedFile != null)
      {
        memoryMappedFile.Dispose();
        memoryMappedFile = null;
      }

      _path = null;

      return Request.CreateResponse(result == 0 ? HttpStatusCode.OK : HttpStatusCode.InternalServerError, result);
    }

    // Statics

    private static Logger logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Set by Create and used by the three encode actions and by Close.
    /// </summary>
    private static WelteriaEncoderWrapper encoderWrapper;
    /// <summary>
    /// Non-null from a successful Create until Close. Every action tests this value to decide
    /// whether a session is open.
    /// </summary>
    private static string _path;
    /// <summary>
    /// Opened on demand by EncodeVideoMMF and shared by later frames; Close disposes it.
    /// </summary>
    private static MemoryMappedFile memoryMappedFile;
  }
}
