// Analytics server stand-in (not the game's analytics server): listens on 127.0.0.1, prints each
// request body it receives on a line of its own and answers a small JSON.
using System;
using System.IO;
using System.Net;
using System.Text;

class AnalyticsServer
{
    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 7001;
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"analytics stand-in listening on http://127.0.0.1:{port}/");
        while (true)
        {
            var context = listener.GetContext();
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {body}");
            byte[] answer = Encoding.UTF8.GetBytes("{\"code\":0,\"msg\":\"ok\"}");
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
