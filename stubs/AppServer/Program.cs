// STAND-IN: starts the stand-in application server (see Servidor.cs).
// dotnet run --project stubs/AppServer -- HOST PORT USER=PASSWORD ...
using System;
using System.Linq;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (Servidor servidor = new Servidor(args[0], int.Parse(args[1]),
                       args.Skip(2).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p[1])))
            {
                servidor.Start();
                Console.WriteLine("Servidor escuchando en net.tcp://" + args[0] + ":" + servidor.Port + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
