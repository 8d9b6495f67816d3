// Stand-in for the web portal (https://ups-portal.example), a server that can't be had here: a small
// HTTP server on 127.0.0.1 that serves what lies in its folder (args[0]) at the address args[1]:
// "/" redirects to "/home" (home.html); "/api/desliga/{id}" answers desliga/{id}.json, the unit's
// shutdown schedule, or no schedule when that file is missing.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Portal
{
    static class Program
    {
        static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[1]);
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                string body = null;
                if (path == "/")
                {
                    context.Response.Redirect(new Uri(context.Request.Url, "/home").ToString());
                }
                else if (path == "/home")
                {
                    body = File.ReadAllText(Path.Combine(args[0], "home.html"));
                }
                else if (path.StartsWith("/api/desliga/"))
                {
                    string file = Path.Combine(args[0], "desliga", path.Substring(13) + ".json");
                    body = File.Exists(file) ? File.ReadAllText(file) : "{\"start\":null,\"end\":null}";
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }
    }
}
