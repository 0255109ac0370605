// The COM client's part: dotnet run -- BASE_ADDRESS SERVICE USER PASSWORD
using System;
using System.Linq;
using KBpParamBD;

KBpParam server = new KBpParam();
server.Set_Appserver(args[0], args[1]);
// A result of 1 means the login was refused, with the reason in error. Otherwise user is an array
// whose first element is printed.
if (server.ProgramLogin(new object[] { args[2], args[3] }, out object user, out string error) == 1)
{
    Console.WriteLine("Login failed: " + error);
    return;
}
Console.WriteLine("Logged in as " + ((object[])user)[0]);

// ownerData is the same variable passed by ref to both provider calls, so whatever the first call
// leaves in it goes into the second.
object ownerData = null;
object[] rows = { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
server.AS_ApplyUpdates("Empleados", rows, 0, out int errorCount, ref ownerData);
Console.WriteLine("Applied " + rows.Length + " rows, " + errorCount + " errors");

object parameters = DBNull.Value;
object[] records = (object[])server.AS_GetRecords("Empleados", -1, out int recsOut, 0, "", ref parameters, ref ownerData);
Console.WriteLine(recsOut + " rows: " + string.Join("; ", records.Select(r => string.Join(", ", (object[])r))));
Console.WriteLine("Providers: " + server.AS_GetProviderNames());
Console.WriteLine("Server date: " + server.BuscarFechaServidor());

int sqlResult = server.EjecutarSQL(new object[] { "SELECT nombre FROM empleados WHERE codigo = @codigo", 1 }, out object sqlOut, out string sqlError);
Console.WriteLine("EjecutarSQL returned " + sqlResult + " " + sqlError);
// Calls made after Dispose throw, as the tests expect.
server.Dispose();
