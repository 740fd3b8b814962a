// Stand-in for the update host (updates.example), which can't be had here: a small HTTP server on
// 127.0.0.1 that answers GET with the file of a folder found by the request's path, or 404.
// The updater reaches it through http_proxy=http://127.0.0.1:PORT, so a request line may hold a whole URL.
// Use: mono updatehost.exe FOLDER PORT
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Serve(args[0], int.Parse(args[1]));
        }

        public static void Serve(string folder, int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Answer(client, folder));
            }
        }

        static void Answer(TcpClient client, string folder)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string target = reader.ReadLine().Split(' ')[1];
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                string path = Uri.UnescapeDataString(new Uri(new Uri("http://host"), target).AbsolutePath);
                string file = Path.Combine(folder, path.TrimStart('/'));
                bool found = File.Exists(file);
                byte[] body = found ? File.ReadAllBytes(file) : new byte[0];
                string status = found ? "200 OK" : "404 Not Found";
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }
    }
}
