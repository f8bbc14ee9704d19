// Stand-in for the Fingerprints recommendation server: listens on the loopback prefix given,
// prints each request (its Authorization header, then method, path and body) and answers it
// with the recommendations file given.
using System;
using System.IO;
using System.Net;

namespace RecommendationServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: RecommendationServer.exe http://127.0.0.1:PORT/ recommendations.xml");
                return 2;
            }
            byte[] recommendations = File.ReadAllBytes(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string authorization = context.Request.Headers["Authorization"];
                if (authorization != null)
                {
                    Console.WriteLine("Authorization: " + authorization);
                }
                Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.RawUrl, body);
                context.Response.ContentType = "application/xml";
                context.Response.OutputStream.Write(recommendations, 0, recommendations.Length);
                context.Response.Close();
            }
        }
    }
}
