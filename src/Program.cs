/*
 * Console harness that builds a WndpClient, taking an optional first command-line argument, and
 * prints a line for each connection, authentication and news event it raises. All handlers are
 * attached before Start is called, then the main thread waits on the keyboard until Escape and
 * calls Stop.
 */
using System;
using System.Linq;
using NewsEdge.WNDP;

namespace WndpClientTest
{
    class Program
    {
        static void Main(string[] args)
        {
            // When an argument is given, this default instance is replaced and never started.
            WndpClient wndpClient = new WndpClient();
            if (args.Length > 0)
            {
                wndpClient = new WndpClient(args[0]);
            }

            wndpClient.Connected += (s, e) =>
            {
                Console.WriteLine("Connected.");
            };

            wndpClient.ConnectFailed += (s, e) =>
            {
                Console.WriteLine("Connect failed: " + e.Message);
            };

            wndpClient.Disconnected += (s, e) =>
            {
                Console.WriteLine("Disconnected.");
            };

            wndpClient.AuthenticationFailed += (s, e) =>
            {
                Console.WriteLine("Authentication failed: " + e.Message);
            };

            wndpClient.Authenticated += (s, e) =>
            {
                Console.WriteLine("Authenticated.");
            };

            wndpClient.NewsArrived += (s, e) =>
            {
                if (e.Item.IsAssociatedFileData) Console.WriteLine("Associated file: " + e.Item.AssociatedFileName);
                else Console.WriteLine("Main file: " + e.Item.MainFileName);
                // Prints the text length, its first 40 characters and its last 20, with newlines
                // turned into spaces; Min and Max keep Substring in range, so a 10-character text
                // shows whole in both parts.
                Console.WriteLine("[{0}] bytes {1} ... {2}", 
                    e.Item.StoryText.Length, 
                    e.Item.StoryText.Substring(0, Math.Min(40, e.Item.StoryText.Length)).Replace('\n',' '), 
                    e.Item.StoryText.Substring(Math.Max(0, e.Item.StoryText.Length-20)).Replace('\n', ' '));
                Console.WriteLine();
            };

            // The key loop runs even if Start fails, so Escape still exits.
            if (wndpClient.Start())
            {
                Console.WriteLine("Wndp Client started - Press ESCAPE to exit");
            }
            else
            {
                Console.WriteLine("Wndp Client failed to start - Press ESCAPE to exit");
            }


            while (true)
            {
                ConsoleKeyInfo cki = Console.ReadKey();
                if (cki.Key == ConsoleKey.Escape) break;
                if (cki.Key == ConsoleKey.Enter) Console.WriteLine();
            }

            // Stop runs after Escape whether or not Start succeeded.
            wndpClient.Stop();
        }
    }
}
