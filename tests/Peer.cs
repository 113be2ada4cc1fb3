using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace NewShip.Tests
{
    /// <summary>One run of the example host (the README's start) in its own working folder, driven through stdin.</summary>
    internal sealed class Peer : IDisposable
    {
        /// <summary>The example's build output, beside which the plug-ins lie.</summary>
        internal static readonly string ExampleDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../example/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0"));

        static int nextPort = 17000 + Environment.ProcessId % 1000 * 20;
        internal static int FreePort() => Interlocked.Increment(ref nextPort);

        readonly Process proc;
        readonly List<string> lines = new List<string>();
        internal readonly string Work;

        /// <summary>Starts the example with these arguments; work is the working folder (a new one when null).</summary>
        internal Peer(string args = "", string work = null, string exampleDir = null)
        {
            Work = work ?? Directory.CreateTempSubdirectory("newship").FullName;
            var psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(exampleDir ?? ExampleDir, "Example.dll")}\" {args}")
            {
                WorkingDirectory = Work, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false,
            };
            proc = Process.Start(psi);
            proc.OutputDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            proc.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add("stderr: " + e.Data); };
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
        }

        internal string Output { get { lock (lines) return string.Join("\n", lines); } }

        /// <summary>Sends commands, then waits until the example has echoed and done the last of them.</summary>
        internal string Send(params string[] commands)
        {
            int from; lock (lines) from = lines.Count;
            foreach (var c in commands) proc.StandardInput.WriteLine(c);
            proc.StandardInput.WriteLine("frames 1");
            WaitFor("ran 1 frames", from);
            lock (lines) return string.Join("\n", lines.Skip(from));
        }

        /// <summary>Waits until a line holding text is printed (after line number from), or fails after the timeout.</summary>
        internal string WaitFor(string text, int from = 0, int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                lock (lines)
                {
                    var hit = lines.Skip(from).FirstOrDefault(l => l.Contains(text));
                    if (hit != null) return hit;
                }
                if (proc.HasExited) { proc.WaitForExit(); lock (lines) if (lines.Skip(from).Any(l => l.Contains(text))) continue; break; }
                Thread.Sleep(20);
            }
            throw new TimeoutException($"no \"{text}\" in:\n{Output}");
        }

        /// <summary>Sends the commands and quit, and returns all the run printed.</summary>
        internal string Finish(params string[] commands)
        {
            foreach (var c in commands) proc.StandardInput.WriteLine(c);
            proc.StandardInput.Close();
            if (!proc.WaitForExit(120_000)) throw new TimeoutException(Output);
            proc.WaitForExit();
            return Output;
        }

        /// <summary>One whole run: start, commands, quit.</summary>
        internal static string Run(string args, params string[] commands)
        {
            using var p = new Peer(args);
            return p.Finish(commands);
        }

        public void Dispose()
        {
            try { if (!proc.HasExited) proc.Kill(true); } catch (InvalidOperationException) { }
            proc.Dispose();
        }
    }
}
