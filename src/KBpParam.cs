/*
 * Exposes a COM object that forwards each call from a COM client to a WCF service channel,
 * converting Variant arrays into object[] on the way. Set_Appserver stores the server and service
 * names and builds the channel, and ProgramLogin stores its input, so the private InicializaServer
 * can later rebuild the channel and log in again. When a call hits a CommunicationException, most
 * IAppServer methods and EjecutarSQL reconnect and repeat the call once, while the remaining
 * methods only report the error. Errors caught inside the try blocks reach the client as
 * COMException texts, and Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;

namespace KBpParamBD
{
    /// <summary>
    /// AutoDual exposes the public methods of the class itself to COM clients created through this
    /// ProgId, next to the IAppServer interface from the Midas namespace and IKBpParam.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBpParamBD.KBpParam")]
    [Guid("96B7ACA5-EC6C-47CF-8CCF-72012CB7AF1F")]
    public class KBpParam : IAppServer, IKBpParam, IDisposable
    {
        /// <summary>
        /// Appended to the exception's full type name, with no separator in the IAppServer methods
        /// and Generic and with two spaces in the later methods, e.g. "System.TimeoutException  El
        /// tiempo de inactividad...".
        /// </summary>
        private String MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs; a call made before that raises NullReferenceException
        /// inside the try, which the general catch turns into a COMException. Each reconnect
        /// replaces it.
        /// </summary>
        private KBpParamBD.ServiceReference.IKBpParamWCF com;
        /// <summary>
        /// Login payload from the most recent ProgramLogin, replayed by InicializaServer; it is
        /// stored even when the cast to object[] then fails.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Targets for the re-login output; g_Txterror becomes the COMException text when the
        /// re-login returns 1.
        /// </summary>
        Object g_data_out;
        String g_Txterror;
        /// <summary>
        /// Names from the last Set_Appserver call, reused unchanged each time InicializaServer
        /// rebuilds the channel.
        /// </summary>
        String g_Servidor;
        String g_Servicio;

        /// <summary>
        /// COM activation needs this public parameterless constructor; it leaves the channel unset,
        /// so Set_Appserver and then ProgramLogin must come before any other call.
        /// </summary>
        public KBpParam()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored names and replays the stored login; the
        /// reconnecting methods call it from their CommunicationException handler, and
        /// AS_GetRecords also from its timeout handler.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver must have been called before this; otherwise g_Servidor and g_Servicio
            // are null and the wrapper gets built with nulls.
            Set_Appserver(g_Servidor, g_Servicio);
            // ProgramLogin returns 1 on a failed login and on a communication failure or timeout
            // during this re-login, so the caller gets its error text and no retry follows.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // Thrown from inside the caller's catch block, so that method's sibling catch
                // clauses never see it and it goes straight to the COM client.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores both values before the channel is built, so a later reconnect uses the same ones;
        /// each call aborts the channel it held, often faulted, before replacing it.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_Servidor = pStServidor;
            g_Servicio = pStServicio;

            // Abort drops the channel without the closing exchange, so it does not throw when the
            // old channel is already faulted, as Close would.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }

            // Set_Appserver and Dispose cast this object to IClientChannel, so it must also
            // implement that interface.
            com = new ServiceWrapper<ServiceReference.IKBpParamWCF>(pStServidor, pStServicio).Channel;

        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop hands to the client as a
                // Variant Null rather than an empty Variant.
                if (Result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return Result;
                }
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                // FaultException carries the service's own error text and derives from
                // CommunicationException, so this clause must stay first; otherwise service-side
                // errors would trigger a reconnect and a second send.
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                //Se ha superado el tiempo de inactividad. Ingrese nuevamente
                InicializaServer();
                // ErrorCount and OwnerData come from this second call. It runs inside the catch
                // block, so a second failure leaves the method as the raw WCF exception, not as a
                // COMException.
                Object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return Result;
                }
            }
            catch (TimeoutException timeProblem)
            {
                //Se ha superado el tiempo de inactividad. Ingrese nuevamente
                // The server may have applied the delta already, so it is not sent again; the
                // faulted channel reconnects on the next call.
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + MensajeInactividad);
            }
            catch (Exception oEx)
            {
                // Any other exception becomes a COMException whose text is the type name joined
                // directly to the message, e.g. "System.NullReferenceExceptionObject reference not
                // set...".
                throw new System.Runtime.InteropServices.COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string instead of null.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A VB Null becomes "", and because that is not an array, it is wrapped below into
            // {""}.
            if (Params is DBNull)
            {
                Params = "";
            }

            Object[] arrParams;
            //Convertir el objeto para que el WS pueda consumirlo.
            if ((Params is object[]) && !(Params is DBNull))
            {
                // An object[] such as {1, "x"} goes through as it is; any other single value, e.g.
                // 5, is wrapped as {5}.
                arrParams = (Object[])Params;
            }
            else
            {
                arrParams = new Object[1];
                arrParams[0] = Params;
            }

            try
            {
                // arrParams is passed by ref, so the service can return a changed array, but that
                // array stays in this method.
                Object ResultadoFinal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params always comes back as "", whatever the service did with the
                // parameters.
                Params = "";
                return ResultadoFinal;
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                //Se ha superado el tiempo de inactividad. Ingrese nuevamente
                InicializaServer();
                Object ResultadoFinal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return ResultadoFinal;
            }
            catch (TimeoutException timeProblem)
            {
                //Se ha superado el tiempo de inactividad. Ingrese nuevamente
                InicializaServer();
                // Unlike AS_ApplyUpdates, a timeout here also leads to a reconnect and a repeated
                // request with the same arguments.
                Object ResultadoFinal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return ResultadoFinal;
            }
            catch (Exception oEx)
            {
                throw new System.Runtime.InteropServices.COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] arrParams;
            //convertir el objeto para que el WS pueda consumirlo.
            if (!(Data is DBNull))
            {
                // Any non-DBNull Data must already be an object[]. The cast runs before the try,
                // so other values leave as an InvalidCastException, and a null Data goes through
                // as a null array.
                arrParams = (Object[])Data;
            }
            else
            {
                arrParams = new Object[1];
                // A VB Null turns into the one-element array {""}.
                arrParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                //Se ha superado el tiempo de inactividad. Ingrese nuevamente
                InicializaServer();
                // Repeated once on the rebuilt channel; if it fails again, the exception leaves
                // unwrapped.
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (TimeoutException timeProblem)
            {
                // A timeout only reports, with no reconnect or repeat, leaving the channel as it
                // is.
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + MensajeInactividad);

            }
            catch (Exception oEx)
            {
                throw new System.Runtime.InteropServices.COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Takes no arguments, so the repeat after a reconnect sends exactly the same
                // request.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                //Se ha superado el tiempo de inactividad. Ingrese nuevamente
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + MensajeInactividad);
            }
            catch (Exception oEx)
            {
                throw new System.Runtime.InteropServices.COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is ref, so a value returned by the service replaces the caller's.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                //Se ha superado el tiempo de inactividad. Ingrese nuevamente
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + MensajeInactividad);
            }
            catch (Exception oEx)
            {
                throw new System.Runtime.InteropServices.COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row goes through unconverted, unlike Data in AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                //Se ha superado el tiempo de inactividad. Ingrese nuevamente
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + MensajeInactividad);
            }
            catch (Exception oEx)
            {
                throw new System.Runtime.InteropServices.COMException(oEx.GetType().FullName + oEx.Message);
            }

        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This is the one IAppServer method with no reconnect. Params goes as a plain
                // object with no array conversion, and a CommunicationException below becomes a
                // COMException carrying only the WCF message, with the old channel left in place.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                //Se ha superado el tiempo de inactividad. Ingrese nuevamente
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + MensajeInactividad);
            }
            catch (Exception oEx)
            {
                throw new System.Runtime.InteropServices.COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Kept before the cast so InicializaServer can replay exactly what the client
                // sent.
                g_data_in = p_data_in;
                // A non-array input fails here inside the try and reaches the general catch, which
                // reports only the message.
                Object[] objTemp1 = (object[])p_data_in;
                Object[] objTemp2;
                //Convertir el objeto para que el WS pueda consumirlo.
                int Respuesta = com.ProgramLogin(objTemp1, out objTemp2, out p_txtError);
                p_data_out = objTemp2;
                // The service's code is passed back unchanged; InicializaServer treats 1 as a
                // failed login.
                return Respuesta;
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Communication errors and timeouts return 1, as a failed login does, with the
                // error text instead of throwing; p_data_out holds 0 and not an array.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException timeProblem)
            {
                p_data_out = 0;
                p_txtError = timeProblem.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Unlike most other methods, the text here has no type name in front of the
                // message.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] objTemp1;
            // A VB Null becomes {""}, as in AS_DataRequest.
            if (pDataIN is DBNull)
            {
                //Es un valor nulo que se envía del VB
                objTemp1 = new Object[1];
                objTemp1[0] = "";
            }
            else
            {
                // This cast runs before the try, so a non-array input leaves as an
                // InvalidCastException rather than a COMException.
                objTemp1 = (object[])pDataIN;
            }
            try
            {
                Object[] objTemp2;
                int Respuesta = com.Generic(objTemp1, out objTemp2);
                pDataOUT = objTemp2;
                return Respuesta;
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Generic never reconnects; a dropped channel is reported with the inactivity text
                // and stays dropped until a reconnecting method or Set_Appserver replaces it.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // No reconnect here either; each failure becomes a COMException, with two spaces
                // between the type name and the text.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                // Only the program code is sent; nothing is returned, so success is the absence of
                // an exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input arrives as
                // "System.InvalidCastException  " followed by the message.
                Object[] objTemp1 = (object[])pArrPrograma;
                Object[] objTemp2;
                com.BuscarPathProgramaArreglo(objTemp1, pStParams, pStTipUsua, pStCodUsua, out objTemp2);
                // The service's array goes back to the client as a Variant.
                pDataOUT = objTemp2;
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] objTemp1 = (object[])pDataIN;
                // The service's integer is returned unchanged; no code is interpreted here.
                return com.GenerarRMT(objTemp1);
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] objTemp1 = (object[])pDataIN;
                // The array is forwarded with no reply to check, so only an exception signals
                // failure.
                com.AsignaEmpresa(objTemp1);
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                Object[] objTemp1 = (object[])pDataIN;
                Object[] objTemp2;
                // The service fills pStError; this method passes it through without looking at it.
                int lnData = com.EjecutarSQL(objTemp1, out objTemp2, out pStError);
                pDataOUT = objTemp2;
                return lnData;
            }
            catch (System.ServiceModel.FaultException Mensaje)
            {
                throw new System.Runtime.InteropServices.COMException(Mensaje.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // EjecutarSQL reconnects on communication errors, then runs the same statement
                // again once; after a timeout the server may still complete it, so it is not run
                // again.
                InicializaServer();

                // pDataIN is cast again because objTemp1 from the try block is out of scope in
                // this catch.
                Object[] objTemp1 = (object[])pDataIN;
                Object[] objTemp2;
                // This repeat runs inside the catch, so a second failure, or an
                // InvalidCastException from the cast above, leaves unwrapped.
                int lnData = com.EjecutarSQL(objTemp1, out objTemp2, out pStError);
                pDataOUT = objTemp2;
                return lnData;
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                // Close on a faulted channel throws, so a faulted channel is aborted; otherwise
                // Close ends the session that the contract requires.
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

        #endregion
    }
}
