// The client's part: dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using KNmPaupcBD;
using Midas;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The desktop client creates the object and calls it through its COM interfaces.
            using (KNmPaupc objeto = new KNmPaupc())
            {
                // KNmPaupc converts to both interfaces. IKNmPaupc carries the session and the
                // server services, and IAppServer carries the provider calls on that same object.
                IKNmPaupc cliente = objeto;
                IAppServer proveedores = objeto;
                // The host and port come from the command line. Login is 0 even when the server
                // can't be reached, with the text in error, so a later call may throw
                // COMException.
                cliente.Set_Appserver(args[0], args[1]);

                Object datos;
                String error;
                int login = cliente.ProgramLogin(new Object[] { args[2], args[3] }, out datos, out error);
                Console.WriteLine("Login: " + login + " " + error);
                if (login != 0)
                    return;

                int errores, registros;
                // A DBNull Params asks for every row of the provider, as the tests show.
                Object owner = null, parametros = DBNull.Value;
                // Delta is an array of rows, each an object array whose first element is the key
                // that filters match.
                proveedores.AS_ApplyUpdates("Clientes", new Object[] { new Object[] { "1", "Ana" }, new Object[] { "2", "Luis" } }, 0, out errores, ref owner);
                Object[] filas = (Object[])proveedores.AS_GetRecords("Clientes", -1, out registros, 0, null, ref parametros, ref owner);
                foreach (Object[] fila in filas)
                    Console.WriteLine("Fila: " + string.Join(", ", fila));
                Console.WriteLine("Fecha del servidor: " + cliente.BuscarFechaServidor());
            }
        }
    }
}
