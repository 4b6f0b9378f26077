/*
 * Gives the host process two GET actions. RequestShutdown sets the flag that Main's wait loop
 * polls, which stops the host. GetRunningStatus answers 200 with no body.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;

using NLog;

namespace JalleVo.Controllers
{
  public class ServiceController : ApiController
  {
    [HttpGet]
    public HttpResponseMessage RequestShutdown()
    {
      JalleVo_Main.OkToStop = true;

      return Request.CreateResponse(HttpStatusCode.OK);
    }

    [HttpGet]
    public HttpResponseMessage GetRunningStatus()
    {
      return Request.CreateResponse(HttpStatusCode.OK);
    }

    private static Logger logger = LogManager.GetCurrentClassLogger();
  }
}
