/*
 * Runs the online service process under mono and an FTP server through python3's pyftpdlib, each
 * on a free loopback port, over a fresh temp copy of the service's data folder. The FTP server
 * starts first because the service process is given its address and the pm/pm login on the command
 * line. Adress is the HTTP base the tests connect to, and Dispose stops both processes and removes
 * the copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace RaltaTec.Tests
{
    // Starts the ZenlaTo Online stand-in (stubs/OnlineService, run with mono) and a pyftpdlib server for it,
    // both on free 127.0.0.1 ports, over a fresh copy of the stand-in's data folder.
    public sealed class OnlineServer : IDisposable
    {
        public readonly string Adress, Data, Root;
        readonly List<Process> _processes = new List<Process>();

        public OnlineServer()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder until the solution file is found. If no ancestor has
            // it, GetDirectoryName returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(Root, "Enterprise.sln")))
                Root = Path.GetDirectoryName(Root);
            // A unique temp folder per fixture, so tests that delete or write server files never
            // touch the seed folder.
            Data = Path.Combine(Path.GetTempPath(), "online_" + Guid.NewGuid().ToString("N"));
            string seed = Path.Combine(Root, "stubs", "OnlineService", "data");
            foreach (string file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
            {
                // Substring keeps the path relative to the seed: seed/backups/1.zip maps to
                // Data/backups/1.zip.
                string copy = Path.Combine(Data, file.Substring(seed.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            string ftpDir = Path.Combine(Data, "ftp");
            Directory.CreateDirectory(ftpDir);
            int ftpPort = FreePort(), port = FreePort();
            // The -w flag grants the pm user write access inside the ftp folder.
            Start("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -u pm -P pm -d \"{1}\" -w", ftpPort, ftpDir), ftpPort);
            Start("mono", string.Format("\"{0}\" {1} \"{2}\" \"{3}\" 127.0.0.1:{4} pm pm", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OnlineService.exe"),
                port, Data, Path.Combine(Root, "GingerPM", "Configuration.xml"), ftpPort), port);
            Adress = "http://127.0.0.1:" + port;
        }

        static int FreePort()
        {
            // Port 0 lets the operating system pick a free port, which is read back and then
            // released.
            TcpListener l = new TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Start(string file, string args, int port)
        {
            Process p = new Process { StartInfo = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
            // Both output streams are redirected and drained by empty handlers, so a talkative
            // child process never blocks on a full pipe.
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            _processes.Add(p);
            // Waits until the port accepts connections: up to 100 tries 100 ms apart, about 10
            // seconds, before throwing.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { System.Threading.Thread.Sleep(100); }
            }
            throw new Exception(file + " did not start");
        }

        public void Dispose()
        {
            // Errors are swallowed, so an already exited process or a folder that cannot be
            // deleted does not fail teardown.
            foreach (Process p in _processes)
                try { p.Kill(); p.WaitForExit(); } catch (Exception) { }
            try { Directory.Delete(Data, true); } catch (Exception) { }
        }
    }
}
