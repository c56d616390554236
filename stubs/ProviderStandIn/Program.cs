// Stand-in for the SMS/e-mail provider behind the outbound channels' gateway URL: it listens on
// 127.0.0.1 (http://127.0.0.1:18085/ unless another prefix is given) and prints each message
// posted to it.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace ProviderStandIn
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string strPrefix = args.Length > 0 ? args[0] : "http://127.0.0.1:18085/";
            Listen(strPrefix, (strPath, nvcValues) => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + strPath + " " + string.Join(" ", nvcValues.AllKeys.Select(strKey => strKey + "=" + nvcValues[strKey]))));
            Console.WriteLine("Provider stand-in listening on " + strPrefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening; hands the path and the form values of each posted message to
        /// fnReceived and answers 200.
        /// </summary>
        public static HttpListener Listen(string strPrefix, Action<string, NameValueCollection> fnReceived)
        {
            HttpListener oListener = new HttpListener();
            oListener.Prefixes.Add(strPrefix);
            oListener.Start();
            Thread oThread = new Thread(() =>
            {
                while (oListener.IsListening)
                {
                    try
                    {
                        HttpListenerContext oContext = oListener.GetContext();
                        NameValueCollection nvcValues = new NameValueCollection();
                        using (StreamReader oReader = new StreamReader(oContext.Request.InputStream))
                        {
                            foreach (string strPair in oReader.ReadToEnd().Split('&'))
                            {
                                string[] arrPair = strPair.Split(new[] { '=' }, 2);
                                nvcValues.Add(WebUtility.UrlDecode(arrPair[0]), arrPair.Length > 1 ? WebUtility.UrlDecode(arrPair[1]) : "");
                            }
                        }
                        fnReceived(oContext.Request.Url.AbsolutePath, nvcValues);
                        oContext.Response.Close();
                    }
                    catch (Exception)
                    {
                        // The listener was stopped, or the request broke off.
                    }
                }
            });
            oThread.IsBackground = true;
            oThread.Start();
            return oListener;
        }
    }
}
