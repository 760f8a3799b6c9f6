// Replacement of the stats server that src/Analytics.cs posts to, which cannot be had here.
// Listens on 127.0.0.1 at the given port (point the stats host at it with http_proxy), keeps each
// form it receives (appends it to the given file, or prints it), and answers "true" when every field
// that Analytics sends is there, else "false".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class StatsServer
{
    static readonly string[] Fields = { "game", "state", "platform", "language", "device", "code" };

    public static void Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: StatsServer PORT [FILE]");
            return;
        }
        string file = args.Length > 1 ? args[1] : null;
        var listener = Start(port, record => { if (file != null) File.AppendAllText(file, record + "\n"); else Console.WriteLine(record); });
        Console.WriteLine("stats server on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        Thread.Sleep(Timeout.Infinite);
    }

    // Port 0 takes a free port. Each received form goes to keep, in its url-encoded form.
    public static TcpListener Start(int port, Action<string> keep)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; }
                using (client) Answer(client.GetStream(), keep);
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Answer(Stream stream, Action<string> keep)
    {
        var reader = new StreamReader(stream, Encoding.ASCII);
        string requestLine = reader.ReadLine() ?? "";
        int length = 0;
        for (string header; !string.IsNullOrEmpty(header = reader.ReadLine());)
            if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header.Substring(15).Trim());
        var body = new char[length];
        for (int read = 0; read < length;) { int n = reader.Read(body, read, length - read); if (n <= 0) break; read += n; }
        string form = new string(body);
        var values = form.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('='))
            .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
        bool complete = requestLine.StartsWith("POST ") && Fields.All(f => values.TryGetValue(f, out var v) && v.Length > 0);
        keep(form);
        string answer = complete ? "true" : "false";
        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n" + answer);
        stream.Write(reply, 0, reply.Length);
    }
}
