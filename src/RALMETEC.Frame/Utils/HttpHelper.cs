/*
 * Two blocking POST helpers built on HttpWebRequest. PostRequest sends a raw UTF-8 body and lets
 * failures escape; HttpPost form-encodes a dictionary and turns any failure into a logged error
 * and an empty result.
 */
using System.Net;
using System.Text;

namespace RALMETEC.Frame.Utils;

public class HttpHelper
{
#region Public methods

    public static string PostRequest(string content, string url, string contentType = "application/json")
    {
        try
        {
            byte[] b = Encoding.UTF8.GetBytes(content);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = contentType;
            // ContentLength must be set before GetRequestStream, and it counts UTF-8 bytes, not
            // characters.
            httpWebRequest.ContentLength = b.Length;
            using Stream requestStream = httpWebRequest.GetRequestStream();
            requestStream.Write(b, 0, b.Length);
            requestStream.Close();
            string outText = string.Empty;
            using WebResponse response = httpWebRequest.GetResponse();
            // The response is decoded as UTF-8 whatever charset the server declares.
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                outText = reader.ReadToEnd();
            }

            response.Close();
            return outText;
        }
        catch (Exception ex)
        {
            // Callers receive a plain Exception carrying only the original message. This includes
            // non-success HTTP statuses, which GetResponse reports as a WebException.
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    ///     Post
    /// </summary>
    /// <param name="url"></param>
    /// <param name="dic"></param>
    /// <returns></returns>
    public static string HttpPost(string url, Dictionary<string, string> dic)
    {
        string outText = "";

        try
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            //request method
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            //request param
            var builder = new StringBuilder();
            int i = 0;
            // Builds key=value pairs joined by '&', with each side URL-encoded. For example, {a:"1
            // 2", b:"x&y"} becomes a=1+2&b=x%26y.
            foreach (var item in dic)
            {
                if (i > 0)
                {
                    builder.Append("&");
                }

                builder.AppendFormat("{0}={1}", WebUtility.UrlEncode(item.Key),
                    WebUtility.UrlEncode(item.Value));
                i++;
            }

            //get buffer
            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            // Both the URL and the encoded body go to the info log.
            LogHelper.Info(url);
            LogHelper.Info(builder.ToString());
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            using (var reader = new StreamReader(
                       ((HttpWebResponse)request.GetResponse()).GetResponseStream(),
                       Encoding.UTF8))
            {
                outText = reader.ReadToEnd();
            }
        }
        catch (Exception exception)
        {
            // Errors, including non-success status codes, are logged and swallowed, so an empty
            // string means either an empty body or a failed request.
            LogHelper.Error(exception);
        }

        return outText;
    }

#endregion
}
