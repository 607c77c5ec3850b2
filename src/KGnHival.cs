/*
 * Exposes a COM-visible object that forwards each call to a WCF service channel held in com. It
 * converts COM-style arguments (plain object, DBNull) into the object[] shapes the service
 * contract expects, and turns service errors into COMException. Set_Appserver must run first,
 * since it stores host and port and builds the channel. ProgramLogin keeps its input so that
 * InicializaServer can rebuild the channel and log in again. Some methods catch
 * CommunicationException or TimeoutException, reconnect and retry once, while others report the
 * inactivity message instead. Dispose closes or aborts the channel depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KGnHivalBD
{
    /// <summary>
    /// COM clients bind to this interface through its GUID, so changing its members changes what
    /// those clients see.
    /// </summary>
    [ComVisible(true)]
    [Guid("28910A5A-7F97-42F0-9DEC-00B99F8EC943")]
    public interface IKGnHival
    {
        /// <summary>
        /// Builds the channel, so it must be called before any other member; until then com is null
        /// and every call fails with a NullReferenceException wrapped by the general catch.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }


    /// <summary>
    /// AutoDual makes every public member of the class, including the AS_ methods, visible to COM
    /// callers through the class interface.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KGnHivalBD.KGnHival")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5DF7DCDB-C91F-4BAC-8079-3C89D0C91D53")]
    public class KGnHival : IKGnHival, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy to the service, replaced on each Set_Appserver call and null before the
        /// first.
        /// </summary>
        private KGnHivalBD.ServiceReference.IHivalWcfService com;
        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer after a reconnect;
        /// g_data_out and g_Txterror only receive that replay's outputs.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended to the exception's type name when a communication failure or timeout is
        /// reported instead of retried.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// A null service result is returned as DBNull.Value. After a communication failure or
        /// timeout, the method reconnects and retries once. An exception thrown by that retry is
        /// raised inside a catch block, so the later catches do not handle it and it reaches the
        /// caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object rh = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rh == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return rh;
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // before the next one; otherwise a fault reported by the service would cause a
                // reconnect and a retry.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // If the repeated login returns 1, a COMException carrying its error text escapes
                // here and the retry below never runs.
                this.InicializaServer();

                object rh = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rh == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return rh;
                }
            }
            catch (TimeoutException)
            {
                this.InicializaServer();

                object rh = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rh == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return rh;
                }
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The service expects an object[]. An array argument is passed unchanged, DBNull becomes {
        /// "" }, and any other value is wrapped, e.g. Params = 5 gives { 5 }. A null CommandText is
        /// sent as an empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] param;

            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                Params = "";
            }

            if (Params is object[])
            {
                param = (object[])Params;
            }
            else
            {
                param = new object[1];
                param[0] = Params;
            }
            try
            {
                object rh = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);

                // The caller always gets an empty string back in Params. Whatever the service
                // wrote into param through its ref is not copied back.
                Params = "";
                return rh;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();

                object rh = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return rh;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();

                object rh = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);

                Params = "";
                return rh;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data is cast before the try block, so a value that is neither DBNull nor an object[]
        /// raises InvalidCastException directly rather than a COMException. DBNull is sent as { ""
        /// }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] param;
            if (!(Data is DBNull))
            {
                param = (object[])Data;
            }
            else
            {
                param = new object[1];
                param[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication failures are retried here. A timeout is reported through
                // InactivityMessage below.
                this.InicializaServer();

                return com.AS_DataRequest(ProviderName, param);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: a communication failure triggers one reconnect and
        /// retry, and a timeout is reported as inactivity.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData passes by ref to the service both on the first call and on the retry. Timeouts
        /// are not retried.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same reconnect-once rule as AS_GetParams. Row is forwarded without conversion.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Does not retry at all. A communication failure is rethrown with only its message,
        /// without the type name the other branches add.
        /// </summary>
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
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /*
        Metodos propios de KGN
         */



        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // Unlike the other members, communication failures and timeouts do not throw here.
            // They return 0, set p_data_out to a boxed 0 and put the exception text in p_txtError.
            try
            {
                // Stored before the cast and the call, so even an input whose login fails becomes
                // the one InicializaServer replays.
                g_data_in = p_data_in;
                object[] inp = (object[])p_data_in;
                object[] outp;
                int rh = com.ProgramLogin(inp, out outp, out p_txtError);
                p_data_out = outp;
                return rh;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Returning 0 here also means a replayed login that cannot reach the server does
                // not make InicializaServer throw, because it only checks for 1, and the caller's
                // retry then runs against the new channel.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// The channel must be rebuilt before logging in, because ProgramLogin calls through com.
        /// If ProgramLogin was never called, g_data_in is null and that null is sent as the login
        /// input.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
         }

        /// <summary>
        /// Abort drops the old channel immediately instead of waiting for a graceful close. Only
        /// the Channel of the new wrapper is kept.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }

            KactusDiscovery.ServiceWrapper<KGnHivalBD.ServiceReference.IHivalWcfService> channel = new KactusDiscovery.ServiceWrapper<KGnHivalBD.ServiceReference.IHivalWcfService>(valueA, valueB);
            com = channel.Channel;
        }

        /// <summary>
        /// DBNull becomes { "" }, and any other value is cast to object[] before the try block, so
        /// a non-array input raises InvalidCastException unwrapped. No failure is retried.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] pData;
            if (pDataIN is DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
            {
                pData = (object[])pDataIN;
            }
            try
            {
                object[] pData_out;
                int rh = com.Generic(pData, out pData_out);
                pDataOUT = pData_out;
                return rh;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures and timeouts both produce the type name followed by
                // InactivityMessage.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retries. These messages put two spaces between the type name and the text, unlike
        /// the AS_ methods.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same error mapping as BuscarFechaServidor, with no reconnect.
        /// </summary>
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
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try block here, so a non-array pArrPrograma surfaces as a
        /// COMException whose message starts with System.InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] arrsalida;
            try
            {
                object[] arr = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(arr, pStParams, pStTipUsua, pStCodUsua, out arrsalida);
                pDataOUT = arrsalida;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try block, so bad input becomes a COMException. The service's
        /// integer result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arr = (object[])pDataIN;
                return com.GenerarRMT(arr);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The same cast and error mapping as GenerarRMT, with no return value.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arr = (object[])pDataIN;
                com.AsignaEmpresa(arr);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The only one of the non-AS_ operations that reconnects and retries once on communication
        /// failures and timeouts. The cast is repeated in each catch block because pData is not
        /// known to be assigned there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pData;
            object[] pData_out;
            int salida;

            try
            {
                pData = (object[])pDataIN;
                salida = com.EjecutarSQL(pData, out pData_out, out pStError);
                pDataOUT = pData_out;
                return salida;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A failure of this reconnect or of the retried call escapes the catch block
                // uncaught by the handlers below.
                this.InicializaServer();
                pData = (object[])pDataIN;

                salida = com.EjecutarSQL(pData, out pData_out, out pStError);
                pDataOUT = pData_out;

                return salida;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();

                pData = (object[])pDataIN;
                salida = com.EjecutarSQL(pData, out pData_out, out pStError);
                pDataOUT = pData_out;
                return salida;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Calling Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
        /// com itself is left set after disposal.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion
    }
}
