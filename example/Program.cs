// Does the part of the Delphi Kactus client (the COM host, not on these machines): creates the gateway and calls it.
// dotnet run --project example -- localhost:8090 KNmInFogWCF USER PASSWORD PROVIDER VALUE...
using System;
using System.Linq;
using KactusFogBridge;

class Program
{
    /// <summary>
    /// Renders nested object arrays in braces and null as "null"; {"a", {1, 2}} prints as {a, {1,
    /// 2}}.
    /// </summary>
    static string Mostrar(object valor)
    {
        return valor is object[] arreglo ? "{" + string.Join(", ", arreglo.Select(Mostrar)) + "}" : valor?.ToString() ?? "null";
    }

    static int Main(string[] args)
    {
        AppServerGateway gateway = new AppServerGateway();
        gateway.Set_Appserver(args[0], args[1]);
        int login = gateway.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
        Console.WriteLine("ProgramLogin: {0} {1} {2}", login, Mostrar(datos), error);
        // A result of 1 means the login failed, so there is no session for the provider calls
        // below.
        if (login == 1)
            return 1;
        Console.WriteLine("AS_GetProviderNames: " + Mostrar(gateway.AS_GetProviderNames()));
        object ownerData = null;
        // Each argument after the provider name becomes one element of the delta.
        object delta = args.Skip(5).ToArray<object>();
        gateway.AS_ApplyUpdates(args[4], delta, -1, out int errores, ref ownerData);
        Console.WriteLine("AS_ApplyUpdates: {0} {1} errores", Mostrar(delta), errores);
        object parametros = DBNull.Value;
        object filas = gateway.AS_GetRecords(args[4], -1, out int registros, 0, "", ref parametros, ref ownerData);
        Console.WriteLine("AS_GetRecords: {0} ({1} registros)", Mostrar(filas), registros);
        Console.WriteLine("BuscarFechaServidor: " + gateway.BuscarFechaServidor());
        gateway.Dispose();
        return 0;
    }
}
