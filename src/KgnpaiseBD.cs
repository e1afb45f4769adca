/*
 * Exposes a remote WCF service to COM clients. Kgnpaise implements the Midas IAppServer calls and
 * the IKgnpaise calls by forwarding each one to an IKgnpaiseWCF channel and turning failures into
 * COMException. Set_Appserver must run first, because it builds the channel every other call uses.
 * ProgramLogin should follow, because it records the login input used on reconnect. After a
 * CommunicationException, several methods call InicializaServer, which rebuilds the channel from
 * the saved address, replays the saved login and then repeats the original call once. Dispose
 * closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KgnpaiseBD.ServiceReference;

namespace KgnpaiseBD
{
   /// <summary>
   /// COM contract for the non-Midas calls; object parameters receive COM variants, and the
   /// implementation casts the ones that carry data to object[] before forwarding them.
   /// </summary>
   [ComVisible(true)]
   [Guid("5F7700B3-16D6-473D-9B37-941D3B75DA9A")]
   public interface IKgnpaise
    {
        /// <summary>
        /// Must be called before any other member, since it creates the channel that all of them
        /// use.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
        /// <summary>
        /// Returns the service's result code; the class treats 1 as a failed login, with the reason
        /// in p_txtError.
        /// </summary>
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
   /// AutoDual plus the ProgId let late-bound COM clients create the object by name and call its
   /// members; IAppServer lets a Midas client use it as its application server.
   /// </summary>
   [ComVisible(true)]
   [ClassInterface(ClassInterfaceType.AutoDual)]
   [Guid("96392215-C44F-474F-86E9-C965379FD99E")]
   [ProgId("KgnpaiseBD.Kgnpaise")]
   public class Kgnpaise : IKgnpaise, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the remote service; null until Set_Appserver runs, and replaced each time
        /// Set_Appserver or InicializaServer runs.
        /// </summary>
        private IKgnpaiseWCF com;
        /// <summary>
        /// User-facing text appended to the exception type name when a call times out or loses its
        /// connection and no retry is made.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input saved by ProgramLogin so that InicializaServer can log in again with the
        /// same data after a reconnect.
        /// </summary>
        private object g_data_in;    
        /// <summary>
        /// Output and error text of the replayed login; only g_Txterror is read, to build the
        /// exception InicializaServer throws.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Address saved by Set_Appserver and reused by InicializaServer to rebuild the channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Reconnects after a communication failure. A new channel starts a new session (the
        /// contract requires sessions), so the saved login is replayed on it before the caller
        /// repeats its request.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // ProgramLogin returns 1 both when the service rejects the login and when the new
            // channel cannot reach the service. In either case the retry is abandoned and the
            // caller receives a COMException carrying the error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;

            // Each call builds a new wrapper for the given server and port and keeps only its
            // channel.
            KactusDiscovery.ServiceWrapper<IKgnpaiseWCF> obj = new KactusDiscovery.ServiceWrapper<IKgnpaiseWCF>(pStServidor, pStPuerto);
            com = obj.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region constructores por defecto.
        /// <summary>
        /// The parameterless constructor lets COM create the object; no channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public Kgnpaise()
        {
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases the current channel; does nothing when Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel cannot be closed gracefully, and Close would throw, so it is
                // aborted instead.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    // Close can still fail while talking to the service; Abort then tears the
                    // channel down locally, so Dispose does not pass on a CommunicationException.
                    try
                    {
                        ((System.ServiceModel.IClientChannel)com).Close();
                    }
                    catch (System.ServiceModel.CommunicationException)
                    {
                        ((System.ServiceModel.IClientChannel)com).Abort();
                    }
                }
            }
        }
        #endregion

        #region IAppserver_Raw_Members

        /// <summary>
        /// Sends the client's change packet to the service and returns its result; ErrorCount and
        /// OwnerData come back through the out and ref parameters.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object pv;
            try
            {
                pv = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                
                // A null result is returned as DBNull.Value, so the COM client receives a Null
                // variant rather than an Empty one.
                if (pv == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return pv;
                }	

            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // first. Faults reported by the service are passed on as their message and never
                // trigger a reconnect.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Transport failure: reconnect, log in again and repeat the call once. The repeat
                // runs inside the catch block, so an exception it raises reaches the caller as
                // thrown. The null-to-DBNull rule applies again.
                InicializaServer();
                object pu = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pu == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return pu;
                }	
            }
            catch (System.TimeoutException ex)
            {
                // Timeouts are not retried here. The message is the exception's full type name
                // followed directly by the inactivity text, for example "System.TimeoutException"
                // plus Message with no separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                // Any other error is reported as its full type name followed by its own message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params,  ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Turns Params into the object[] the contract needs. DBNull becomes "" and is then
            // wrapped as {""}, an object[] passes through unchanged, and any other single value v
            // is wrapped as {v}; for example Params = 7 gives pD = {7}.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] pD;
            if (Params is object[])
            {
                pD = (object[])Params;
            }
            else
            {
                pD = new object[1];
                pD[0] = Params;
            }
            
            
            try
            {
                object pv = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pD, ref OwnerData);
                // Params is reset to an empty string after every successful call, so values the
                // service writes back into pD do not reach the caller.
                Params = "";
                return pv;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object pu = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pD, ref OwnerData);
                Params = "";
                return pu;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other methods, AS_GetRecords also treats a timeout as a lost
                // connection, reconnecting and retrying once.
                InicializaServer();
                object pu = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pD, ref OwnerData);
                Params = "";
                return pu;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
          
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pD;
            // A DBNull Data is sent as {""}; any other value must already be an object[]. The cast
            // runs before the try, so another type raises InvalidCastException directly instead of
            // a COMException.
            if (!(Data is System.DBNull))
            {
                pD = (object[])Data;
            }
            else
            {
                pD = new object[1];
                pD[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, pD);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single reconnect and retry as AS_ApplyUpdates; the repeated call is not
                // wrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pD);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service's provider list, with the same error mapping and single retry as
        /// AS_DataRequest.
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the request for a provider's parameters; OwnerData is passed by reference both
        /// ways.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a row request for the given provider, again with one reconnect and retry on a
        /// transport failure.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// Runs a provider command; Params and OwnerData are passed by reference so the service's
        /// values reach the caller.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);


            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // AS_Execute does not reconnect: a transport failure is reported with its message
                // only.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        #endregion
        #region IKGnpaise_members

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so a later reconnect replays exactly this
                // input even if this attempt fails.
                g_data_in = p_data_in;
				
                // p_data_in must be an object[]; another type throws InvalidCastException, which
                // the general handler turns into a COMException.
                object[] pData = (object[])p_data_in;
                object[] ppOUT;
                int p = com.ProgramLogin( pData,out ppOUT, out p_txtError);
                p_data_out = ppOUT;
                return p;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection failures and timeouts do not throw. The method returns 1, with
                // p_data_out set to 0 and the exception message as the error text, which is what
                // InicializaServer checks.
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
            catch (System.Exception ex)
            {
                // Other errors, including the null reference raised when Set_Appserver was never
                // called, become a COMException with the message only.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }
        
        public int Generic(object pDataIN, out object pDataOUT)
        {
			object[] pD;
			// Same DBNull handling as AS_DataRequest: DBNull is sent as {""}, and the cast of any
			// other value runs outside the try.
			if (pDataIN is System.DBNull)
			{
				pD = new object[1];
				pD[0] = "";
			}
			else
			{
				pD = (object[])pDataIN;
			}
            try
            {
                object[] ppOUT;
                int p=com.Generic(pD,out ppOUT);
                pDataOUT = ppOUT;
                return p;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // No reconnect here: a dropped connection is reported as the type name plus the
                // inactivity text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. From here on, messages put two spaces between the
        /// type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the program array and user data to the service and hands back its output array.
        /// The cast is inside the try, so a non-array input reaches the caller as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pD = (object[])pArrPrograma;
                object[] ppOUT;
                com.BuscarPathProgramaArreglo(pD, pStParams, pStTipUsua, pStCodUsua, out ppOUT);
                pDataOUT = ppOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the input array and returns the service's integer result; no reconnect on
        /// failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pD = (object[])pDataIN;
                return com.GenerarRMT(pD);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Forwards the input array; no value is returned, and failures use the same mapping as
        /// GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pD = (object[])pDataIN;

                com.AsignaEmpresa(pD);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Runs a request on the service and returns its code, with the output array and error text
        /// from the service.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            int pv;
            try
            {
                object[] pD = (object[])pDataIN;
                object[] pDo;
                pv = com.EjecutarSQL(pD, out pDo, out  pStError);
                pDataOUT = pDo;
                return pv;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Transport failure: reconnect and log in again, then cast and send the same input
                // once more. An exception from this repeat is not wrapped.
                InicializaServer();
                object[] pD = (object[])pDataIN;
                object[] pDo;
                pv = com.EjecutarSQL(pD, out pDo, out  pStError);
                pDataOUT = pDo;
                return pv;
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion
    }
}
