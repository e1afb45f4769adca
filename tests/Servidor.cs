/*
 * Runs the test server as a child process and gives tests a way to reach it. The constructor picks
 * a port and starts the process. Conecta returns a logged-in client, and Mostro searches the
 * captured standard output. Reinicia and Dispose kill the process. A start counts as complete only
 * once the server prints "listening".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KgnpaiseBD.Tests
{
    // Inicia el servidor Kactus de prueba con mono en un puerto libre y lo detiene al final.
    public class Servidor : IDisposable
    {
        public const string Usuario = "usuario";
        public const string Clave = "clave";

        /// <summary>
        /// The path is relative to the test output folder and climbs four levels. The server must
        /// already be built as Debug net48.
        /// </summary>
        private static readonly string Programa = Path.Combine(AppContext.BaseDirectory,
            "../../../../stubs/KactusServer/bin/Debug/net48/KactusServer.exe");

        public readonly string Puerto;
        private readonly string demora;
        private Process proceso;
        private readonly List<string> salida = new List<string>();

        public Servidor() : this("0")
        {
        }

        // demora: milisegundos que el servidor espera antes de cada respuesta tras el login.
        internal Servidor(string demora)
        {
            // Port 0 asks the system for a free port, which is released at once so the server
            // process can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            this.demora = demora;
            Inicia(Clave);
        }

        private void Inicia(string clave)
        {
            // Standard input is redirected so the server's ReadLine keeps blocking until the
            // process is killed.
            ProcessStartInfo inicio = new ProcessStartInfo("mono") { RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (string argumento in new[] { Programa, Puerto, Usuario, clave, demora })
            {
                inicio.ArgumentList.Add(argumento);
            }
            TaskCompletionSource listo = new TaskCompletionSource();
            proceso = Process.Start(inicio);
            // The handler is attached before BeginOutputReadLine, so no line is lost. The null
            // that marks end of stream is stored too.
            proceso.OutputDataReceived += (s, e) =>
            {
                lock (salida) salida.Add(e.Data);
                if (e.Data == "listening") listo.TrySetResult();
            };
            proceso.BeginOutputReadLine();
            // If "listening" does not appear within 60 seconds, the process is killed and the
            // constructor or Reinicia throws.
            if (!listo.Task.Wait(TimeSpan.FromSeconds(60)))
            {
                Dispose();
                throw new TimeoutException("El servidor Kactus de prueba no inició");
            }
        }

        public void Reinicia(string clave)
        {
            // Killing the process ends every open session. The new process uses the same port and
            // user, with the given key.
            Dispose();
            Inicia(clave);
        }

        public bool Mostro(string linea)
        {
            // Polls for up to 5000 ms. The lock is needed because the output handler adds lines on
            // another thread.
            return SpinWait.SpinUntil(() => { lock (salida) return salida.Contains(linea); }, 5000);
        }

        public Kgnpaise Conecta()
        {
            Kgnpaise kgnpaise = new Kgnpaise();
            kgnpaise.Set_Appserver("localhost", Puerto);
            object datos;
            string error;
            // A failed login fails the calling test right here, so tests can assume a live
            // session.
            Assert.Equal(0, kgnpaise.ProgramLogin(new object[] { Usuario, Clave }, out datos, out error));
            return kgnpaise;
        }

        public void Dispose()
        {
            // WaitForExit makes sure the old process is gone before Reinicia starts a new one on
            // the same port.
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
