// Hace la parte del cliente Delphi: crea Kgnpaise, se conecta, inicia sesión y hace cada llamada una vez.
// Uso: dotnet run --project example -- SERVIDOR PUERTO USUARIO CLAVE
using System;
using KgnpaiseBD;

/// <summary>
/// Runs every client call once against a live server and prints each result, so the calls can be
/// checked by hand. It logs in first, then reuses the same object, connection and session for the
/// provider calls (AS_*) and the other remote procedures. The ref values parametros and propios are
/// carried from one call to the next.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        // Disposing at the end of the block closes the connection; the tests expect any call made
        // after Dispose to throw COMException.
        using (Kgnpaise kgnpaise = new Kgnpaise())
        {
            // The arguments are read by position without checks, so fewer than four raise
            // IndexOutOfRangeException before any call is made.
            kgnpaise.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // The login code is printed but not checked, so every call below still runs after a
            // failed login.
            int resultado = kgnpaise.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + Texto(datos) + " " + error);

            int registros;
            // This is typed as object because the ref parameters are object. AS_Execute may
            // replace it, which is why it is printed again after that call.
            object parametros = new object[] { "p1", "p2" };
            object propios = "propios";
            // registros is an out value set by the call. parametros and propios are passed by
            // reference and may come back changed.
            object valor = kgnpaise.AS_GetRecords("prov", -1, out registros, 0, "select 1", ref parametros, ref propios);
            Console.WriteLine("AS_GetRecords: " + valor + " registros " + registros);
            Console.WriteLine("AS_DataRequest: " + kgnpaise.AS_DataRequest("prov", new object[] { "a", "b" }));
            Console.WriteLine("AS_GetParams: " + kgnpaise.AS_GetParams("prov", ref propios));
            Console.WriteLine("AS_RowRequest: " + kgnpaise.AS_RowRequest("prov", "fila", 1, ref propios));
            int errores;
            // propios is printed here because the call may overwrite it. For example, the test
            // server returns the delta as the new owner data.
            valor = kgnpaise.AS_ApplyUpdates("prov2", "delta", 0, out errores, ref propios);
            Console.WriteLine("AS_ApplyUpdates: " + valor + " errores " + errores + " propios " + propios);
            kgnpaise.AS_Execute("prov2", "update 1", ref parametros, ref propios);
            Console.WriteLine("AS_Execute: " + parametros);
            Console.WriteLine("AS_GetProviderNames: " + kgnpaise.AS_GetProviderNames());

            resultado = kgnpaise.Generic(new object[] { "x", 1 }, out datos);
            Console.WriteLine("Generic: " + resultado + " " + Texto(datos));
            Console.WriteLine("BuscarFechaServidor: " + kgnpaise.BuscarFechaServidor());
            kgnpaise.ActualizarSalidas("NOM001");
            Console.WriteLine("ActualizarSalidas: hecho");
            // The empty string and "U" are passed through as the parameter string and user type.
            // args[2], the login user, is sent again as the user code.
            kgnpaise.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "U", args[2], out datos);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
            Console.WriteLine("GenerarRMT: " + kgnpaise.GenerarRMT(new object[] { "r1", "r2", "r3" }));
            kgnpaise.AsignaEmpresa(new object[] { "EMP01" });
            Console.WriteLine("AsignaEmpresa: hecho");
            resultado = kgnpaise.EjecutarSQL(new object[] { "select 1", "x" }, out datos, out error);
            Console.WriteLine("EjecutarSQL: " + resultado + " " + Texto(datos) + " " + error);
        }
    }

    /// <summary>
    /// Formats an object array as a bracketed, comma-separated list and anything else by string
    /// concatenation, so null prints as empty. For example, { "x", 1 } gives "[x, 1]".
    /// </summary>
    static string Texto(object datos)
    {
        return datos is object[] ? "[" + string.Join(", ", (object[])datos) + "]" : "" + datos;
    }
}
