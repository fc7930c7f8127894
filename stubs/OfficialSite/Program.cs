// Stand-in for the program's official web site, which can't be had here. It serves only the two
// calls the client makes, on this machine:
//   GET /scrolltext.xml  the file of that name in the folder, 404 when it is not there
//   GET /si.ashx?method=1|2&softid=..&checkcode=..[&version=..]  "ok" and a line in si.log in the
//       folder when method is 1 or 2, softid is given and checkcode is DESEncode(softid);
//       "error" and nothing recorded otherwise
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Common;

namespace OfficialSite
{
    public class Program
    {
        /// <summary>
        /// OfficialSite.exe folder [prefix], the prefix by default http://localhost:8090/
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 1 ? args[1] : "http://localhost:8090/";
            Start(args[0], prefix);
            Console.WriteLine("Official-site stand-in on " + prefix + " serving " + Path.GetFullPath(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Answers requests, one after the other, until the returned listener is closed.
        /// </summary>
        public static HttpListener Start(string folder, string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            AsyncCallback next = null;
            next = delegate(IAsyncResult ar)
            {
                try
                {
                    Answer(listener.EndGetContext(ar), folder);
                }
                catch
                {
                }
                // Throws once the listener is closed, which ends the loop.
                try
                {
                    listener.BeginGetContext(next, null);
                }
                catch
                {
                }
            };
            listener.BeginGetContext(next, null);
            return listener;
        }

        private static void Answer(HttpListenerContext context, string folder)
        {
            string path = context.Request.Url.AbsolutePath;
            string scrollText = Path.Combine(folder, "scrolltext.xml");
            string body = null;
            if (path.EndsWith("/scrolltext.xml") && File.Exists(scrollText))
                body = File.ReadAllText(scrollText);
            else if (path.EndsWith("/si.ashx"))
                body = Submit(context.Request.QueryString, folder);
            if (body == null)
                context.Response.StatusCode = 404;
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        private static string Submit(NameValueCollection query, string folder)
        {
            string method = query["method"];
            string softid = query["softid"];
            if ((method != "1" && method != "2") || string.IsNullOrEmpty(softid) || query["checkcode"] != DataEncrypt.DESEncode(softid))
                return "error";
            File.AppendAllText(Path.Combine(folder, "si.log"), DateTime.Now + "\t" + method + "\t" + softid + "\t" + query["version"] + Environment.NewLine);
            return "ok";
        }
    }
}
