// STAND-IN: the operations of the stand-in application server, one object for each session.
// Plain answers, each computed from its input over in-memory tables shared by the server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KNmPaupcBD.ServiceReference;

namespace AppServer
{
    internal class Servicio : IKNmPaupcWCF
    {
        private readonly Servidor servidor;
        private string usuario;
        private object empresa;

        public Servicio(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// The provider's rows, after checking that the session has logged in.
        private List<object[]> Tabla(string ProviderName)
        {
            Validar();
            if (ProviderName == null || !servidor.Tablas.ContainsKey(ProviderName))
                throw new KeyNotFoundException("Proveedor desconocido: " + ProviderName);
            return servidor.Tablas[ProviderName];
        }

        private void Validar()
        {
            if (usuario == null)
                throw new InvalidOperationException("Sesion no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            if (pDataIN != null && servidor.Usuarios.TryGetValue(Convert.ToString(pDataIN[0]), out clave) && Equals(clave, pDataIN[1]))
            {
                usuario = (string)pDataIN[0];
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = null;
            pStError = "Usuario o clave no valida";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Validar();
            if (!servidor.Tablas.ContainsKey(ProviderName))
                servidor.Tablas[ProviderName] = new List<object[]>();
            servidor.Tablas[ProviderName].AddRange(((object[])Delta).Cast<object[]>());
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object filtro = Params[0];
            IEnumerable<object[]> filas = Tabla(ProviderName).Where(f => Equals(filtro, "") || Equals(f[0], filtro));
            object[] resultado = (Count < 0 ? filas : filas.Take(Count)).ToArray<object>();
            RecsOut = resultado.Length;
            return resultado;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Tabla(ProviderName).Where(f => Data.Contains(f[0])).ToArray<object>();
        }

        public object AS_GetProviderNames()
        {
            Validar();
            return string.Join(",", servidor.Tablas.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Validar();
            object parametros;
            servidor.Parametros.TryGetValue(ProviderName, out parametros);
            return parametros;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Tabla(ProviderName).FirstOrDefault(f => Equals(f[0], Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Validar();
            servidor.Parametros[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Validar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Validar();
            Console.WriteLine("Salida: " + pStCodProg + " (" + usuario + ")");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            Console.WriteLine("RMT: " + string.Join(", ", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            empresa = pDataIN[0];
            Console.WriteLine("Empresa: " + empresa + " (" + usuario + ")");
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            Match consulta = Regex.Match(Convert.ToString(pDataIN[0]), @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (consulta.Success)
            {
                pDataOUT = Tabla(consulta.Groups[1].Value).ToArray<object>();
                pStError = "";
                return 0;
            }
            pDataOUT = null;
            pStError = "Sentencia no soportada: " + pDataIN[0];
            return 1;
        }
    }
}
