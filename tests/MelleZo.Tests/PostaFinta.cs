/*
 * A minimal SMTP responder listens on the loopback address used by the tests, on a port the system
 * picks, and serves a single connection in a background task. Every line it reads is appended to a
 * shared transcript, and each command gets a fixed reply chosen by its prefix. The recipient of
 * RCPT and the body of DATA are kept apart for the tests to inspect. Ricevuto takes the same lock
 * as the serving task, because the two run on different threads.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MelleZo.Tests
{
    // Un server SMTP minimo sull'indirizzo di loopback dei test: accetta l'autenticazione e un messaggio, e ne tiene il dialogo
    sealed class PostaFinta : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, and Porta reads it back once the listener has
        /// started.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Parse(AppManager.IP_Server), 0);
        readonly StringBuilder _ricevuto = new StringBuilder();
        public int Porta => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public string Ricevuto { get { lock (_ricevuto) return _ricevuto.ToString(); } }
        public string Destinatario, Dati;

        public PostaFinta()
        {
            _listener.Start();
            // The constructor does not wait for Servi, and Servi accepts only once, so only the
            // first client is served.
            Task.Run(Servi);
        }

        async Task Servi()
        {
            using (var client = await _listener.AcceptTcpClientAsync())
            using (var stream = client.GetStream())
            using (var r = new StreamReader(stream, Encoding.ASCII))
            using (var w = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                await w.WriteLineAsync("220 posta pronta");
                string riga;
                while ((riga = await r.ReadLineAsync()) != null)
                {
                    lock (_ricevuto) _ricevuto.AppendLine(riga);
                    var cmd = riga.ToUpperInvariant();
                    // This is a two-line reply: "250-" marks a continuation line and "250 " ends
                    // it. It advertises AUTH PLAIN, and it is written raw with explicit CRLFs.
                    if (cmd.StartsWith("EHLO")) await w.WriteAsync("250-posta\r\n250 AUTH PLAIN\r\n");
                    else if (cmd.StartsWith("AUTH")) await w.WriteLineAsync("235 autenticato");
                    else if (cmd.StartsWith("RCPT")) { Destinatario = riga.Substring(riga.IndexOf('<') + 1).TrimEnd('>'); await w.WriteLineAsync("250 ok"); }
                    else if (cmd == "DATA")
                    {
                        await w.WriteLineAsync("354 avanti");
                        var dati = new StringBuilder();
                        while ((riga = await r.ReadLineAsync()) != ".") dati.Append(riga).Append("\r\n");
                        lock (_ricevuto) _ricevuto.Append(dati);
                        Dati = dati.ToString();
                        await w.WriteLineAsync("250 ricevuto");
                    }
                    else if (cmd == "QUIT") { await w.WriteLineAsync("221 ciao"); break; }
                    else await w.WriteLineAsync("250 ok");
                }
            }
        }

        public void Dispose() => _listener.Stop();
    }
}
