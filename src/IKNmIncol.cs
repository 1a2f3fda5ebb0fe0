/*
 * Exposes a COM object that forwards each call to a session-based WCF service and adapts data
 * between the two sides. Set_Appserver must run first: it records the server and port and opens
 * the channel held in com. ProgramLogin then logs in and keeps its input in g_data_in. COM
 * variants arrive as object and are cast to object[], or replaced by a one-element array holding
 * "" when they are DBNull, and results go back as object. Errors are rethrown as COMException,
 * except that some methods answer a communication or timeout failure by rebuilding the channel
 * through InicializaServer, replaying the saved login and repeating the call once.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmIncolBD
{
    /// <summary>
    /// COM-visible contract that the class implements. The Guid fixes the interface identity for
    /// COM clients, so changing member order or signatures changes what existing early-bound
    /// clients bind to.
    /// </summary>
    [ComVisible(true)]
    [Guid("AAA21EE7-3E6A-4CAB-BF65-6E0E5A8E822C")]
    public interface IKNmIncol
    {
        void Set_Appserver (string valueA, string valueB);
        int ProgramLogin(object p_data_in,out object p_data_out, out string p_txtError);
        int Generic (object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL (Object pDataIN, out Object pDataOUT, out string pStError);
    }

    /// <summary>
    /// Registered under the ProgId and Guid shown. AutoDual publishes a class interface that COM
    /// clients can use both late-bound and through its vtable.
    /// </summary>
    [ComVisible(true)]
    [Guid("ED2E6B87-99E3-4F28-BED6-D49ADDA3F122")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmIncolBD.KNmIncol")]
    public class KNmIncol:IKNmIncol, Midas.IAppServer , IDisposable
    {
        /// <summary>
        /// Channel proxy to the WCF service. It is null until the first Set_Appserver, so a call
        /// made before that fails with a NullReferenceException inside the try, which the general
        /// handler raises as a COMException.
        /// </summary>
        private KNmIncolBD.ServiceReference.IKNmIncolWCF com;
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer whenever the channel
        /// is rebuilt.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Output of the most recent replayed login. Only InicializaServer writes it, and it reads
        /// it to decide whether the reconnect succeeded.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver, reused to rebuild the channel.
        /// </summary>
        private string g_server;
        private string g_port;
        /// <summary>
        /// Text used in COMExceptions for timeouts, and in some methods for communication errors.
        /// It asks the user to log in again after inactivity.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Forwards a delta to the service. On a communication or timeout failure it reconnects and
        /// repeats the call once. The repeat is not guarded by the sibling handlers, so if it fails
        /// too, the raw exception leaves the method.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            Object lResult;

            // FaultException derives from CommunicationException, so it must be caught first. A
            // fault reported by the service thus becomes a COMException without a reconnect.
            try
            {
                lResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value so that the COM caller gets a Null
                // variant rather than an Empty one.
                if (lResult == null)
                {
                    return DBNull.Value;
                }
                return lResult;
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                lResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lResult == null)
                {
                    return DBNull.Value;
                }
                return lResult;
            }
            catch (System.TimeoutException e)
            {
                // Timeouts get the same reconnect-and-repeat as communication errors here.
                // AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest instead turn
                // a timeout into the inactivity message.
                InicializaServer();
                lResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lResult == null)
                {
                    return DBNull.Value;
                }
                return lResult;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes "", a DBNull
        /// Params becomes "", and any Params that is not an object[] is wrapped in a one-element
        /// array. Example: Params = 5 is sent as [5], and Params = DBNull is sent as [""].
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params  = "";
            }
            Object[] arr_params;
            if ((Params is object[]) && !(Params is DBNull))
            {
                arr_params = (object[])Params;
            }
            else
            {
                arr_params = new object[1];
                arr_params[0] = Params;
            }

            Object lResult;

            try
            {
                lResult = com.AS_GetRecords( ProviderName,  Count, out RecsOut, Options, CommandText, ref arr_params, ref OwnerData);
                // Params is handed back to the caller as "" after each successful call. Values the
                // service writes into arr_params are not copied back.
                Params = "";
                
                return lResult;
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Reconnects and repeats once, reusing arr_params exactly as it was built above.
                InicializaServer();
                lResult = com.AS_GetRecords( ProviderName,  Count, out RecsOut, Options, CommandText, ref arr_params, ref OwnerData);
                Params = "";
                
                return lResult;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                lResult = com.AS_GetRecords( ProviderName,  Count, out RecsOut, Options, CommandText, ref arr_params, ref OwnerData);
                Params = "";
                
                return lResult;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// Only DBNull is replaced, by [""]. The cast to object[] runs outside the try, so a Data
        /// that is not an array reaches the caller as an InvalidCastException rather than a
        /// COMException.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            Object[] arr_params;
            if (!(Data is DBNull))
            {
                arr_params = (object[])Data;
            }
            else
            {
                arr_params = new object[1];
                arr_params[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arr_params);
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Communication errors reconnect and repeat once. Timeouts are not repeated but
                // are reported with the inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arr_params); 
            }
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }
        
        /// <summary>
        /// Follows the same pattern as AS_DataRequest: reconnect and repeat once on communication
        /// errors, and the inactivity message on timeouts.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }
        
        public Object AS_GetParams (string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData );
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData );
            }
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }
        
        /// <summary>
        /// The Row and OwnerData variants pass to the service unchanged, with no DBNull or array
        /// normalization.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }
        
        /// <summary>
        /// Never reconnects. A communication error is rethrown with only its own message, without
        /// the type name used by the other handlers.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute (ProviderName, CommandText, ref Params, ref OwnerData);
                return;
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e) { throw new COMException(e.Message);}
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// Rebuilds the channel and repeats the login. A login result of 1 is treated as failure
        /// and raised with the service's error text. A login that itself hits a communication or
        /// timeout error returns 0 with 0 as its output (see ProgramLogin); it is raised the same
        /// way, so the request is not repeated on a session that is not logged in.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver closes or aborts the old channel before opening a new one to the same
            // server and port. Under the session-required contract, that new channel is a new
            // session, which is why the login has to be replayed.
            Set_Appserver(g_server, g_port);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
            return;
        }

        /// <summary>
        /// Server and port are stored before the channel is replaced, so InicializaServer can later
        /// rebuild the channel from them.
        /// </summary>
        public void Set_Appserver (string valueA, string valueB)
        {

            g_server = valueA;
            g_port = valueB;
            // A new channel is created on each call. The previous one is closed as Dispose does,
            // or aborted when closing fails, as it may be broken when this runs to reconnect.
            try { Dispose(); } catch (Exception) { ((System.ServiceModel.IClientChannel)com).Abort(); }
            // Only the wrapper's Channel is kept. Dispose later casts it to IClientChannel to
            // close or abort it.
            com = new ServiceWrapper<KNmIncolBD.ServiceReference.IKNmIncolWCF>(valueA, valueB).Channel;
            return;
        }

        private void OnChannelFaulted (object sender, System.EventArgs e)
        {

        }


        /// <summary>
        /// Stores the login input before anything else so that InicializaServer can replay it.
        /// Communication and timeout errors are not raised. Instead, the method returns 0 with the
        /// boxed int 0 as output and the exception text as the error. A non-array input fails the
        /// cast and is raised as a COMException carrying only the message.
        /// </summary>
        public int ProgramLogin (Object p_data_in,out Object p_data_out, out string p_txtError)
        {
            
            try
            {
                g_data_in = p_data_in;
                Object[] arr_data_in = (object[])p_data_in;
                Object[] pp_data_out;
                // The service's return value, output array and error text pass straight to the
                // caller; this method interprets none of them.
                int pp_valor = this.com.ProgramLogin(arr_data_in,out pp_data_out,out p_txtError);
                p_data_out = pp_data_out;
                return pp_valor;
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e) 
            {                 
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e) { throw new COMException(e.Message); }
        }

        /// <summary>
        /// DBNull input is sent as [""]. Any other input is cast outside the try, so a non-array
        /// raises InvalidCastException rather than a COMException. This method never reconnects:
        /// communication and timeout errors both become the inactivity message.
        /// </summary>
        public int Generic (Object pDataIN, out Object pDataOUT)
        {
            Object[] arr_data_in;

            if (pDataIN is DBNull)
            {                
               arr_data_in = new object[1];
               arr_data_in[0] = "";
            }
            else
            {
               arr_data_in = (object[])pDataIN;                
            }
            
            try
            {
                Object[] pp_data_out;
                int pp_valor = this.com.Generic(arr_data_in,out pp_data_out);
                pDataOUT = pp_data_out;
                              
                return pp_valor;
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// The methods from here to AsignaEmpresa never reconnect. Communication and timeout errors
        /// both carry the inactivity text, and the exception type name is separated from the
        /// message by two spaces.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
                return;
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input surfaces as a COMException
                // whose text starts with the InvalidCastException type name. GenerarRMT and
                // AsignaEmpresa behave the same way.
                object[] arr_data_in = (object[])pArrPrograma;
                Object[] pp_data_out;
                com.BuscarPathProgramaArreglo(arr_data_in, pStParams, pStTipUsua, pStCodUsua, out pp_data_out);
                pDataOUT = pp_data_out;
                return;
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] arr_data_in = (object[])pDataIN;
                return com.GenerarRMT(arr_data_in);
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arr_data_in = (object[])pDataIN;
                com.AsignaEmpresa(arr_data_in);
                return;
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        

        /// <summary>
        /// Like AS_ApplyUpdates, communication and timeout errors reconnect and repeat the
        /// statement once. The input is cast again inside each handler because the locals of the
        /// try block are out of scope there.
        /// </summary>
        public int EjecutarSQL (Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                Object[] arr_data_in = (object[])pDataIN;
                Object[] pp_data_out;

                // The service assigns pStError. On the repeat path, the repeated call assigns it
                // again, so the caller sees only the text from the attempt that returned.
                int pp_valor = this.com.EjecutarSQL (arr_data_in, out pp_data_out, out pStError);
                pDataOUT = pp_data_out;

                return pp_valor;
            }
            catch (System.ServiceModel.FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                Object[] arr_data_in = (object[])pDataIN;
                Object[] pp_data_out;

                int pp_valor = this.com.EjecutarSQL(arr_data_in, out pp_data_out, out pStError);
                pDataOUT = pp_data_out;

                return pp_valor;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                Object[] arr_data_in = (object[])pDataIN;
                Object[] pp_data_out;

                int pp_valor = this.com.EjecutarSQL(arr_data_in, out pp_data_out, out pStError);
                pDataOUT = pp_data_out;

                return pp_valor;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        /// <summary>
        /// A faulted channel cannot be closed, so it is aborted instead; otherwise Close is called,
        /// and Close can throw, which Set_Appserver handles by aborting. com is not cleared, so
        /// members called after Dispose still use the closed channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted) 
                {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }            
        }
    }
}
