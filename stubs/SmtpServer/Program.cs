// Stand-in for the SMTP submission server (smtp.gmail.com:587) that 015_SendEmail sends the licence mail to.
// Usage: SmtpServer.exe <port> <data folder>
// Data folder: smtp.pfx (the server certificate with its key, empty password) and users.txt ("user password" per
// line). It speaks EHLO, STARTTLS, AUTH LOGIN (only after STARTTLS), MAIL, RCPT, DATA and QUIT,
// asks for TLS and a known user before MAIL, and stores each message it receives as mail/<id>.eml.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace SmtpServer
{
    class Program
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        static string DataDir;
        static X509Certificate2 Certificate;

        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: SmtpServer.exe <port> <data folder>");
                Environment.Exit(1);
            }
            DataDir = Path.GetFullPath(args[1]);
            Certificate = new X509Certificate2(Path.Combine(DataDir, "smtp.pfx"), "");
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine($"SmtpServer listening on 127.0.0.1:{args[0]} with {DataDir}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() =>
                {
                    try { Session(client); }
                    catch (Exception e) { Console.WriteLine("Session ended: " + e.GetBaseException().Message); }
                    finally { client.Close(); }
                }).Start();
            }
        }

        static void Session(TcpClient client)
        {
            Stream stream = client.GetStream();
            var reader = new StreamReader(stream, Latin1);
            var writer = new StreamWriter(stream, Latin1) { NewLine = "\r\n", AutoFlush = true };
            bool tls = false;
            string user = null;
            string from = null;
            int recipients = 0;
            writer.WriteLine("220 " + Dns.GetHostName() + " ESMTP ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string verb = line.Split(' ')[0].ToUpperInvariant();
                string arg = line.Length > verb.Length ? line.Substring(verb.Length + 1) : "";
                if (verb == "EHLO")
                {
                    writer.WriteLine("250-" + Dns.GetHostName());
                    writer.WriteLine(tls ? "250-AUTH LOGIN" : "250-STARTTLS");
                    writer.WriteLine("250 8BITMIME");
                }
                else if (verb == "STARTTLS" && !tls)
                {
                    writer.WriteLine("220 Ready to start TLS");
                    var ssl = new SslStream(stream);
                    ssl.AuthenticateAsServer(Certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                    stream = ssl;
                    reader = new StreamReader(stream, Latin1);
                    writer = new StreamWriter(stream, Latin1) { NewLine = "\r\n", AutoFlush = true };
                    tls = true;
                }
                else if (verb == "AUTH" && tls)
                {
                    string[] parts = arg.Split(' ');
                    // Only the LOGIN mechanism is handled here, and any other one, PLAIN included,
                    // gets 504, whereas Gmail's submission server also accepts AUTH PLAIN.
                    if (parts[0].ToUpperInvariant() != "LOGIN")
                    {
                        writer.WriteLine("504 5.5.4 Unrecognized authentication type");
                        continue;
                    }
                    string name = Decode(parts.Length > 1 ? parts[1] : Ask(reader, writer, "Username:"));
                    string password = Decode(Ask(reader, writer, "Password:"));
                    bool known = File.ReadAllLines(Path.Combine(DataDir, "users.txt"))
                        .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        .Any(u => u.Length == 2 && u[0] == name && u[1] == password);
                    user = known ? name : null;
                    writer.WriteLine(known ? "235 2.7.0 Accepted" : "535 5.7.8 Username and Password not accepted");
                }
                else if (verb == "MAIL")
                {
                    if (user == null)
                    {
                        writer.WriteLine(tls ? "530 5.7.0 Authentication Required" : "530 5.7.0 Must issue a STARTTLS command first");
                        continue;
                    }
                    from = arg;
                    recipients = 0;
                    writer.WriteLine("250 2.1.0 OK");
                }
                else if (verb == "RCPT" && from != null)
                {
                    // Any argument counts as a recipient, and the address is never parsed, so even
                    // a malformed RCPT gets 250, where a real SMTP server answers it with a syntax
                    // error.
                    recipients++;
                    writer.WriteLine("250 2.1.5 OK");
                }
                else if (verb == "DATA" && recipients > 0)
                {
                    writer.WriteLine("354 Go ahead");
                    var mail = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                        mail.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                    // Unlike the real server, which relays the message to its recipients, the stub
                    // only writes it to a file under mail/ and returns the file's id in the 250
                    // reply.
                    string id = Guid.NewGuid().ToString("N");
                    string path = Path.Combine(DataDir, "mail", id + ".eml");
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, Latin1.GetBytes(mail.ToString()));
                    Console.WriteLine($"Stored mail from {user} ({from}) in {path}");
                    from = null;
                    writer.WriteLine("250 2.0.0 OK " + id);
                }
                else if (verb == "QUIT")
                {
                    writer.WriteLine("221 2.0.0 closing connection");
                    return;
                }
                else
                    writer.WriteLine("503 5.5.1 Bad sequence of commands or unknown command");
            }
        }

        static string Ask(StreamReader reader, StreamWriter writer, string prompt)
        {
            writer.WriteLine("334 " + Convert.ToBase64String(Encoding.UTF8.GetBytes(prompt)));
            return reader.ReadLine();
        }

        static string Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
