// Stand-in for the Owin and Microsoft.Owin.Hosting packages (not served here): WebApp.Start<T>(url)
// runs T.Configuration(IAppBuilder) and serves the Web API it is given on an HttpListener, handing
// each request to Web API's HttpServer.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;

namespace Owin
{
  public interface IAppBuilder
  {
    HttpConfiguration Configuration { get; set; }
  }

  public static class WebApiAppBuilderExtensions
  {
    public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
    {
      app.Configuration = configuration;
      return app;
    }
  }
}

namespace Microsoft.Owin.Hosting
{
  public static class WebApp
  {
    public static IDisposable Start<TStartup>(string url) where TStartup : new()
    {
      var host = new ListenerHost();
      typeof(TStartup).GetMethod("Configuration").Invoke(new TStartup(), new object[] { host });
      host.Start(url);
      return host;
    }

    private class ListenerHost : global::Owin.IAppBuilder, IDisposable
    {
      public HttpConfiguration Configuration { get; set; }

      private HttpListener listener = new HttpListener();
      private HttpMessageInvoker invoker;

      public void Start(string url)
      {
        invoker = new HttpMessageInvoker(new HttpServer(Configuration ?? new HttpConfiguration()));
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(Listen) { IsBackground = true }.Start();
      }

      private void Listen()
      {
        while (listener.IsListening)
        {
          HttpListenerContext context;
          try
          {
            context = listener.GetContext();
          }
          catch (Exception)
          {
            return;
          }
          ThreadPool.QueueUserWorkItem(_ => Serve(context));
        }
      }

      private void Serve(HttpListenerContext context)
      {
        try
        {
          var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
          var body = new MemoryStream();
          context.Request.InputStream.CopyTo(body);
          body.Position = 0;
          request.Content = new StreamContent(body);
          foreach (string name in context.Request.Headers)
          {
            string[] values = context.Request.Headers.GetValues(name);
            if (!request.Headers.TryAddWithoutValidation(name, values))
              request.Content.Headers.TryAddWithoutValidation(name, values);
          }

          using (HttpResponseMessage response = invoker.SendAsync(request, CancellationToken.None).Result)
          {
            context.Response.StatusCode = (int)response.StatusCode;
            byte[] content = response.Content == null ? new byte[0] : response.Content.ReadAsByteArrayAsync().Result;
            if (response.Content != null && response.Content.Headers.ContentType != null)
              context.Response.ContentType = response.Content.Headers.ContentType.ToString();
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
          }
        }
        catch (Exception e)
        {
          context.Response.StatusCode = 500;
          Console.Error.WriteLine(e);
        }
        finally
        {
          context.Response.Close();
        }
      }

      public void Dispose()
      {
        listener.Close();
        invoker.Dispose();
      }
    }
  }
}
