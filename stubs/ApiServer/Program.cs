// Stand-in for the game's API and file server: runs it alone. dotnet run --project stubs/ApiServer -- [--port N] [--data DIR]
using System;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0; string data = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
            }
            using var server = new Server(data, port);
            server.Start();
            Console.WriteLine($"ApiServer listening on {server.BaseUrl} (data: {server.DataDir}); Ctrl+C stops it.");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            done.Wait();
            server.Stop();
            return 0;
        }
    }
}
