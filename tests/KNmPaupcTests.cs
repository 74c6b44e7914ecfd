/*
 * Tests KNmPaupc the way the desktop client uses it, over a real net.tcp channel to a Servidor
 * that runs in-process. xUnit builds a new server and client for each test and disposes both
 * afterwards, so no rows or logins carry over between tests. The tests check how arguments are
 * converted, such as scalar Params being wrapped, DBNull being sent as one empty string and null
 * coming back as DBNull. They also check that server faults, timeouts and an unreachable host
 * reach the caller as COMException text. Other tests check that a session dropped by the server is
 * rebuilt with the login replayed, and that a call that timed out is not sent again.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using AppServer;
using Xunit;

namespace KNmPaupcBD.Tests
{
    /// Drives KNmPaupc as the desktop client does, through Set_Appserver and the real net.tcp
    /// channel, against the stand-in server started in-process on a free port.
    public class KNmPaupcTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the listener take any free port; Port reads back the port it got.
        /// </summary>
        private readonly Servidor servidor = new Servidor("127.0.0.1", 0, new Dictionary<string, string> { { "ana", "secreto" } });
        private readonly KNmPaupc cliente = new KNmPaupc();
        /// <summary>
        /// The OwnerData passed by ref to the provider calls; no test looks at its value.
        /// </summary>
        private object owner;

        public KNmPaupcTests()
        {
            // Start must come before Set_Appserver, because Port only gives the bound port once
            // the listener is started.
            servidor.Start();
            cliente.Set_Appserver("127.0.0.1", servidor.Port.ToString());
        }

        public void Dispose()
        {
            cliente.Dispose();
            servidor.Dispose();
        }

        private int Login(string clave, out object datos, out string error)
        {
            return cliente.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
        }

        /// Logs in and applies two rows to the provider Clientes.
        private void LoginConFilas()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("secreto", out datos, out error));
            int errores;
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Clientes", new object[] { new object[] { "1", "Ana" }, new object[] { "2", "Luis" } }, 0, out errores, ref owner));
        }

        private object[] Registros(object parametros)
        {
            int registros;
            return (object[])cliente.AS_GetRecords("Clientes", -1, out registros, 0, null, ref parametros, ref owner);
        }

        /// Gives the client's channel a half-second timeout and holds the lock that the server
        /// dispatches each request under for two seconds, so that the next call times out and the
        /// server runs it afterwards.
        private Task ServidorOcupado()
        {
            // Reads the private field com by reflection to reach the channel, so renaming that
            // field breaks these tests.
            IContextChannel canal = (IContextChannel)typeof(KNmPaupc).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente);
            canal.OperationTimeout = TimeSpan.FromMilliseconds(500);
            // tomado is set only once the lock is held, so the caller's next request surely waits
            // behind it. Servidor.Responder takes this same lock before it invokes each operation.
            ManualResetEventSlim tomado = new ManualResetEventSlim();
            Task ocupado = Task.Run(() =>
            {
                lock (servidor)
                {
                    tomado.Set();
                    Thread.Sleep(2000);
                }
            });
            tomado.Wait();
            return ocupado;
        }

        [Fact]
        public void LoginAcceptsTheKnownUserAndReturnsTheServersTextOtherwise()
        {
            object datos;
            string error;
            Assert.Equal(1, Login("mala", out datos, out error));
            Assert.Equal("Usuario o clave no valida", error);
            Assert.Equal(0, Login("secreto", out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
        }

        [Fact]
        public void ProvidersWriteAndReadRows()
        {
            LoginConFilas();
            int registros;
            // An empty-string filter matches every row.
            object parametros = new object[] { "" };
            object[] filas = (object[])cliente.AS_GetRecords("Clientes", -1, out registros, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "1", "Ana" }, new object[] { "2", "Luis" } }, filas);
            Assert.Equal(2, registros);
            // The ref argument comes back as its single element "" rather than as the array that
            // was sent.
            Assert.Equal("", parametros);
            // Only Clientes exists on this new server; with more providers the names would be
            // comma-joined.
            Assert.Equal("Clientes", cliente.AS_GetProviderNames());

            object nuevos = new object[] { "3" };
            // AS_Execute stores Params for the provider, and AS_GetParams returns what was stored.
            cliente.AS_Execute("Clientes", "", ref nuevos, ref owner);
            Assert.Equal(new object[] { "3" }, (object[])cliente.AS_GetParams("Clientes", ref owner));

            Assert.Equal(new object[] { "2", "Luis" }, (object[])cliente.AS_RowRequest("Clientes", "2", 0, ref owner));
            Assert.Equal(new object[] { new object[] { "1", "Ana" } }, (object[])cliente.AS_DataRequest("Clientes", new object[] { "1" }));
            // A DBNull Data matches no key, so the result is an empty array.
            Assert.Empty((object[])cliente.AS_DataRequest("Clientes", DBNull.Value));
        }

        [Fact]
        public void GetRecordsWrapsAScalarParamsAsAnArray()
        {
            LoginConFilas();
            // The scalar "2" reaches the server as a one-element array, so the filter on the first
            // column keeps only Luis.
            Assert.Equal(new object[] { new object[] { "2", "Luis" } }, Registros("2"));
        }

        [Fact]
        public void GenericSendsDBNullAsOneEmptyString()
        {
            LoginConFilas();
            object salida;
            // The server's Generic echoes its input and returns the input's length. Getting 1 and
            // one "" back shows that DBNull travels as one empty string.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void ServerServicesAnswer()
        {
            LoginConFilas();
            // The date is taken from the server's clock, so a minute either side is allowed.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            object rutas;
            cliente.BuscarPathProgramaArreglo(new object[] { "nomina", "caja" }, "-a", "U", "ana", out rutas);
            // The server appends ".exe" to each name and, since pStParams is not empty, a space
            // and "-a".
            Assert.Equal(new object[] { "nomina.exe -a", "caja.exe -a" }, (object[])rutas);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { "a", "b", "c" }));
            // These calls only write to the server console; the test only checks that they do not
            // throw.
            cliente.ActualizarSalidas("NOMINA");
            cliente.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void EjecutarSQLAnswersASelectAndRefusesOtherText()
        {
            LoginConFilas();
            object salida;
            string error;
            // The server accepts only "SELECT * FROM name" in any letter case, so the lower-case
            // text passes.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select * from Clientes" }, out salida, out error));
            Assert.Equal(2, ((object[])salida).Length);
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "DELETE FROM Clientes" }, out salida, out error));
            Assert.Equal("Sentencia no soportada: DELETE FROM Clientes", error);
        }

        [Fact]
        public void ACallBeforeLoginRaisesTheServersFaultText()
        {
            // Before login, the server's Validar throws, and its message arrives as the
            // COMException text.
            COMException ex = Assert.Throws<COMException>(() => cliente.AS_GetProviderNames());
            Assert.Equal("Sesion no iniciada", ex.Message);
        }

        [Fact]
        public void ALostSessionIsRebuiltAndTheLoginReplayed()
        {
            LoginConFilas();
            // Closing every server connection drops the Servicio and its login, but Tablas belongs
            // to Servidor, so the two rows survive. The call can only succeed if the client opens
            // a new session and logs in again.
            servidor.EndSessions();
            Assert.Equal(2, Registros(DBNull.Value).Length);
            // A second drop checks that the rebuild works more than once and for another
            // operation.
            servidor.EndSessions();
            object salida;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT * FROM Clientes" }, out salida, out error));
            Assert.Equal(2, ((object[])salida).Length);
        }

        [Fact]
        public void ACallThatTimesOutIsReportedAndNotSentAgain()
        {
            LoginConFilas();
            Task ocupado = ServidorOcupado();
            int errores;
            COMException ex = Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("Clientes", new object[] { new object[] { "3", "Eva" } }, 0, out errores, ref owner));
            // With a 500 ms timeout against a lock held for 2000 ms, this call gives up. Here the
            // exception type and the text are joined with no separator.
            Assert.Equal("System.TimeoutExceptionEl tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            ocupado.Wait();
            // The server ran the request once the lock was freed, so there are 3 rows; a second
            // send would have made 4.
            Assert.Equal(3, Registros(DBNull.Value).Length);

            ocupado = ServidorOcupado();
            object salida;
            string error;
            ex = Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT * FROM Clientes" }, out salida, out error));
            // For EjecutarSQL the same text comes with two spaces after the type name.
            Assert.Equal("System.TimeoutException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            // Waits until the lock is released before the server is disposed.
            ocupado.Wait();
        }

        [Fact]
        public void AReplayedLoginThatIsRefusedRaisesTheServersText()
        {
            object datos;
            string error;
            // The refused login is still the one the client replays after the drop, so the
            // server's refusal text becomes the COMException message.
            Login("mala", out datos, out error);
            servidor.EndSessions();
            COMException ex = Assert.Throws<COMException>(() => Registros(DBNull.Value));
            Assert.Equal("Usuario o clave no valida", ex.Message);
        }

        [Fact]
        public void AnUnreachableServerIsReportedWithoutAThrowOnLoginAndAsCOMExceptionElsewhere()
        {
            // Binds port 0 only to learn a free port, then stops, so that nothing listens on it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            cliente.Set_Appserver("127.0.0.1", puerto);

            object datos;
            string error;
            // Login does not throw here; it returns 0 with datos set to 0 and the error in error.
            Assert.Equal(0, Login("secreto", out datos, out error));
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);

            object salida;
            COMException ex = Assert.Throws<COMException>(() => cliente.Generic(DBNull.Value, out salida));
            // Later calls throw, with the faulted-channel type name followed by the timeout text.
            Assert.StartsWith("System.ServiceModel.CommunicationObjectFaultedException", ex.Message);
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            LoginConFilas();
            // After Dispose, any call fails as COMException.
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[] { "a" }));
        }
    }
}
