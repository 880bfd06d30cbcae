/*
 * Stand-in for the certificate mail server that QuizCertificate posts its form to. It listens on
 * 127.0.0.1 (port from the first argument, path from the second, "/certificate" by default), and
 * answers in the JSON that QuizCertificate reads ({status, msg, data}): 400 where client_email or
 * client_name is missing, else it records the certificate in certificates.txt of the folder it
 * runs in, one JSON line each, and answers 200. No mail is sent.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public static class CertificateServer
{
    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args.Length > 1 ? args[1] : "/certificate", Directory.GetCurrentDirectory());
        Console.WriteLine("Certificate server on http://127.0.0.1:" + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port, string path, string folder)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                Handle(listener.GetContext(), path, folder);
            }
        });
        return listener;
    }

    private static void Handle(HttpListenerContext context, string path, string folder)
    {
        int status = 404;
        string msg = "not found";
        string data = string.Empty;
        if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == path)
        {
            var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            string email = form["client_email"];
            string name = form["client_name"];
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(name))
            {
                status = 400;
                msg = "client_email and client_name are required";
            }
            else
            {
                var certificate = new { name, score = form["client_score"], stage = form["client_stage"], group = form["client_ident"], email };
                File.AppendAllText(Path.Combine(folder, "certificates.txt"), JsonSerializer.Serialize(certificate) + "\n");
                status = 200;
                msg = "ok";
                data = "certificate for " + name + " recorded for " + email;
            }
        }
        byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { status, msg, data }));
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
