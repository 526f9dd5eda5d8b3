// Stand-in for the vendor's licence/registration server that 005 GardaRia reaches through 026 MibelixSocket
// (HTTPS POST of the base64 message "ALFMSG:8:AK…:MSGEND", base64 reply "ALFMSG:8:AI…:MSGEND").
// It listens on 127.0.0.1 only and refuses every request: AIERR 9041 "Kunde nicht freigeschaltet".
// The program is pointed at it by <IniPfad>BanCoZedi.ini, section [Comm], IP=https://127.0.0.1:<Port>/
// (tests start it; it does not run inside the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Mibelix.Banco.Stubs
{
    /// <summary>Small HTTP(S) server on 127.0.0.1: one request per connection.</summary>
    public class StubHttpServer : IDisposable
    {
        private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 mCert;
        private readonly Func<string, byte[], byte[]> mAntwort;   // (Pfad, Inhalt) -> Antwort, null = 404
        public readonly List<string> Anfragen = new List<string>();

        /// <param name="pfx">Zertifikat (PKCS#12, Kennwort "stub") für HTTPS; null: HTTP</param>
        public StubHttpServer(string pfx, Func<string, byte[], byte[]> antwort)
        {
            mAntwort = antwort;
            if (pfx != null) mCert = new X509Certificate2(pfx, "stub");
            mListener.Start();
            Url = (pfx != null ? "https" : "http") + "://127.0.0.1:" + Port + "/";
            new Thread(Annehmen) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)mListener.LocalEndpoint).Port; } }
        public string Url { get; private set; }

        private void Annehmen()
        {
            try
            {
                while (true)
                {
                    TcpClient client = mListener.AcceptTcpClient();
                    new Thread(() => Bearbeiten(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Bearbeiten(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream s = client.GetStream();
                    if (mCert != null)
                    {
                        SslStream ssl = new SslStream(s, false);
                        ssl.AuthenticateAsServer(mCert, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                        s = ssl;
                    }
                    string kopf = "";
                    while (!kopf.EndsWith("\r\n\r\n"))
                    {
                        int b = s.ReadByte();
                        if (b < 0) return;
                        kopf += (char)b;
                    }
                    string[] zeilen = kopf.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string pfad = zeilen[0].Split(' ')[1];
                    int laenge = 0;
                    foreach (string z in zeilen)
                        if (z.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) laenge = int.Parse(z.Substring(15).Trim());
                    byte[] inhalt = new byte[laenge];
                    for (int n = 0; n < laenge;)
                    {
                        int r = s.Read(inhalt, n, laenge - n);
                        if (r <= 0) break;
                        n += r;
                    }
                    lock (Anfragen) Anfragen.Add(pfad);
                    byte[] antwort = mAntwort(pfad, inhalt);
                    string status = antwort == null ? "404 Not Found" : "200 OK";
                    antwort = antwort ?? new byte[0];
                    byte[] h = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/octet-stream\r\nContent-Length: "
                        + antwort.Length + "\r\nConnection: close\r\n\r\n");
                    s.Write(h, 0, h.Length);
                    s.Write(antwort, 0, antwort.Length);
                    s.Flush();
                }
            }
            catch (IOException) { }
            catch (AuthenticationException) { }
        }

        public void Dispose()
        {
            mListener.Stop();
        }
    }

    /// <summary>Licence server stand-in: every request is refused.</summary>
    public class VendorServer : StubHttpServer
    {
        public const string ABLEHNUNG = "ALFMSG:8:AIERR:9041:Kunde nicht freigeschaltet:MSGEND";
        public readonly List<string> Nachrichten = new List<string>();

        public VendorServer(string pfx) : this(pfx, new List<string>()) { }

        private VendorServer(string pfx, List<string> nachrichten) : base(pfx, (pfad, inhalt) =>
        {
            lock (nachrichten) nachrichten.Add(Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(inhalt))));
            return Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(ABLEHNUNG)));
        })
        {
            Nachrichten = nachrichten;
        }
    }
}
