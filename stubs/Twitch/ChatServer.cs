// Stand-in for Twitch's chat server (irc.chat.twitch.tv, plain-text IRC on port 6667), which can't be had here: a small
// IRC server on 127.0.0.1 for tests and tries. One client at a time: it takes PASS, NICK, USER and JOIN, answers with
// the welcome lines, relays a viewer's PRIVMSG in Twitch's line format, sends PING and reads PONG, can drop the
// connection (and then takes the next one), and stops on Dispose or after its lifetime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Twitch
{
    public sealed class ChatServer : IDisposable
    {
        readonly TcpListener listener;
        readonly Thread thread;
        readonly Timer lifetime;
        readonly List<string> received = new List<string>();
        TcpClient client;
        StreamWriter writer;
        volatile bool stopped;

        public int Port { get; }
        /// <summary>What the last login sent: PASS, NICK and the JOINed channel (without '#').</summary>
        public string Pass, Nick, Channel;
        /// <summary>How many connections have logged in (NICK received).</summary>
        public int Logins;
        /// <summary>When set, another PASS is answered with Twitch's failed-login NOTICE and the connection is closed.</summary>
        public string AcceptedPassword;

        public ChatServer(int port = 0, int lifetimeSeconds = 60)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            thread = new Thread(Run) { IsBackground = true, Name = "ChatServer" };
            thread.Start();
            lifetime = new Timer(_ => Dispose(), null, lifetimeSeconds * 1000, Timeout.Infinite);
        }

        /// <summary>Every line the clients have sent, in order.</summary>
        public string[] Received { get { lock (received) return received.ToArray(); } }

        /// <summary>A viewer's chat line, as Twitch relays it to the joined channel.</summary>
        public void Say(string viewer, string text) => Send($":{viewer}!{viewer}@{viewer}.tmi.twitch.tv PRIVMSG #{Channel} :{text}");

        public void Ping() => Send("PING :tmi.twitch.tv");

        public void Send(string line)
        {
            lock (received)
            {
                if (writer == null) throw new InvalidOperationException("no client is connected");
                writer.Write(line + "\r\n");
                writer.Flush();
            }
        }

        /// <summary>Resets the current connection (as a lost connection does); the server takes the next one.</summary>
        public void Drop()
        {
            lock (received)
            {
                client?.Client.Close(0);
                client = null; writer = null;
            }
        }

        public void Dispose()
        {
            if (stopped) return;
            stopped = true;
            lifetime?.Dispose();
            try { listener.Stop(); } catch (SocketException) { }
            Drop();
            if (Thread.CurrentThread != thread) thread.Join(2000);
        }

        void Run()
        {
            while (!stopped)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); } catch (Exception) { return; }
                c.NoDelay = true;
                var reader = new StreamReader(c.GetStream());
                lock (received) { client?.Client.Close(0); client = c; writer = new StreamWriter(c.GetStream()); }
                try
                {
                    string line;
                    while (!stopped && (line = reader.ReadLine()) != null)
                        Handle(c, line);
                }
                catch (Exception) { }
                lock (received) { if (client == c) { client = null; writer = null; } }
                c.Close();
            }
        }

        void Handle(TcpClient c, string line)
        {
            lock (received) received.Add(line);
            string[] words = line.Split(' ');
            string arg = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "PASS": Pass = arg; break;
                case "NICK":
                    Nick = arg;
                    if (AcceptedPassword != null && Pass != AcceptedPassword)
                    {
                        Send(":tmi.twitch.tv NOTICE * :Login authentication failed");
                        lock (received) { c.Client.Shutdown(SocketShutdown.Send); }
                        return;
                    }
                    Logins++;
                    foreach (var welcome in new[] { "001 {0} :Welcome, GLHF!", "002 {0} :Your host is tmi.twitch.tv", "003 {0} :This server is rather new",
                                                     "004 {0} :-", "375 {0} :-", "372 {0} :You are in a wall of text", "376 {0} :>" })
                        Send(":tmi.twitch.tv " + string.Format(welcome, Nick));
                    break;
                case "JOIN":
                    Channel = arg.TrimStart('#');
                    Send($":{Nick}!{Nick}@{Nick}.tmi.twitch.tv JOIN #{Channel}");
                    Send($":{Nick}.tmi.twitch.tv 353 {Nick} = #{Channel} :{Nick}");
                    Send($":{Nick}.tmi.twitch.tv 366 {Nick} #{Channel} :End of /NAMES list");
                    break;
            }
        }
    }
}
