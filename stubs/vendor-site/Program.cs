/*
 * Stand-in for the vendor's page, www.vendor-site.example/appls/on_wechoid.php (and the test server's
 * /test/appls/on_wechoid.php), which can't be had here. Start it with `mono vendor-site.exe PORT` and
 * start Wechoid2020 with http_proxy=http://127.0.0.1:PORT: Mono's WebClient then sends the request,
 * with its absolute URL, here. It prints the pairs it receives, one key=value a line, and replies with
 * how many it received and the user's e-mail. Any other path gets 404.
 */
using System;
using System.Net;
using System.Text;

namespace VendorSite
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("listening on port " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                var reply = "not found";
                context.Response.StatusCode = 404;
                if (context.Request.Url.AbsolutePath.EndsWith("/appls/on_wechoid.php"))
                {
                    // Like PHP, it passes over the empty pair that the query string's leading "&" makes.
                    var pairs = context.Request.QueryString;
                    var count = 0;
                    foreach (var key in pairs.AllKeys)
                    {
                        if (!string.IsNullOrEmpty(key))
                        {
                            Console.WriteLine(key + "=" + pairs[key]);
                            count++;
                        }
                    }

                    reply = "received " + count + " infos from " + pairs["user_email"];
                    context.Response.StatusCode = 200;
                }

                var body = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
