/*
 * Declares the admin contract for companies, merchants and balances: listing, detail and delete
 * for companies, filtered listing and detail for merchants, and filtered balances and balance
 * statements.
 */
using System;
using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.Admin.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface ICompanyV1Service
    {

        /// <summary>
        /// The void view methods take a view or table type and return nothing, unlike the query
        /// methods, which return an OutputModel.
        /// </summary>
        [OperationContract]
        void viewCompany(vw_Company r);

        [OperationContract]
        OutputModel getCompany(String em);

        /// <summary>
        /// Company and merchant details are looked up by a plain string id passed alongside em.
        /// </summary>
        [OperationContract]
        OutputModel getCompanyDetail(String em, String cid);

        [OperationContract]
        OutputModel deleteCompany(String em, tblM_Company adm);

        [OperationContract]
        void viewMerchant(tblM_Company_Merchant x);

        [OperationContract]
        OutputModel getMerchant(string em, MerchantFilterModel fil);

        [OperationContract]
        OutputModel getMerchantDetail(String em, String mid);

        [OperationContract]
        void viewBalance(vw_Company_Merchant_Balance x);

        [OperationContract]
        OutputModel getCompanyBalance(string em, BalanceFilterModel fil);
        
        [OperationContract]
        OutputModel getBalanceStatement(string em, tblH_User_Merchant_Balance fil);
    }

}
