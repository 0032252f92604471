/*
 * Carries one transfer as a flat record with company, merchant, coin or token, amount and fee,
 * approval and vendor details, using only auto-properties with no checks. Amount, GasFee,
 * Commision, NetworkFee and Total are stored side by side, and nothing here computes Total from
 * the others.
 */
namespace PribeTec.INT
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;

    // vw_Transfer
    public class vw_Transfer
    {
        public long ID { get; set; }
        public string TransferID { get; set; }
        public string CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string MerchantID { get; set; }
        public string MerchantName { get; set; }
        public string BalanceID { get; set; }
        public string CoinID { get; set; }
        public string Coin { get; set; }
        public Nullable<int> isToken { get; set; }
        public string TokenID { get; set; }
        public string Token { get; set; }
        public string Symbol { get; set; }
        public string NetworkType { get; set; }
        public string Address { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public string Currency { get; set; }
        public Nullable<decimal> GasFee { get; set; }
        public Nullable<decimal> Commision { get; set; }
        /// <summary>
        /// CommisionInPercentage is a double while the money fields are decimal, and C# has no
        /// implicit conversion between the two, so combining them needs an explicit cast.
        /// </summary>
        public Nullable<double> CommisionInPercentage { get; set; }
        public Nullable<decimal> Total { get; set; }
        public Nullable<int> isActive { get; set; }
        /// <summary>
        /// isNeedApproval and isTransferred are nullable int flags, so a null stays distinct from 0
        /// and fails a lifted test like == 1.
        /// </summary>
        public Nullable<int> isNeedApproval { get; set; }
        public Nullable<int> isTransferred { get; set; }
        public string StatusMessage { get; set; }
        public string Status { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedByFirstName { get; set; }
        public string CreatedByLastName { get; set; }
        /// <summary>
        /// The approval fields stay null until set, and the class allows them on any record.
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
        public Nullable<int> isFeeIncluded { get; set; }

        public string VendorReferenceID { get; set; }
        public string VendorName { get; set; }
        public string VendorAssetID { get; set; }
    }
}
