/*
 * Exposes a WCF service to COM clients. Each data method forwards its arguments to the channel
 * held in com, adapting COM values such as DBNull or non-array objects to the object arrays the
 * contract expects, and mostly reports failures as COMException. Set_Appserver must run first,
 * because it creates the channel and stores the server and port. ProgramLogin then saves the login
 * input. With those saved values InicializaServer can rebuild the channel and log in again, which
 * several methods do once after a CommunicationException before repeating their call. Service
 * faults are rethrown with the service's own message, and most timeouts with the inactivity text.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmRtilaBD
{
    /// <summary>
    /// Registered for COM under this ProgId and class GUID. AutoDual also generates a dual class
    /// interface, so clients can call the public members with either early or late binding.
    /// </summary>
    [ProgId("KNmRtilaBD.KNmRtila")]
    [Guid("68A66E93-C26D-4722-9C98-75B0F2E52E03")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmRtila : IKNmRtila, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel to the service. It is null until Set_Appserver runs, so any earlier call
        /// fails with a NullReferenceException, which the generic handlers report as a
        /// COMException.
        /// </summary>
        private KNmRtilaBD.ServiceReference.IKNmRtilaWCF com;
        /// <summary>
        /// Last login input, saved by ProgramLogin so that InicializaServer can replay the same
        /// login after reconnecting.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of that replayed login. InicializaServer does not read it further.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login. It becomes the COMException message when the replay
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Sends a delta to the service and returns its result. A null result is returned as
        /// DBNull.Value, so the COM caller receives a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                    return DBNull.Value;
                return Result;
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // first. Otherwise service-side faults would trigger a reconnect and a resend.
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects, logs in again and sends the same delta once more. An exception from
                // this second attempt is not handled by the clauses below, because they only cover
                // the try block, so it reaches the caller unconverted.
                InicializaServer();
                var Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                    return DBNull.Value;
                return Result;
            }
            catch (System.TimeoutException timeoutEx)
            {
                // The service may already have applied the batch, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                // Any other exception is reported as the type's full name immediately followed by
                // its message, with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }
        /// <summary>
        /// Normalizes COM arguments before the call. A null command text becomes an empty string.
        /// Params, which the contract types as object[], is passed as is when it already is an
        /// array, and otherwise wrapped in a one-element array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params first becomes an empty string, so the wrapping below sends a
            // one-element array holding an empty string. A string value is likewise sent as the
            // single element.
            if (Params is DBNull)
                Params = "";
            object[] oParams;
            if (Params is object[] && Params is DBNull == false)
                oParams = (object[])Params;
            else
            {
                oParams = new object[1];
                oParams[0] = Params;
            }
            try
            {
                var Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                // The caller's Params is set to an empty string after every successful read, so
                // values the service writes back into oParams are not returned through it.
                Params = "";
                return Result;
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (System.TimeoutException)
            {
                // This is the only method here that also treats a timeout as a lost session: it
                // rebuilds the channel and repeats the read once.
                InicializaServer();
                var Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// A DBNull argument becomes a one-element array holding an empty string. Any other value
        /// must be an object[]. The cast sits before the try block, so a different type raises
        /// InvalidCastException to the caller directly rather than as a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] oData;
            if (Data is DBNull == false)
                oData = (object[])Data;
            else
            {
                oData = new object[1];
                oData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, oData);
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect and retry once, as in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, oData);
            }
            catch (System.TimeoutException timeoutEx)
            {
                // The caller sees the type name and then the inactivity text, with no separator.
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }
        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }
        /// <summary>
        /// OwnerData passes through by reference, so on success the value the service returns for
        /// it reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }
        /// <summary>
        /// Row goes to the service unchanged, without the DBNull or array adaptation used for
        /// Params and Data in the methods above.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }
        /// <summary>
        /// Unlike the other provider calls, this one does not retry on a communication error. It
        /// rethrows that error as a COMException carrying only its message, so a dropped session
        /// surfaces to the caller.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }
        /// <summary>
        /// Logs in through the service and copies its output array to the COM out parameter. A
        /// communication error or timeout does not throw. Instead it returns 0, sets p_data_out to
        /// the boxed integer 0 and passes the exception message back as the error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so InicializaServer can replay the same
                // login even when this attempt fails.
                g_data_in = p_data_in;
                var cData_in = (object[])p_data_in;
                object[] arrData_out;
                var Result = com.ProgramLogin(cData_in, out arrData_out, out p_txtError);
                p_data_out = arrData_out;
                return Result;
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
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
            catch (Exception e)
            {
                // Unlike the other methods, this generic handler uses only the message, without
                // the exception type name.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }
        /// <summary>
        /// A DBNull input becomes a one-element array holding an empty string. Any other input must
        /// be an object[]. This cast also lies outside the try block, so a wrong type raises
        /// InvalidCastException uncaught.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] oDataIN;
            if (pDataIN is DBNull)
            {
                oDataIN = new object[1];
                oDataIN[0] = "";
            }
            else
            {
                oDataIN = (object[])pDataIN;
            }
            try
            {
                object[] cDataOUT;
                var Result = com.Generic(oDataIN, out cDataOUT);
                pDataOUT = cDataOUT;
                return Result;
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                // A communication error is not retried here. It is reported with the same
                // inactivity message as a timeout.
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }
        /// <summary>
        /// Returns the service's date and time. Like the methods after it up to AsignaEmpresa, it
        /// does not retry on a communication error. Its type-name messages separate the name from
        /// the following text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }
        /// <summary>
        /// Forwards the program code to the service. Nothing is returned, so success shows only as
        /// the absence of an exception.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }
        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try block, so a wrong type is
        /// reported as a COMException naming InvalidCastException. The service's output array is
        /// copied to the COM out parameter only when the call succeeds.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                var cArrPrograma = (object[])pArrPrograma;
                object[] cDataOUT;
                com.BuscarPathProgramaArreglo(cArrPrograma, pStParams, pStTipUsua, pStCodUsua, out cDataOUT);
                pDataOUT = cDataOUT;
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }
        /// <summary>
        /// Returns the service's integer result unchanged. The input must be an object[]; a DBNull
        /// or any other non-array value ends in a COMException from the cast.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                var oDataIN = (object[])pDataIN;
                return com.GenerarRMT(oDataIN);
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }
        /// <summary>
        /// Same input rule as GenerarRMT. Nothing is returned to the caller.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                var oDataIN = (object[])pDataIN;
                com.AsignaEmpresa(oDataIN);
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new System.Runtime.InteropServices.COMException(commEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }
        /// <summary>
        /// Retries once after a communication error. The input cast is repeated inside the handler
        /// because the variable from the try block is not in scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var oDataIN = (object[])pDataIN;
                object[] oDataOUT;
                var Result = com.EjecutarSQL(oDataIN, out oDataOUT, out pStError);
                pDataOUT = oDataOUT;
                return Result;
            }
            catch (System.ServiceModel.FaultException webEx)
            {
                throw new System.Runtime.InteropServices.COMException(webEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // InicializaServer itself throws a COMException when the re-login returns 1. In
                // that case the statement is not sent a second time.
                InicializaServer();
                var oDataIN = (object[])pDataIN;
                object[] oDataOUT;
                var Result = com.EjecutarSQL(oDataIN, out oDataOUT, out pStError);
                pDataOUT = oDataOUT;
                return Result;
            }
            catch (System.TimeoutException timeoutEx)
            {
                // The service may already have run the statement, so it is not run again.
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }
        /// <summary>
        /// Fixed user-facing text appended after the exception type name for timeouts and, in
        /// several methods, for communication errors.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Public parameterless constructor, needed for COM activation. It opens no channel, so
        /// Set_Appserver must be called before any other member.
        /// </summary>
        public KNmRtila() { }
        /// <summary>
        /// Rebuilds the channel with the saved server and port, then replays the saved login. Only
        /// a login result of 1 raises a COMException with the returned error text. Because
        /// ProgramLogin returns 0 on a communication error or timeout, a failed reconnect does not
        /// stop the retried call that follows.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }
        /// <summary>
        /// Stores the arguments for later reconnects and opens a new channel through
        /// ServiceWrapper. The old channel is aborted, because after a dropped connection or a
        /// timeout it is faulted and cannot be closed.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // The casts to IClientChannel here and in Dispose rely on this channel object also
            // implementing that interface, as WCF client proxies do.
            com = new ServiceWrapper<KNmRtilaBD.ServiceReference.IKNmRtilaWCF>(servidor, puerto).Channel;
        }
        void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Close would throw on a faulted channel, so a faulted channel is aborted instead. Any
        /// other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }
    }
}
