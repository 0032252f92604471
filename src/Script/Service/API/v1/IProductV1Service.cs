using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;


namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface IProductV1Service
    {

        /// <summary>
        /// Takes the product entity itself rather than a filter model, so any criteria must be
        /// members of tblM_Company_Merchant_Product.
        /// </summary>
        [OperationContract]
        OutputModel getProductFilter(string em, tblM_Company_Merchant_Product x);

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
