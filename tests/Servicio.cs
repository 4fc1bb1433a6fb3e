using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace KNmRtilaBD.Tests
{
    /// <summary>
    /// Runs the stand-in of stubs/KNmRtilaWCF under Mono on a free loopback port, with the
    /// account ana:secreto, and gives bridges logged in to it.
    /// </summary>
    public sealed class Servicio : IDisposable
    {
        public string Puerto { get; }
        public ConcurrentQueue<string> Salida { get; } = new ConcurrentQueue<string>();
        private Process proceso;

        public Servicio()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Puerto = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Iniciar("ana:secreto");
        }

        /// <summary>
        /// Kills the stand-in, which drops every connection to it, and starts it again on the same
        /// port with the account given.
        /// </summary>
        public void Reiniciar(string cuenta)
        {
            Dispose();
            Iniciar(cuenta);
        }

        private void Iniciar(string cuenta)
        {
            var raiz = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "KNmRtilaBD.slnx")))
                raiz = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(raiz));
            var info = new ProcessStartInfo("mono") { RedirectStandardInput = true, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(raiz, "stubs", "KNmRtilaWCF", "bin", "Debug", "net48", "KNmRtilaWCF.exe"));
            info.ArgumentList.Add(Puerto);
            info.ArgumentList.Add(cuenta);
            var escuchando = new ManualResetEventSlim();
            proceso = new Process { StartInfo = info };
            proceso.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                    return;
                Salida.Enqueue(e.Data);
                escuchando.Set();
            };
            proceso.Start();
            proceso.BeginOutputReadLine();
            if (!escuchando.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("The stand-in of the data service did not start on port " + Puerto);
        }

        /// <summary>
        /// Stops the stand-in with SIGSTOP: its connections stay open, and the requests that reach
        /// it wait unread until their callers time out.
        /// </summary>
        public void Detener()
        {
            using var kill = Process.Start("kill", new[] { "-STOP", proceso.Id.ToString() });
            kill.WaitForExit();
        }

        public KNmRtila Conectar()
        {
            var knmRtila = new KNmRtila();
            knmRtila.Set_Appserver("localhost", Puerto);
            object dataOut;
            string txtError;
            Assert.Equal(0, knmRtila.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out txtError));
            return knmRtila;
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
            proceso.Dispose();
        }
    }
}
