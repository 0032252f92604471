/*
 * Carries one withdrawal as a flat record with company, merchant, coin or token, target address,
 * amount and fee, approval and vendor details, using only auto-properties with no checks. Unlike
 * the transfer record it has an AddressID next to Address, and it has no approval-need or
 * fee-inclusion flags.
 */
namespace PribeTec.INT
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;

    // vw_Withdraw
    public class vw_Withdraw
    {
        public long ID { get; set; }
        public string WithdrawID { get; set; }
        public string CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string MerchantID { get; set; }
        public string MerchantName { get; set; }
        public string BalanceID { get; set; }
        public string Symbol { get; set; }
        public string CoinID { get; set; }
        public string Coin { get; set; }
        public Nullable<int> isToken { get; set; }
        public string TokenID { get; set; }
        public string Token { get; set; }
        public string NetworkType { get; set; }
        public string AddressID { get; set; }
        public string Address { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Amount, GasFee, Commision, NetworkFee and Total are independent decimals, and nothing
        /// here computes Total.
        /// </summary>
        public Nullable<decimal> GasFee { get; set; }
        public Nullable<decimal> Commision { get; set; }
        /// <summary>
        /// CommisionInPercentage is a double, so mixing it with the decimal fields needs an
        /// explicit cast in C#.
        /// </summary>
        public Nullable<double> CommisionInPercentage { get; set; }
        public Nullable<decimal> Total { get; set; }
        public Nullable<int> isActive { get; set; }
        /// <summary>
        /// isActive and isTransferred are nullable int flags; a null is neither 0 nor 1 and fails a
        /// lifted == 1 test.
        /// </summary>
        public Nullable<int> isTransferred { get; set; }
        public string StatusMessage { get; set; }
        public string Status { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedByFirstName { get; set; }
        public string CreatedByLastName { get; set; }
        /// <summary>
        /// DateApproved and the ApprovedBy fields stay null until set.
        /// </summary>
        public Nullable<System.DateTime> DateApproved { get; set; }
        public string ApprovedBy { get; set; }
        public string ApprovedByFirstName { get; set; }
        public string ApprovedByLastName { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }

        public string PartnerReferenceID { get; set; }
        public string ReceiptURL { get; set; }
        public string TokenImageURL { get; set; }
        public string CoinImageURL { get; set; }

        public string Description { get; set; }
        /// <summary>
        /// Param1 to Param5 are free strings whose meaning the class does not fix.
        /// </summary>
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }

        public Nullable<decimal> NetworkFee { get; set; }

        public string VendorName { get; set; }
        public string VendorReferenceID { get; set; }
        public string VendorAssetID { get; set; }
    }
}
