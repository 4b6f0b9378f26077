// Stand-in for the FogBugz server's BugzScout page (scoutSubmit.asp), which the viewer's crash and
// load-failure reports are posted to (client stand-in: stubs/FogBugz). It stores each report it
// receives as one text file in a folder and answers as BugzScout does, with the report's default
// message inside <Success>.
//   FogBugzServer port folder     (listens on http://localhost:port/ until killed)
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace FogBugzServer
{
    /// <summary>
    /// Serves one request at a time and saves every POST that carries a Description as the next
    /// numbered file, numbering from 0001 at each start; unlike the real BugzScout page, it checks
    /// no user, project or area and ignores ForceNewBug, never merging a report into an existing
    /// case.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: FogBugzServer port folder");
                return 2;
            }
            string folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(folder);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Listening on http://localhost:" + args[0] + "/, reports go to " + folder);
            Console.Out.Flush();
            int count = 0;
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                NameValueCollection fields = ParseForm(body);
                string answer;
                if (context.Request.HttpMethod != "POST" || fields["Description"] == null)
                {
                    context.Response.StatusCode = 400;
                    answer = "<Error>Missing Description</Error>";
                }
                else
                {
                    count++;
                    StringBuilder report = new StringBuilder();
                    foreach (string key in fields.AllKeys)
                    {
                        report.Append(key).Append(": ").AppendLine(fields[key]);
                    }
                    File.WriteAllText(Path.Combine(folder, "report-" + count.ToString("0000") + ".txt"), report.ToString());
                    answer = "<Success>" + WebUtility.HtmlEncode(fields["ScoutDefaultMessage"] ?? "") + "</Success>";
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The fields of an application/x-www-form-urlencoded body.
        /// </summary>
        static NameValueCollection ParseForm(string body)
        {
            NameValueCollection fields = new NameValueCollection();
            foreach (string pair in body.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int equals = pair.IndexOf('=');
                string key = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                fields[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(value);
            }
            return fields;
        }
    }
}
