using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KBpParamBD;
using Xunit;

namespace KBpParamBD.Tests
{
    /// <summary>
    /// Drives KBpParam as the COM client does, against the app server stand-in started in this
    /// process on free loopback ports: one with the default inactivity limit, one with a limit of
    /// one second for the reconnect cases.
    /// </summary>
    public class KBpParamTests
    {
        static readonly int Port = StartServer(600);
        static readonly int IdlePort = StartServer(1);

        static int StartServer(int idleSeconds)
        {
            return ((IPEndPoint)AppServer.Program.Start(0, idleSeconds).LocalEndpoint).Port;
        }

        static KBpParam Open(int port)
        {
            KBpParam server = new KBpParam();
            server.Set_Appserver("net.tcp://localhost:" + port + "/", "KBpParamWCF");
            return server;
        }

        static KBpParam Connect(int port, string password = "clave")
        {
            KBpParam server = Open(port);
            server.ProgramLogin(new object[] { "usuario", password }, out object dataOut, out string error);
            return server;
        }

        static void WaitPastIdleLimit()
        {
            Thread.Sleep(2500);
        }

        /// <summary>
        /// Gives the call one second on the client while the stand-in holds the request at its log
        /// line, as a server still working would, then lets the server finish it.
        /// </summary>
        static COMException TimeOutWhileServerWorks(KBpParam server, Action call)
        {
            ((IContextChannel)typeof(KBpParam).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromSeconds(1);
            TextWriter output = Console.Out;
            HeldOutput held = new HeldOutput();
            Console.SetOut(held);
            try
            {
                return Assert.Throws<COMException>(call);
            }
            finally
            {
                // Released is set before Console.Out is restored, so the held server thread goes
                // on to finish the request the client has already given up on.
                held.Released.Set();
                Console.SetOut(output);
            }
        }

        /// <summary>Console output on which each line waits until Released, five seconds at most.</summary>
        class HeldOutput : TextWriter
        {
            public readonly ManualResetEventSlim Released = new ManualResetEventSlim();

            public override Encoding Encoding => Encoding.UTF8;

            /// <summary>
            /// Only WriteLine(string) is overridden. Other writes fall to TextWriter's base
            /// methods, which output nothing, so all text written here is dropped.
            /// </summary>
            public override void WriteLine(string value)
            {
                // The five-second cap lets a held thread go on even if Released is never set. Once
                // it is set, it stays set and later lines pass straight through.
                Released.Wait(5000);
            }
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrReason()
        {
            KBpParam server = Open(Port);

            // Open alone leaves the session logged out. The empty password is refused with 1, and
            // the same object can still log in afterwards.
            Assert.Equal(1, server.ProgramLogin(new object[] { "usuario", "" }, out object dataOut, out string error));
            Assert.Equal("Usuario o clave no válidos", error);

            Assert.Equal(0, server.ProgramLogin(new object[] { "usuario", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "usuario" }, (object[])dataOut);
        }

        [Fact]
        public void ProviderData_AppliedRowsComeBack()
        {
            KBpParam server = Connect(Port);
            object ownerData = null;
            object[] rows = { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };

            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Datos", rows, 0, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            object parameters = DBNull.Value;
            object records = server.AS_GetRecords("Datos", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(rows, (object[])records);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);

            Assert.Equal(new object[] { "" }, (object[])server.AS_GetParams("Datos", ref ownerData));

            parameters = new object[] { "p" };
            server.AS_GetRecords("Datos", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "p" }, (object[])server.AS_GetParams("Datos", ref ownerData));
        }

        [Fact]
        public void ProviderCalls_ReachTheServer()
        {
            KBpParam server = Connect(Port);
            object ownerData = null;
            server.AS_ApplyUpdates("Nombres", new object[] { "fila" }, 0, out int errorCount, ref ownerData);
            // The comma-joined names also include other tests' providers, so only membership is
            // checked.
            Assert.Contains("Nombres", ((string)server.AS_GetProviderNames()).Split(','));

            object parameters = new object[] { "a", 1 };
            server.AS_Execute("Nombres", "UPDATE nombres SET activo = 1", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "a", 1 }, (object[])server.AS_GetParams("Nombres", ref ownerData));

            // DBNull.Value as Data comes back as {""}, as with parameters, while AS_RowRequest
            // returns its plain string unchanged.
            Assert.Equal(new object[] { "" }, (object[])server.AS_DataRequest("Nombres", DBNull.Value));
            Assert.Equal("fila", server.AS_RowRequest("Nombres", "fila", 0, ref ownerData));
        }

        [Fact]
        public void ProgramCalls_ReturnTheServerAnswers()
        {
            KBpParam server = Connect(Port);

            // Generic returns the length of what it echoes: DBNull.Value arrives as {""}, so 1.
            Assert.Equal(1, server.Generic(DBNull.Value, out object genericOut));
            Assert.Equal(new object[] { "" }, (object[])genericOut);
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            server.BuscarPathProgramaArreglo(new object[] { "NM001" }, "", "A", "usuario", out object path);
            Assert.Equal(new object[] { "NM001" }, (object[])path);
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
            server.AsignaEmpresa(new object[] { "01" });
            server.ActualizarSalidas("NM001");

            object[] statement = { "SELECT nombre FROM empleados WHERE codigo = @codigo", 7 };
            Assert.Equal(0, server.EjecutarSQL(statement, out object sqlOut, out string sqlError));
            Assert.Equal(statement, (object[])sqlOut);
            // Only an empty first element makes EjecutarSQL fail with 1; any other statement is
            // echoed back with 0.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out sqlOut, out sqlError));
            Assert.Equal("Sentencia vacía", sqlError);
        }

        [Fact]
        public void ServerFaults_ReachTheCallerAsComException()
        {
            object ownerData = null;
            object parameters = DBNull.Value;
            KBpParam server = Connect(Port);
            COMException unknown = Assert.Throws<COMException>(() => server.AS_GetRecords("NoExiste", -1, out int recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Proveedor NoExiste no existe", unknown.Message);

            // Without ProgramLogin, this session's loggedIn stays false, so CheckLogin faults the
            // first call.
            KBpParam notLoggedIn = Open(Port);
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => notLoggedIn.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void DroppedSession_ReconnectsWithTheLastLogin()
        {
            KBpParam server = Connect(IdlePort);
            object ownerData = null;
            server.AS_ApplyUpdates("Reconexion", new object[] { "fila" }, 0, out int errorCount, ref ownerData);
            WaitPastIdleLimit();

            object parameters = DBNull.Value;
            // A new connection gets a new KBpParamService with loggedIn false. This call
            // succeeding therefore shows the login was repeated on the new session, and the static
            // rows survive the drop.
            Assert.Equal(new object[] { "fila" }, (object[])server.AS_GetRecords("Reconexion", -1, out int recsOut, 0, "", ref parameters, ref ownerData));
            WaitPastIdleLimit();

            // The second wait checks that recovery works again after a session that was itself a
            // reconnect.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out object sqlOut, out string sqlError));
        }

        [Fact]
        public void ClientTimeout_IsReportedAndTheCallNotSentAgain()
        {
            KBpParam server = Connect(Port);
            object ownerData = null;
            // The rows are static, so if AS_ApplyUpdates had been sent twice, "Demora" would hold
            // two rows and the one-element check below would fail.
            COMException apply = TimeOutWhileServerWorks(server, () => server.AS_ApplyUpdates("Demora", new object[] { "fila" }, 0, out int errorCount, ref ownerData));
            Assert.Contains("El tiempo de inactividad ha sido superado", apply.Message);
            object parameters = DBNull.Value;
            Assert.Equal(new object[] { "fila" }, (object[])server.AS_GetRecords("Demora", -1, out int recsOut, 0, "", ref parameters, ref ownerData));

            TimeOutWhileServerWorks(server, () => server.EjecutarSQL(new object[] { "UPDATE empleados SET activo = 1" }, out object sqlOut, out string sqlError));
        }

        [Fact]
        public void DroppedSession_WithoutReconnect_ThrowsComException()
        {
            KBpParam server = Connect(IdlePort);
            object ownerData = null;
            object parameters = null;
            WaitPastIdleLimit();
            // Unlike AS_GetRecords in the reconnect case, AS_Execute is expected to throw after
            // the drop.
            Assert.Throws<COMException>(() => server.AS_Execute("Reconexion", "", ref parameters, ref ownerData));

            server = Connect(IdlePort);
            WaitPastIdleLimit();
            COMException generic = Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out object dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", generic.Message);

            server = Connect(IdlePort, "");
            WaitPastIdleLimit();
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => server.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KBpParam server = Connect(Port);
            server.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
        }
    }
}
