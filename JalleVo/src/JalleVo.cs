/*
 * Checks the command-line arguments, starts a self-hosted OWIN Web API on localhost and blocks
 * until a shutdown request arrives or the parent process exits. The arguments are a port, an
 * existing output folder that is kept in DestinationPath for the encoder, and an optional parent
 * PID. Startup maps URLs onto controller and action names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Web.Http;

using NLog;

using Microsoft.Owin.Hosting;
using Owin;

namespace JalleVo
{
  static class JalleVo_Main
  {
    static void Main(string[] args)
    {
      logger.Info("Service Started");

      // Two or three arguments are accepted. For example, "8080 C:\out 1234" also watches process
      // 1234, while "8080 C:\out" runs until RequestShutdown is called.
      if (args.Length < 2 || args.Length > 3)
      {
        logger.Info("Service Stopped: bad arguments");
        logger.Info("Usage: JalleVo port outputFolder [optional parent pid]");
        logger.Info("If parent pid is passed in, service will terminate when the parent process dies.");
        logger.Info("In the event that the parent pid is invalid by the time the service attempts to obtain a handle, the service will terminate straight away.");

        return;
      }

      int port;

      if (!Int32.TryParse(args[0], out port))
      {
        logger.Info("Service Stopped: bad arguments");
        logger.Info("Couldn't parse port number");

        return;
      }

      if (!Directory.Exists(args[1]))
      {
        logger.Info("Service Stopped: bad arguments");
        logger.Info("Output folder {0} doesn't exist", args[1]);

        return;
      }

      DestinationPath = args[1];

      // -1 means there is no parent to watch, so passing -1 explicitly also turns watching off.
      int parentPID = -1;

      if (args.Length == 3)
      {
        if (!Int32.TryParse(args[2], out parentPID))
        {
          logger.Info("Service Stopped: bad arguments");
          logger.Info("Couldn't parse parent PID");

          return;
        }
      }

      Process parentProcess = null;

      if (parentPID != -1)
      {
        try
        {
          parentProcess = Process.GetProcessById(parentPID);
        }
        catch (Exception e)
        {
          logger.Error("Could not obtain parent process for given PID. Terminating now");
          logger.Error(e.Message);

          return;
        }

        if (parentProcess == null)
        {
          logger.Error("Could not obtain parent process for given PID. Terminating now");

          return;
        }
      }

      string baseAddress = "http://localhost:" + port.ToString() + "/";

      logger.Info("Start OWIN host");

      // Leaving the using block disposes the host, which stops it from listening before the final
      // log lines.
      using (WebApp.Start<Startup>(baseAddress))
      {
        // Each pass sleeps 1 ms. When a parent is being watched, the loop then blocks for up to 1
        // s in WaitForExit, so a shutdown request is noticed within about a second.
        while (!OkToStop)
        {
          Thread.Sleep(1);

          if (parentProcess != null && parentProcess.WaitForExit(1000))
          {
            OkToStop = true;
            logger.Info("Parent process has exited - service will terminate");
          }
        }
      }

      logger.Info("Service closing...");
      Thread.Sleep(1);
      logger.Info("Service stopped normally");
    }

    /// <summary>
    /// Set either by ServiceController.RequestShutdown or by the parent-exit check in the loop.
    /// </summary>
    public static bool OkToStop = false;

    /// <summary>
    /// Set once before the host starts, so every controller request reads the same folder.
    /// </summary>
    public static string DestinationPath;

    private static Logger logger = LogManager.GetCurrentClassLogger();
  }

  class Startup
  {
    public void Configuration(IAppBuilder appBuilder)
    {
      logger.Info("Configuring Web API for self-host");

      HttpConfiguration httpConfig = new HttpConfiguration();

      // Convention-based routing.
      httpConfig.Routes.MapHttpRoute(
          name: "DefaultApi",
          routeTemplate: "api/{controller}/{action}/{path}",
          defaults: new { path = RouteParameter.Optional });

      appBuilder.UseWebApi(httpConfig);
    }

    private static Logger logger = LogManager.GetCurrentClassLogger();
  }
}
