using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Test helper: a socat pseudo-terminal pair; the library opens Port, and a stand-in program
    /// (a dll beside the tests) runs on the far end. Without a stand-in nothing answers on Port.
    /// </summary>
    public sealed class SerialPair : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Process socat;
        private readonly Process standIn;

        public string Port => Path.Combine(folder, "A");

        public SerialPair(string standInDll, params string[] args)
        {
            Directory.CreateDirectory(folder);
            var farEnd = Path.Combine(folder, "B");
            socat = Process.Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={farEnd}");
            for (var i = 0; i < 100 && !(File.Exists(Port) && File.Exists(farEnd)); i++)
            {
                Thread.Sleep(50);
            }
            if (standInDll == null)
            {
                return;
            }
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, standInDll));
            info.ArgumentList.Add(farEnd);
            foreach (var arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            standIn = Process.Start(info);
            // The stand-in writes one line once its port is open.
            standIn.StandardOutput.ReadLine();
        }

        /// <summary>
        /// A line on the stand-in's standard input.
        /// </summary>
        public void Send(string line)
        {
            standIn.StandardInput.WriteLine(line);
            standIn.StandardInput.Flush();
        }

        public void Dispose()
        {
            foreach (var process in new[] { standIn, socat })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            Directory.Delete(folder, true);
        }
    }
}
