// Stand-in for the FogBugz BugzScout client library (FogBugz.BugReport), which posts a crash or
// load-failure report to a FogBugz server. Here it posts the same fields as an HTML form to the URL
// given and hands back the server's answer.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace FogBugz
{
    public static class BugReport
    {
        /// <summary>
        /// Posts one report and returns the text the server answers with. A server that cannot be
        /// reached or refuses the report throws a WebException.
        /// </summary>
        public static string Submit(string url, string userName, string project, string area, string email,
            bool forceNewBug, string defaultMessage, string description, string extraInformation)
        {
            NameValueCollection fields = new NameValueCollection();
            fields["ScoutUserName"] = userName;
            fields["ScoutProject"] = project;
            fields["ScoutArea"] = area;
            fields["Email"] = email;
            fields["ForceNewBug"] = forceNewBug ? "1" : "0";
            fields["ScoutDefaultMessage"] = defaultMessage;
            fields["Description"] = description;
            fields["Extra"] = extraInformation;
            using (WebClient client = new WebClient())
            {
                return Encoding.UTF8.GetString(client.UploadValues(url, "POST", fields));
            }
        }
    }
}
