/*
 * Exposes a COM object that forwards each call from a COM client to a session-based WCF service
 * through the channel held in com. It turns the loosely typed COM arguments into the arrays the
 * service contract expects, and it turns service errors into COMException. Set_Appserver must run
 * first to create the channel. ProgramLogin should run before any call that may reconnect, because
 * InicializaServer rebuilds the channel from the stored host and port and replays the stored login
 * payload. On a lost connection or a timeout, some methods reconnect this way and repeat the call
 * once, while the others only report the failure, mostly with the fixed inactivity text in
 * Message.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace RemoteDataBridge
{
    /// <summary>
    /// The fixed GUID gives the interface its COM identity, and registered clients bind to it.
    /// Changing the GUID or reordering these members alters the interface those clients were built
    /// against.
    /// </summary>
    [Guid("E5167739-3170-4B36-85F4-E816386D7E2D")]
    [ComVisible(true)]
    public interface IKNmRcesc
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);       
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);              
    }

    /// <summary>
    /// ComVisible together with AutoDual exposes the public methods, including the IAppServer ones,
    /// to early-bound and late-bound COM clients under the ProgId below. COM creates the object
    /// through the public parameterless constructor, so no channel exists until Set_Appserver is
    /// called.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("4516BA32-EE43-4C39-A2DE-D1F8F7D8F3D4")]
    [ProgId("KNmRcescBD.KNmRcesc")]
    public class KNmRcesc : IKNmRcesc, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The WCF channel that every call goes through. It is null until Set_Appserver runs, so a
        /// call made earlier fails with a NullReferenceException, which the catch-all blocks wrap
        /// in a COMException.
        /// </summary>
        RemoteDataBridge.ServiceReference.IDataBridgeService com;

        /// <summary>
        /// The last payload passed to ProgramLogin, kept so that InicializaServer can log in again
        /// on a new channel with the same data.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These receive the output and error text of the replayed login. g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        string g_host;
        string g_port;       
        /// <summary>
        /// Fixed inactivity text used instead of the exception's own message for most connection
        /// and timeout failures, appended to the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region IAppServer Members
        /// <summary>
        /// A null result is returned as DBNull.Value, so the COM caller receives a Null variant
        /// rather than Empty. FaultException is caught before CommunicationException because it
        /// derives from it; swapping the order would send server faults down the reconnect path.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object l_valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (l_valor == null) return System.DBNull.Value;
                return l_valor;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects, replays the login and repeats the call once. The repeat is outside
                // the try, so if it fails too, the exception reaches the COM caller as it is, not
                // as a COMException.
                InicializaServer();
                object l_valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (l_valor == null) return System.DBNull.Value;
                return l_valor;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                object l_valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (l_valor == null) return System.DBNull.Value;
                return l_valor;
            }
            catch (Exception ex)
            {
                // The type name and message are joined with no separator, for example
                // System.InvalidCastException followed directly by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalises the COM arguments for the contract's string and object[] parameters: a
            // null CommandText becomes an empty string, and Params is always sent as an array.
            if (CommandText == null) CommandText = "";
            // A DBNull Params first becomes an empty string, so it is sent as a one-element array
            // holding that string. An object[] passes through unchanged, and any other value, for
            // example 5, is wrapped as {5}.
            if (Params == System.DBNull.Value) Params = "";
            object[] l_arrmiscelaneos;
            if (Params is object[] && Params != System.DBNull.Value)
                l_arrmiscelaneos = (object[])Params;
            else
            {
                l_arrmiscelaneos = new object[1];
                l_arrmiscelaneos[0] = Params;
            }

            try
            {
                object l_valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_arrmiscelaneos, ref OwnerData);
                // Params is reset to an empty string after every successful call, so whatever the
                // service wrote back into the array is not returned to the caller. Only the
                // result, RecsOut and OwnerData come back.
                Params = "";
                return l_valor;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                object l_valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_arrmiscelaneos, ref OwnerData);
                Params = "";
                return l_valor;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();

                object l_valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_arrmiscelaneos, ref OwnerData);
                Params = "";
                return l_valor;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] l_arrmiscelaneos;
            // Only DBNull is replaced, by a one-element array holding an empty string; any other
            // Data must already be an object[]. The cast runs before the try, so a non-array value
            // raises InvalidCastException directly instead of a COMException.
            if (Data != System.DBNull.Value)
                l_arrmiscelaneos = (object[])Data;
            else
            {
                l_arrmiscelaneos = new object[1];
                l_arrmiscelaneos[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, l_arrmiscelaneos);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, l_arrmiscelaneos);
            }
            catch (System.TimeoutException ex)
            {
                // Here and in the next three methods a timeout is not retried. Only a
                // CommunicationException triggers the reconnect and the single repeat.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Unlike the other IAppServer calls, a lost connection is neither retried nor
                // reported with the inactivity text; the transport's own message is passed on.
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region ISetMyconnection
        /// <summary>
        /// Host and port are stored before the channel is built, so InicializaServer always
        /// reconnects to the endpoint from the latest call.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // Aborts the old channel, so its session is not leaked, and replaces it. Every later
            // call, retries included, goes through the new channel.
            if (com != null) ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IDataBridgeService>(host, port).Channel;                        
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }       
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public KNmRcesc()
        {
            
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the payload from the last ProgramLogin call.
        /// The retrying methods call it from their catch blocks before repeating their request
        /// once.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            int l_result = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // A result of 1 means the login was refused or did not reach the server. The reconnect
            // then stops here with that text, and the caller's call is not retried.
            if (l_result == 1)
            {
                throw new COMException(g_Txterror);
            }          
        }

        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A faulted channel cannot be closed gracefully, so it is aborted. Otherwise Close
                // ends the session normally.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        #region IKNmRcesc
        /// <summary>
        /// Passes the login payload to the service and returns its result code. On success,
        /// p_data_out holds the service's output array and p_txtError holds its message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {           
            try
            {
                // The payload is saved before the cast, so it is kept for reconnects even if it
                // turns out not to be an array. In that case the InvalidCastException becomes a
                // COMException carrying its message.
                g_data_in = p_data_in;

                object[] rows = (object[])p_data_in;
                object[] l_Valor;
                int l_result = this.com.ProgramLogin(rows, out l_Valor, out p_txtError);
                p_data_out = l_Valor;
                return l_result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Transport failures during login do not throw. They return 1, as a refused login
                // does, with the message in p_txtError, and p_data_out is set to the number 0, not
                // to an array. InicializaServer then stops with that message instead of retrying.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }            
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] rows;
            // DBNull is sent as a one-element array holding an empty string. Any other value must
            // be an object[]; the cast is outside the try, so a wrong type surfaces as
            // InvalidCastException rather than a COMException.
            if (pDataIN is DBNull)
            {
                rows = new object[1];
                rows[0] = "";
            }
            else
            {
                rows = (object[])pDataIN;
            }

            try
            {
                object[] l_Valor;
                int l_result = this.com.Generic(rows, out l_Valor);
                pDataOUT = l_Valor;
                return l_result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // There is no reconnect here: connection failures and timeouts both report the
                // type name followed directly by the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. From here on the error texts put two spaces between
        /// the exception type name and the message, for example System.TimeoutException, two
        /// spaces, then the inactivity text. Only EjecutarSQL among the following methods
        /// reconnects.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {            
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, here and in the next three methods, so a non-array
                // argument is reported as a COMException whose text starts with
                // System.InvalidCastException.
                object[] rows = (object[])pArrPrograma;
                object[] l_Valor;
                this.com.BuscarPathProgramaArreglo(rows, pStParams, pStTipUsua, pStCodUsua, out l_Valor);
                pDataOUT = l_Valor;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] rows = (object[])pDataIN;
                return this.com.GenerarRMT(rows);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
                
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] rows = (object[])pDataIN;
                com.AsignaEmpresa(rows);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the request to the service and returns its result code, along with its output
        /// array and error text.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] rows = (object[])pDataIN;  
                object[] l_Valor;
                int l_valor = com.EjecutarSQL(rows, out l_Valor, out pStError);
                pDataOUT = l_Valor;              
                return l_valor;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Both lost connections and timeouts reconnect and repeat the request once. The
                // repeat casts pDataIN again and runs outside the try, so a second failure is not
                // wrapped in a COMException.
                InicializaServer();

                object[] rows = (object[])pDataIN;
                object[] l_Valor;
                int l_valor = com.EjecutarSQL(rows, out l_Valor, out pStError);
                pDataOUT = l_Valor;
                return l_valor;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();

                object[] rows = (object[])pDataIN;
                object[] l_Valor;
                int l_valor = com.EjecutarSQL(rows, out l_Valor, out pStError);
                pDataOUT = l_Valor;
                return l_valor;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion      
    }
}
