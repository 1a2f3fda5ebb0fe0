// Stand-in for the MIDAS type library's IAppServer interface, which can't be had here: just the seven
// AS_ members, in the signatures that KNmIncolBD.KNmIncol implements.
using System;

namespace Midas
{
    public interface IAppServer
    {
        Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData);
        Object AS_DataRequest(string ProviderName, Object Data);
        Object AS_GetProviderNames();
        Object AS_GetParams(string ProviderName, ref Object OwnerData);
        Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData);
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);
    }
}
