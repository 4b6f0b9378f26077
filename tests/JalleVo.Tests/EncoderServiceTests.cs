using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace JalleVo.Tests
{
  public class EncoderServiceTests
  {
    /// <summary>
    /// Each call makes a new, empty folder, so no test sees another test's output files.
    /// </summary>
    static string OutputFolder()
    {
      string folder = Path.Combine(Path.GetTempPath(), "jallevo-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>
    /// Port 0 lets the system choose a free port. The listener is stopped so that the service can
    /// bind the same port.
    /// </summary>
    static int FreePort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    static Process StartService(int port, string folder, string parentPid = null)
    {
      string exe = Path.Combine(Path.GetDirectoryName(typeof(EncoderServiceTests).Assembly.Location), "JalleVo", "JalleVo.exe");
      // With no parentPid, the fourth argument formats as an empty string.
      var info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" {3}", exe, port, folder, parentPid)) { UseShellExecute = false };
      return Process.Start(info);
    }

    static HttpStatusCode Get(HttpClient client, string url)
    {
      // Retries while the service is still starting. A refused connection surfaces from Result as
      // an AggregateException. After 600 tries, 100 ms apart (about 60 s), the exception
      // propagates.
      for (int attempt = 0; ; attempt++)
      {
        try
        {
          return client.GetAsync(url).Result.StatusCode;
        }
        catch (AggregateException) when (attempt < 600)
        {
          Thread.Sleep(100);
        }
      }
    }

    static HttpStatusCode Create(HttpClient client, string prefix, params string[] fields)
    {
      // Each field is "name=value". Only the text between the first and second '=' is sent as the
      // value.
      var form = new FormUrlEncodedContent(fields.Select(f => f.Split('=')).Select(p => new KeyValuePair<string, string>(p[0], p[1])));
      return client.PostAsync(prefix + "api/Encoder/Create/", form).Result.StatusCode;
    }

    [Fact]
    public void ServiceAnswersStatusAndStopsOnShutdownRequest()
    {
      int port = FreePort();
      using (Process service = StartService(port, OutputFolder()))
      using (var client = new HttpClient())
      {
        string prefix = "http://localhost:" + port + "/api/Service/";
        Assert.Equal(HttpStatusCode.OK, Get(client, prefix + "GetRunningStatus/"));
        Assert.Equal(HttpStatusCode.OK, Get(client, prefix + "RequestShutdown/"));
        Assert.True(service.WaitForExit(10000));
      }
    }

    [Fact]
    public void ServiceExitsWhenItsParentDies()
    {
      using (Process parent = Process.Start(new ProcessStartInfo("sleep", "2") { UseShellExecute = false }))
      using (Process service = StartService(FreePort(), OutputFolder(), parent.Id.ToString()))
      {
        // The service must still be running after 1 s while its parent, "sleep 2", lives, and must
        // exit within 15 s once the parent ends.
        Assert.False(service.WaitForExit(1000));
        Assert.True(service.WaitForExit(15000));
      }
    }

    [Fact]
    public void RefusedCreatesAnswerBadRequestAndLeaveTheServiceUsable()
    {
      int port = FreePort();
      string folder = OutputFolder();
      using (Process service = StartService(port, folder))
      using (var client = new HttpClient())
      {
        string prefix = "http://localhost:" + port + "/";
        // This waits until the service answers, so that every POST below reaches a listening
        // service.
        Get(client, prefix + "api/Service/GetRunningStatus/");
        string[] size = { "Width=32", "Height=16", "Samplerate=8000", "Channels=1" };

        // Refused in turn: a rooted path, a path leading out of the folder, a missing Channels
        // field and a Width that is not a number.
        Assert.Equal(HttpStatusCode.BadRequest, Create(client, prefix, new[] { "Path=" + Path.Combine(folder, "a.avi") }.Concat(size).ToArray()));
        Assert.Equal(HttpStatusCode.BadRequest, Create(client, prefix, new[] { "Path=../a.avi" }.Concat(size).ToArray()));
        Assert.Equal(HttpStatusCode.BadRequest, Create(client, prefix, "Path=a.avi", "Width=32", "Height=16", "Samplerate=8000"));
        Assert.Equal(HttpStatusCode.BadRequest, Create(client, prefix, "Path=a.avi", "Width=wide", "Height=16", "Samplerate=8000", "Channels=1"));

        Assert.Equal(HttpStatusCode.OK, Create(client, prefix, new[] { "Path=a.avi" }.Concat(size).ToArray()));
        // A second Create is refused while the first file is still open.
        Assert.Equal(HttpStatusCode.BadRequest, Create(client, prefix, new[] { "Path=b.avi" }.Concat(size).ToArray()));

        Get(client, prefix + "api/Service/RequestShutdown/");
        service.WaitForExit(10000);
      }
    }
  }
}
