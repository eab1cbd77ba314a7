using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace QuavoTo.Player
{
    // dotnet run --project player: starts the server stand-in on a free loopback port, points the game's
    // API host at it, starts the game and runs frames at real pace, reading one command a line from standard input.
    public static class Program
    {
        const string Help = "commands: screen | press NAME or LABEL | tap | key KEY | type NAME TEXT | slider NAME VALUE | toggle NAME on|off | dropdown NAME INDEX | wait SECONDS | quit";

        public static int Main(string[] args)
        {
            using var server = new ApiServer.Server();
            server.Start();
            Host.HostMap[new Uri(ApiServer.Server.Host).Host] = "127.0.0.1:" + server.Port;
            Console.WriteLine("server stand-in on " + server.BaseUrl + "; " + Help);

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            Scenes.Start();
            var clock = Stopwatch.StartNew();
            double next = 0, waitUntil = 0;
            while (!Host.QuitRequested)
            {
                if (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out var line))
                {
                    waitUntil = Run(line.Trim(), clock.Elapsed.TotalSeconds);
                    if (waitUntil < 0) break;
                    continue;
                }
                if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil) break;
                Host.Frame();
                next += 1.0 / 30;
                var sleep = next - clock.Elapsed.TotalSeconds;
                if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
            }
            server.Stop();
            return 0;
        }

        // runs one command; gives the time until which the next command waits, or -1 to quit
        static double Run(string line, double now)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return now;
            string arg = parts.Length > 1 ? parts[1] : null, rest = parts.Length > 2 ? parts[2] : "";
            bool ok = true;
            switch (parts[0])
            {
                case "screen": Console.WriteLine(Host.ScreenText()); break;
                case "press": ok = Host.Press(line.Substring("press".Length).Trim()); break;
                case "tap": ok = Host.Tap(); break;
                case "key": ok = Enum.TryParse(arg, true, out KeyCode key); if (ok) Host.PressKey(key); break;
                case "type": ok = arg != null && Host.Type(arg, rest); break;
                case "slider": ok = float.TryParse(rest, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var v) && Host.SetSlider(arg, v); break;
                case "toggle": ok = arg != null && Host.SetToggle(arg, rest == "on"); break;
                case "dropdown": ok = int.TryParse(rest, out var index) && Host.SetDropdown(arg, index); break;
                case "wait": if (double.TryParse(arg, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var s)) return now + s; Console.WriteLine(Help); break;
                case "quit": return -1;
                default: Console.WriteLine(Help); break;
            }
            if (!ok) Console.WriteLine("not found: " + line);
            return now;
        }
    }
}
