using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NewsEdge.WNDP
{
    public class NewsItem
    {
        public string MainFileName, AssociatedFileName, StoryText;
        /// <summary>
        /// True for any value but the empty string, so a null name also counts as associated data.
        /// </summary>
        public bool IsAssociatedFileData => AssociatedFileName != "";
    }

    public class NewsArrivedEventArgs : EventArgs
    {
        public NewsItem Item;
    }

    public class WndpClient
    {
        public event EventHandler Connected, Authenticated, Disconnected;
        public event EventHandler<Exception> ConnectFailed, AuthenticationFailed;
        public event EventHandler<NewsArrivedEventArgs> NewsArrived;

        string address;
        TcpClient client;

        /// <summary>
        /// The address is "host:port", split on the colon in Start.
        /// </summary>
        public WndpClient() : this("localhost:7010")
        {
        }

        public WndpClient(string address)
        {
            this.address = address;
        }

        /// <summary>
        /// Returns false only after a SocketException while connecting. On success it raises
        /// Connected and leaves login and reading to a background thread.
        /// </summary>
        public bool Start()
        {
            try
            {
                string[] parts = address.Split(':');
                client = new TcpClient(parts[0], int.Parse(parts[1]));
            }
            catch (SocketException ex)
            {
                ConnectFailed?.Invoke(this, ex);
                return false;
            }
            Connected?.Invoke(this, EventArgs.Empty);
            // As a background thread it does not keep the process alive, and all later events are
            // raised on it.
            new Thread(Run) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// Closing the client makes Run's blocking read end, so Run's cleanup raises Disconnected.
        /// </summary>
        public void Stop()
        {
            client?.Close();
        }

        void Run()
        {
            try
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream);
                // The login line carries credentials from environment variables. AutoFlush sends
                // it at once, because the writer is never kept or flushed.
                new StreamWriter(stream) { AutoFlush = true }.Write("LOGIN " + Environment.GetEnvironmentVariable("WNDP_USER")
                    + " " + Environment.GetEnvironmentVariable("WNDP_PASSWORD") + "\n");
                string line = reader.ReadLine();
                // The first reply must be exactly "OK". If the server closes first, the line is
                // null and the exception message is null.
                if (line != "OK")
                {
                    AuthenticationFailed?.Invoke(this, new Exception(line));
                    return;
                }
                Authenticated?.Invoke(this, EventArgs.Empty);
                while ((line = reader.ReadLine()) != null)
                {
                    // Each line holds tab-separated fields: main file name, associated file name,
                    // and a Base64 UTF-8 story.
                    string[] fields = line.Split('\t');
                    NewsItem item = new NewsItem { MainFileName = fields[0], AssociatedFileName = fields[1],
                        StoryText = Encoding.UTF8.GetString(Convert.FromBase64String(fields[2])) };
                    NewsArrived?.Invoke(this, new NewsArrivedEventArgs { Item = item });
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            finally
            {
                // This runs on every exit, so Disconnected also follows AuthenticationFailed.
                client.Close();
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
