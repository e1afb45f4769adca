/*
 * Runs Kgnpaise against the test server process that Servidor starts, whose answers are built from
 * each request, so every expected value can be traced to the arguments. KgnpaiseTests shares one
 * server across its facts, and each fact logs in its own client through Conecta. ReconexionTests
 * starts a server per fact, because those facts restart or slow the server. The facts expect
 * server faults to reach the caller as COMException carrying the fault text. They also expect
 * sessions lost to a restart either to log in again or to fail with a timeout message, depending
 * on the call.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KgnpaiseBD.Tests
{
    /// <summary>
    /// With IClassFixture, xUnit builds one Servidor for all facts in this class and disposes it
    /// after the last one. Every fact therefore talks to the same process but opens its own
    /// session.
    /// </summary>
    public class KgnpaiseTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;

        public KgnpaiseTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLoginAceptaSoloLaClaveDelServidor()
        {
            using (Kgnpaise kgnpaise = new Kgnpaise())
            {
                kgnpaise.Set_Appserver("localhost", servidor.Puerto);
                object datos;
                string error;
                // A wrong key is expected to give code 1 with the server's text. A correct login
                // on the same object then gives 0 and echoes the user.
                Assert.Equal(1, kgnpaise.ProgramLogin(new object[] { Servidor.Usuario, "otra" }, out datos, out error));
                Assert.Equal("Usuario o clave incorrectos", error);
                Assert.Equal(0, kgnpaise.ProgramLogin(new object[] { Servidor.Usuario, Servidor.Clave }, out datos, out error));
                Assert.Equal(new object[] { Servidor.Usuario }, datos);
            }
            // Port 1 is assumed to have no listener. A failed connection is expected to come back
            // as code 1 with a non-empty error, not as an exception.
            using (Kgnpaise sinServidor = new Kgnpaise())
            {
                sinServidor.Set_Appserver("localhost", "1");
                object datos;
                string error;
                Assert.Equal(1, sinServidor.ProgramLogin(new object[] { Servidor.Usuario, Servidor.Clave }, out datos, out error));
                Assert.NotEmpty(error);
            }
        }

        [Fact]
        public void LeeDatosPorUnProveedor()
        {
            using (Kgnpaise kgnpaise = servidor.Conecta())
            {
                int registros;
                // The server sets RecsOut to the length of the array it receives. A count of 1
                // therefore means DBNull.Value is expected to arrive as a one-element array and
                // come back as "". A null command text concatenates to "prov:".
                object parametros = DBNull.Value;
                object propios = null;
                Assert.Equal("prov:", kgnpaise.AS_GetRecords("prov", -1, out registros, 0, null, ref parametros, ref propios));
                Assert.Equal(1, registros);
                Assert.Equal("", parametros);
                // Provider names are kept per session on the server, so only "prov", registered by
                // AS_GetRecords above, is listed.
                Assert.Equal("prov", kgnpaise.AS_GetProviderNames());
                Assert.Equal("prov", kgnpaise.AS_GetParams("prov", ref propios));
                Assert.Equal("fila", kgnpaise.AS_RowRequest("prov", "fila", 1, ref propios));
                // The server returns the length of the data array, so DBNull.Value is again
                // expected to be sent as one element.
                Assert.Equal(1, kgnpaise.AS_DataRequest("prov", DBNull.Value));
            }
        }

        [Fact]
        public void EscribeDatosPorUnProveedor()
        {
            using (Kgnpaise kgnpaise = servidor.Conecta())
            {
                int errores;
                object propios = null;
                // The server returns null and copies the delta into the owner data. The null
                // result is expected to reach the caller as DBNull.Value.
                Assert.Equal(DBNull.Value, kgnpaise.AS_ApplyUpdates("prov", "delta", 0, out errores, ref propios));
                Assert.Equal(0, errores);
                Assert.Equal("delta", propios);
                object parametros = null;
                // The server replaces the ref parameters with the command text.
                kgnpaise.AS_Execute("prov", "update t", ref parametros, ref propios);
                Assert.Equal("update t", parametros);
            }
        }

        [Fact]
        public void GenericDevuelveLoEnviado()
        {
            using (Kgnpaise kgnpaise = servidor.Conecta())
            {
                object datos;
                Assert.Equal(2, kgnpaise.Generic(new object[] { "a", 7 }, out datos));
                Assert.Equal(new object[] { "a", 7 }, datos);
                // A DBNull.Value input is expected to be sent as a one-element array, which gives
                // a count of 1.
                Assert.Equal(1, kgnpaise.Generic(DBNull.Value, out datos));
            }
        }

        [Fact]
        public void BuscarFechaServidorDaLaFechaActual()
        {
            using (Kgnpaise kgnpaise = servidor.Conecta())
            {
                // The server runs on the same machine, so its clock matches the local one. The
                // one-minute margin only absorbs call latency.
                Assert.InRange(kgnpaise.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresaLleganAlServidor()
        {
            using (Kgnpaise kgnpaise = servidor.Conecta())
            {
                kgnpaise.ActualizarSalidas("NOM001");
                kgnpaise.AsignaEmpresa(new object[] { "EMP01" });
                // These calls return nothing, so the check is that the server printed the logged
                // line. Mostro polls for it because output arrives asynchronously.
                Assert.True(servidor.Mostro("ActualizarSalidas NOM001"));
                Assert.True(servidor.Mostro("AsignaEmpresa EMP01"));
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloDaUnaRutaPorPrograma()
        {
            using (Kgnpaise kgnpaise = servidor.Conecta())
            {
                object rutas;
                kgnpaise.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "U", Servidor.Usuario, out rutas);
                // The server appends ".exe" to each program code, one path per input element and
                // in the same order.
                Assert.Equal(new object[] { "NOM001.exe", "NOM002.exe" }, rutas);
            }
        }

        [Fact]
        public void GenerarRMTCuentaLoEnviado()
        {
            using (Kgnpaise kgnpaise = servidor.Conecta())
            {
                Assert.Equal(3, kgnpaise.GenerarRMT(new object[] { "a", "b", "c" }));
            }
        }

        [Fact]
        public void EjecutarSQLDevuelveElResultadoOElError()
        {
            using (Kgnpaise kgnpaise = servidor.Conecta())
            {
                object datos;
                string error;
                Assert.Equal(0, kgnpaise.EjecutarSQL(new object[] { "select 1", "x" }, out datos, out error));
                Assert.Equal(new object[] { "select 1", "x" }, datos);
                // An empty first element makes the server return 1 with its error text instead of
                // a fault.
                Assert.Equal(1, kgnpaise.EjecutarSQL(new object[] { "" }, out datos, out error));
                Assert.Equal("Sentencia SQL vacía", error);
            }
        }

        [Fact]
        public void UnaFallaDelServidorLlegaComoCOMException()
        {
            using (Kgnpaise kgnpaise = servidor.Conecta())
            {
                object propios = null;
                // An empty provider name makes the server raise a fault. Its message is expected
                // to become the COMException message unchanged.
                COMException ex = Assert.Throws<COMException>(() => kgnpaise.AS_GetParams("", ref propios));
                Assert.Equal("Proveedor no indicado", ex.Message);
            }
        }

        [Fact]
        public void DisposeCierraLaConexion()
        {
            // This client is not in a using block because Dispose is the call under test.
            Kgnpaise kgnpaise = servidor.Conecta();
            kgnpaise.Dispose();
            Assert.Throws<COMException>(() => kgnpaise.BuscarFechaServidor());
        }
    }

    public class ReconexionTests
    {
        [Fact]
        public void TrasPerderLaSesionEjecutarSQLReconectaYGenericFalla()
        {
            // This fact needs its own server, because Reinicia kills the process and drops both
            // sessions opened before it.
            using (Servidor servidor = new Servidor())
            using (Kgnpaise primero = servidor.Conecta())
            using (Kgnpaise segundo = servidor.Conecta())
            {
                servidor.Reinicia(Servidor.Clave);
                object datos;
                string error;
                // After the restart, EjecutarSQL is expected to log in again and succeed. Generic
                // on the other client is expected to fail with the timeout text instead.
                Assert.Equal(0, primero.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
                Assert.Equal(new object[] { "select 1" }, datos);
                COMException ex = Assert.Throws<COMException>(() => segundo.Generic(new object[] { "a" }, out datos));
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            }
        }

        [Fact]
        public void SiElNuevoLoginFallaEjecutarSQLDaElError()
        {
            using (Servidor servidor = new Servidor())
            using (Kgnpaise kgnpaise = servidor.Conecta())
            {
                // The server restarts with another key, so the renewed login is rejected.
                // EjecutarSQL is expected to throw with the login error rather than return 1.
                servidor.Reinicia("otra");
                object datos;
                string error;
                COMException ex = Assert.Throws<COMException>(() => kgnpaise.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
                Assert.Equal("Usuario o clave incorrectos", ex.Message);
            }
        }

        // Acorta la espera de la respuesta en el canal que Kgnpaise abrió.
        private static Kgnpaise EsperaUnSegundo(Kgnpaise kgnpaise)
        {
            // The private field is read by its name, "com". If that field is renamed, GetField
            // returns null and this line throws NullReferenceException.
            object com = typeof(Kgnpaise).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kgnpaise);
            ((IContextChannel)com).OperationTimeout = TimeSpan.FromSeconds(1);
            return kgnpaise;
        }

        [Fact]
        public void SiLaRespuestaNoLlegaATiempoApplyUpdatesYEjecutarSQLNoSeReenvian()
        {
            // The server waits 3000 ms before each reply after login, while the channels wait only
            // one second. ProgramLogin is not delayed, so Conecta still succeeds. Both calls are
            // expected to end with the timeout text rather than be sent again.
            using (Servidor servidor = new Servidor("3000"))
            using (Kgnpaise actualiza = EsperaUnSegundo(servidor.Conecta()))
            using (Kgnpaise ejecuta = EsperaUnSegundo(servidor.Conecta()))
            {
                int errores;
                object propios = null;
                COMException ex = Assert.Throws<COMException>(() => actualiza.AS_ApplyUpdates("prov", "delta", 0, out errores, ref propios));
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
                object datos;
                string error;
                ex = Assert.Throws<COMException>(() => ejecuta.EjecutarSQL(new object[] { "update t" }, out datos, out error));
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            }
        }
    }
}
