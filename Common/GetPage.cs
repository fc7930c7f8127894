using System.IO;
using System.Net;
using System.Text;

namespace Common
{
    public class GetPage
    {
        /// <summary>
        /// HTTP GET of the url, the body as text. Any failure, error status or time-out gives "".
        /// </summary>
        /// <param name="timeout">milliseconds</param>
        public static string GetGetPage(string url, int timeout)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch
            {
                return "";
            }
        }
    }
}
