/*
 * Exposes a remote WCF service to COM callers by forwarding each call through a session channel
 * (`com`) and turning failures into `COMException`. `Set_Appserver` must run before any other
 * member, because it builds the channel every method dereferences. `ProgramLogin` keeps its input
 * in `g_data_in`. When a call to `AS_ApplyUpdates`, `AS_GetRecords`, `AS_DataRequest`,
 * `AS_GetProviderNames`, `AS_GetParams`, `AS_RowRequest` or `EjecutarSQL` hits a
 * `CommunicationException`, `InicializaServer` rebuilds the channel from the stored endpoint
 * values, replays that login and retries the call once. The other methods only rethrow, and
 * `ProgramLogin` returns 0 instead.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Diagnostics.CodeAnalysis;
using Midas;

namespace KNmPaupcBD
{
    /// INTERFAZ PUBLICA
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("B86CA789-F39C-4843-84B8-31A442D3846D")]
    public interface IKNmPaupc
    {
        /// <summary>
        /// In the implementation this builds the channel that every other member calls through, so
        /// it has to be called first.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// metodos de login
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);

        /// INTERFAZ GENERERICA
        int Generic(Object pDataIN, out Object pDataOUT);

        /// <summary>
        /// Like the members below, the implementation passes this call straight to the service of
        /// the same name.
        /// </summary>
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// The implementation casts `pArrPrograma` to an object array before sending it, so callers
        /// must pass an array.
        /// </summary>
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams,
                                    string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);

    }


    /// OBJETOS COM PUBLICOS

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("9BC0D0F8-8115-4CEA-827D-71E11AF80A45")]
    [System.Runtime.InteropServices.ProgId("KNmPaupcBD.KNmPaupc")]
    public class KNmPaupc : IKNmPaupc, IAppServer, IDisposable
    {
        /// <summary>
        /// Session channel proxy, null until `Set_Appserver` runs; it is replaced whenever
        /// `Set_Appserver` or `InicializaServer` runs again.
        /// </summary>
        private ServiceReference.IKNmPaupcWCF com;
        /// <summary>
        /// Login input kept from the last `ProgramLogin` call so that `InicializaServer` can replay
        /// it on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login in `InicializaServer`; nothing else reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the `COMException` message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint values kept from `Set_Appserver` so that a rebuilt channel points at the same
        /// service.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Text appended after the exception type name when a timeout or communication failure is
        /// reported without a retry.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Parameterless so COM can create the object through its ProgId; no channel exists until
        /// `Set_Appserver` is called.
        /// </summary>
        public KNmPaupc()
        {
        }

        /// <summary>
        /// Recovery step used by the retrying catch blocks: a new channel is needed because the
        /// failed session channel cannot be reused.
        /// </summary>
        private void InicializaServer() {
            // Rebuilds the channel from the stored values, aborting the old one first.
            Set_Appserver(g_valueA, g_valueB);
            // Replays the stored login; only a result of 1 counts as failure, so the 0 that
            // `ProgramLogin` returns on a communication error or timeout lets the retry go ahead.
            if (ProgramLogin(g_data_in, out g_data_out, out  g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);            
        }
       
        public void Set_Appserver(String valueA, String valueB)
        {
            // Both values are stored before the channel is built so that `InicializaServer` can
            // later call this method again with the same arguments.
            g_valueA = valueA;
           g_valueB = valueB;      
            // The channel being replaced is aborted so that its connection is not left open.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // Each call creates a fresh channel, so any server session tied to the previous one is
            // lost and a new login is needed.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmPaupcWCF>(valueA, valueB).Channel;
        }
        
        /// SECCION DATASET
        // ResolveToDB
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
           
            // Same catch layout as the other dataset methods: faults keep the server message,
            // communication errors retry once, and everything else becomes a `COMException`.
            try
            {
                Object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into `DBNull.Value` so the COM caller receives a
                // database null variant rather than an empty one.
                if (res == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return res;
                }
                   
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {
                // The retry sits outside any try, so a second failure propagates as thrown,
                // without the `COMException` wrapping.
                InicializaServer();
                Object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return res;
                }
            }
            catch (TimeoutException ex)
            {
                // Timeouts are not retried here; the message is the type name directly followed by
                // `Message`.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                // Type name and message are joined with no separator, e.g.
                // "System.InvalidCastException" followed at once by its text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName  + ex.Message);
            }
        }

        // GetRecords
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {            
            // A null command text is sent as an empty string.
            if (CommandText==null)
                CommandText = "";

            // A `DBNull` parameter becomes "" so that the branch below wraps it as a one-element
            // array: `DBNull` gives {""}, 5 gives {5}, and an existing object array passes through
            // unchanged.
            if (Params is System.DBNull)          
                Params = "";

            // The service contract takes `Params` as an object array, while COM passes a single
            // variant.
            Object[] lvParams;
            if (Params is Object[] && !(Params is System.DBNull))
                 lvParams = (Object[])Params;
            else
            {
                lvParams = new object[1];
                lvParams[0] = Params;

            }
           
            try
            {
                Object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lvParams, ref OwnerData);
                // On success the caller's `Params` is set to ""; values the service writes back
                // into `lvParams` are not copied back.
                Params = "";
                return obj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {
                // Rebuilds the channel and logs in again before the single retry, reusing the same
                // `lvParams` array.
                InicializaServer();
                Object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lvParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here is also handled by reconnecting and
                // retrying once.
                InicializaServer();
                Object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lvParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (System.Exception ex)
            {
                // Any other failure, including one from `CommandText` or the `Params` shaping, is
                // not retried.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, Object Data)
        {
            Object[] lvData;
            // `DBNull` is sent as {""}; any other value is cast to an object array outside the
            // try, so a non-array raises `InvalidCastException` unwrapped.
            if (Data is System.DBNull)
            {
                lvData = new object[1];
                lvData[0] = "";                
            } else
                lvData = (Object[])Data;
                   
            try
            {
                // The same `lvData` array is reused if the call is retried after reconnecting.
                return com.AS_DataRequest(ProviderName, lvData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {
                // Reconnects and replays the login, then retries once.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lvData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no input, so the retry after reconnecting repeats the identical call.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// `OwnerData` is passed by reference, so whatever the service writes back reaches the COM
        /// caller, including on the retried call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {                
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {
                // Reconnects and retries once, as in the other dataset methods.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// `Row` is forwarded as received, with no `DBNull` or array reshaping.
        /// </summary>
        public object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {
                InicializaServer();
                // The retry reuses the same `OwnerData` reference, so it receives any value the
                // first attempt set.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This dataset method does not retry: a communication error becomes a `COMException`
        /// carrying only its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {                
                // `Params` and `OwnerData` are forwarded by reference, so values the service
                // returns reach the caller as given.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {                
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// INTERFAZ LOGIN

        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            // Errors the service reports come back in `p_txtError` with the return code; only
            // transport timeouts and communication errors are turned into return values here.
            try
            {
                // Stored before the call, even if the login then fails, so `InicializaServer`
                // always replays the most recent input.
                g_data_in = p_data_in;
                    Object[] dataoutApp;
                    
                    // The cast runs inside the try, so a non-array input reaches the general catch
                    // and becomes a `COMException`.
                    int resultado = com.ProgramLogin((Object[])p_data_in, out dataoutApp, out p_txtError);                    
                    // The service's object array is handed back as a single variant for COM.
                    p_data_out = dataoutApp;                    
                    return resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A communication failure is reported as return value 0 with the error text, not
                // as an exception, and `InicializaServer` does not treat 0 as a failed login.
                p_data_out = 0;//solo para manejar el caso de que p_data_out e un enum y de una excepcion
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                // A timeout is handled the same way, with the timeout message as the error text.
                p_data_out = 0; //solo para manejar el caso de que p_data_out e un enum y de una excepcion
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                // Unlike the other methods, this message is not prefixed with the exception type
                // name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// INTERFAZ GENERICA

        // Metodo generico
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] lvDataIn;
            // `DBNull` input is sent as {""}; other input must already be an object array, because
            // the cast below runs before the try.
            if (pDataIN is System.DBNull)
            {
                lvDataIn = new object[1];
                lvDataIn[0] = "";                
            }
            else
                lvDataIn = (Object[])pDataIN;
                 
            try
            {                
                Object[] dataoutobj;
                // The returned code and output array come straight from the service, with no retry
                // on any failure.
                int res = com.Generic(lvDataIn, out dataoutobj);                
                pDataOUT = dataoutobj;                
                return res;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                // A communication error is not retried here; the caller gets the type name
                // followed by `Message`.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        // Buscar Fecha del Servidor
        public DateTime BuscarFechaServidor()
        {
            // Read-only call with no arguments, reported with the type name and text separated by
            // two spaces.
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                // No reconnect is tried here, so after a dropped session the caller must call
                // `Set_Appserver` and log in again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
      
        // ActualizarSalidas
        public void ActualizarSalidas(string pStCodProg)
        {
            // Forwards the code unchanged; a null code is sent as null.
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                // Communication errors and timeouts yield the same message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        // BuscarPathProgramaArreglo
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams,
                                    string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            // `pDataOUT` is assigned only on success, since every failure path throws.
            try
            {
                Object[] dataoutobj ;

                // The cast inside the try sends a non-array `pArrPrograma` to the general catch.
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataoutobj);
                pDataOUT = dataoutobj;            
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        // GenerarRMT
        public int GenerarRMT(Object pDataIN)
        {
            // The service's integer result is returned unchanged; failures are never retried.
            try
            {
                // A null input casts to a null array and is sent as is.
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        // AsignaEmpresa
        public void AsignaEmpresa(Object pDataIN)
        {
            // One-way from the caller's view: nothing comes back except exceptions.
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        // EjecutarSQL
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            // Error text from the service comes back in `pStError` with the result code, as in
            // `ProgramLogin`.
            try
            {
                object[] pDataOutApp;

                // A non-array `pDataIN` fails here and becomes a `COMException` through the
                // general catch.
                int resultado = com.EjecutarSQL((Object[])pDataIN, out  pDataOutApp, out pStError);                
                pDataOUT = pDataOutApp;
                    return resultado;
                
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException) {
                // This non-dataset method also reconnects and retries once; the input is cast
                // again for the second call.
                InicializaServer();
                object[] pDataOutApp;

                // If the retry fails, its exception is not wrapped, because this code is outside
                // the try.
                int resultado = com.EjecutarSQL((Object[])pDataIN, out  pDataOutApp, out pStError);
                pDataOUT = pDataOutApp;
                return resultado;
            }
            catch (System.TimeoutException ex)
            {
                // Timeouts are not retried, only reported.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        

        /// <summary>
        /// Empty handler. Nothing subscribes it to a channel event.
        /// </summary>
        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// Dispose 
        public void Dispose()
        {
            // Nothing to release if `Set_Appserver` was never called.
            if (com != null)
            {
                // A faulted channel is aborted because `Close` on a faulted WCF channel throws;
                // otherwise `Close` ends the session in an orderly way.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();

                } else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
         }

    }
}
