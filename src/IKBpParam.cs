/*
 * Declares the COM-visible interface that KBpParam implements, covering the service address setup,
 * the login, a generic array call, the server date lookup, the array-based program lookups,
 * company assignment and SQL execution, with array data passed as Object and unpacked by the
 * implementation.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpParamBD
{
    [ComVisible(true)]
    [Guid("10832B43-9C6F-4E45-9EAE-AEF3B61FE80A")]

    public interface IKBpParam
    {
        void Set_Appserver(String pStServidor, String pStServicio);

        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);

        int Generic(Object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(String pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);

        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);

    }
}
