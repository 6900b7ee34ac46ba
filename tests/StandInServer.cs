/*
 * Starts AppServer.exe under mono on a free loopback port and waits for its "listening on" line.
 * Every line the server prints is kept so tests can search the log. Restart kills the process and
 * starts it again on the same port, which ends all its sessions. LoggedIn returns a bridge on
 * which a login has been attempted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RemoteDataBridge;

namespace KNmRcescBD.Tests
{
    /// <summary>Runs the stand-in application server as its own program on a free localhost port.</summary>
    public class StandInServer : IDisposable
    {
        public readonly string Port;
        readonly List<string> lines = new List<string>();
        Process process;

        public StandInServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Binding port 0 makes the system pick a free port, which the server then binds after
            // the probe releases it.
            Port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            Start();
        }

        void Start()
        {
            ManualResetEvent listening = new ManualResetEvent(false);
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe") + "\" " + Port);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null) return;
                lock (lines) lines.Add(e.Data);
                if (e.Data.StartsWith("listening on")) listening.Set();
            };
            process.BeginOutputReadLine();
            if (!listening.WaitOne(30000)) throw new TimeoutException("the stand-in server did not start");
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        /// <summary>Whether the server printed this line for a call it served; its output comes late.</summary>
        public bool Printed(string line)
        {
            // Output arrives asynchronously, so this polls up to 100 times at 100 ms, about 10
            // seconds.
            for (int i = 0; i < 100; i++)
            {
                lock (lines) if (lines.Contains(line)) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public KNmRcesc LoggedIn(string user)
        {
            KNmRcesc bridge = new KNmRcesc();
            bridge.Set_Appserver("localhost", Port);
            object l_data_out;
            string l_txtError;
            // The login result is not checked, so an empty user yields a bridge whose login was
            // refused, which ReconnectTests relies on.
            bridge.ProgramLogin(new object[] { user }, out l_data_out, out l_txtError);
            return bridge;
        }

        public void Dispose()
        {
            // The lines list is not cleared, so output from before a Restart stays searchable.
            process.Kill();
            process.WaitForExit();
        }
    }
}
