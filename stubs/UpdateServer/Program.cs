// Stand-in for the update web service that UpdateService calls: a server that can't be had.
using System;
using System.Threading;

namespace UpdateServer
{
    internal static class Program
    {
        // Usage: UpdateServer <folder of update files> <port>
        private static void Main(string[] args)
        {
            new UpdateFileServer().Start(args[0], int.Parse(args[1]));
            Console.WriteLine($"Serving {args[0]} at http://127.0.0.1:{args[1]}/ (Ctrl+C stops)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
