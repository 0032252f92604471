/*
 * WCF contract for merchant products with the same shape as the customer contract: a filtered
 * query on vw_Product, then detail, add, update and delete on tblM_Company_Merchant_Product, each
 * taking em first and returning an OutputModel.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface IProductV1Service
    {
        [OperationContract]
        OutputModel getProductFilter(string em, vw_Product x);

        [OperationContract]
        OutputModel getProductDetail(string em, tblM_Company_Merchant_Product x);

        [OperationContract]
        OutputModel addProduct(string em, tblM_Company_Merchant_Product x);

        [OperationContract]
        OutputModel updateProduct(string em, tblM_Company_Merchant_Product x);

        [OperationContract]
        OutputModel deleteProduct(string em, tblM_Company_Merchant_Product x);
    }
}
