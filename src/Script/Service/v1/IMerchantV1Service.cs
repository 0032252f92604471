/*
 * WCF contract whose four operations have the same names and signatures as the first four of
 * Service.App.v1.IMerchantV1Service; neither attribute sets Name or Namespace, so both contracts
 * get the same default contract name and namespace.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.v1
{
    [ServiceContract]
    public interface IMerchantV1Service
    {
        [OperationContract]
        OutputModel getMerchantFilter(string em, MerchantFilterModel fil);

        [OperationContract]
        OutputModel addMerchant(string em, tblM_Company_Merchant adm);

        [OperationContract]
        OutputModel getMerchantDetail(string em, string mid);

        [OperationContract]
        OutputModel deleteMerchant(string em, tblM_Company_Merchant adm);
    }
}
