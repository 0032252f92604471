/*
 * Checks user, admin and API credentials against database rows, passes strings through the
 * Sec.Secure helpers, and repairs one vendor's invoice payment rows. Every database call uses the
 * one DBEntities context the instance holds, so rows loaded by one call stay tracked for a later
 * SaveChanges on the same object. Credential checks return true only for a matching row and false
 * on any exception.
 */
using PribeTec.INT.Model.Service;
using PribeTec.INT.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using PribeTec.INT.Script.Gateway.Crypto;

namespace PribeTec.INT.Script
{
   public class Security : ISecurity
   {
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);

        OutputModel op = new OutputModel();

        /// <summary>
        /// Copies the invoice's Param2 into each payment row of one vendor that lacks an
        /// ExternalAddress. For the two coin values handled, it also prefixes the invoice's
        /// ReceiptURL to make a full transaction-page link on both rows.
        /// </summary>
        public void repairInvoicePayment()
        {            
            List<tblT_Invoice_Payment> lst = db.tblT_Invoice_Payment.Where(p => p.VendorName == "Fireblocks").ToList();

            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i].ExternalAddress == null)
                {
                    string iid = lst[i].InvoiceID;

                    tblT_Invoice d =  db.tblT_Invoice.Where(p => p.InvoiceID == iid).FirstOrDefault();
                    if (d != null)
                    {
                        lst[i].ExternalAddress = d.Param2;
                        if (d.Coin == "Tron")
                        {
                            lst[i].ReceiptURL = "https://tronscan.org/#/transaction/" + d.ReceiptURL;
                            // Written back so the invoice and the payment hold the same link.
                            d.ReceiptURL = lst[i].ReceiptURL;
                        } else if(d.Coin == "Binance")
                        {
                            lst[i].ReceiptURL = "https://www.bscscan.com/tx/" + d.ReceiptURL;
                            d.ReceiptURL = lst[i].ReceiptURL;
                        }
                    }

                    // Saves once for each row lacking an address, even when no invoice matched.
                    db.SaveChanges();
                }
            }
        }

        public bool validateUser(string email, string passw)
        {
            try
            {
                // The password is converted first, so the stored Password must be in the form
                // APPtoDB returns.
                passw = Sec.Secure.APPtoDB(passw);

                // Inactive, unverified or banned accounts never match, even with the right
                // password.
                tblM_User d = db.tblM_User.Where(p => p.Email == email && p.Password == passw && p.isActive == 1 && p.isVerified == 1 && p.isBanned == 0).FirstOrDefault();
                if (d != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Query or conversion failures look the same as wrong credentials.
                return false;
            }
        }

        public bool validateAdmin(string email, string passw)
        {
            try
            {
                passw = Sec.Secure.APPtoDB(passw);

                // Same rules as validateUser, checked against the admin table.
                tblM_Admin d = db.tblM_Admin.Where(p => p.Email == email && p.Password == passw && p.isActive == 1 && p.isVerified == 1 && p.isBanned == 0).FirstOrDefault();
                if (d != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool validateAPI(string apikey, string seckey)
        {
            try
            {
                // Both keys are compared exactly as passed, with no conversion, and only active
                // API rows that still hold a key match.
                tblM_Company_API d = db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == apikey && p.SecretKey == seckey && p.isActive == 1).FirstOrDefault();
                if (d != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This and the next seven methods pass their argument to the matching Sec.Secure method
        /// and return its result unchanged.
        /// </summary>
        public string base64Encode(string str)
        {
            return Sec.Secure.Base64Encode(str);
        }

        public string base64Decode(string str)
        {
            return Sec.Secure.Base64Decode(str);
        }

        public string encryptapp(string str)
        {
            return Sec.Secure.EncryptAPP(str);
        }

        public string decryptapp(string str)
        {
            return Sec.Secure.DecryptAPP(str);
        }

        public string encryptdb(string str)
        {
            return Sec.Secure.EncryptDB(str);
        }

        public string decryptdb(string str)
        {
            return Sec.Secure.DecryptDB(str);
        }

        public string dbtoapp(string str)
        {
            return Sec.Secure.DBtoAPP(str);
        }

        public string apptodb(string str)
        {
            return Sec.Secure.APPtoDB(str);
        }

        public void testFireblocks()
        {
            try
            {
                // Calls the service with fixed arguments and discards the result; exceptions are
                // swallowed, so nothing is reported either way.
                FireblocksService.getVaultAddressByAsset("2", "USDT_BSC_TEST");
            }
            catch (Exception)
            {

            }
        }

    }
}
