using Newtonsoft.Json;
using PribeTec.INT.Script.Gateway.Crypto;
using PribeTec.INT.Model.Service;
using System;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using PribeTec.INT.Model.Liminal.Wallet;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Liminal.Address;

namespace PribeTec.INT.Script.Service
{
    public static class Common
    {
        /// <summary>
        /// Held while a counter or a balance is read, changed and saved, so that two calls of this
        /// program never read the same value.
        /// </summary>
        public static readonly object saveLock = new object();

        /// <summary>
        /// Gives a six-digit code from 000000 to 999999, zero-padded; for example 42 becomes
        /// "000042".
        /// </summary>
        public static string getOTPCode()
        {
            int rInt;
            using (RandomNumberGenerator r = RandomNumberGenerator.Create())
            {
                byte[] buf = new byte[4];
                r.GetBytes(buf);
                // The four random bytes are read as an unsigned int and reduced modulo one
                // million.
                rInt = (int)(BitConverter.ToUInt32(buf, 0) % 1000000);
            }

            // In the "dev" environment the code is always "000000", whatever was drawn.
            if(KeyModel.QRYPTO_ENVIRONMENT == "dev")
            {
                return "000000";
            }
            else
            {
                return rInt.ToString("000000");
            }
        }

        /// <summary>
        /// Asks the provider for a range of deposit addresses for the wallet, then stores each
        /// address and moves the wallet's path index forward. Does nothing unless the wallet exists
        /// with Type "Deposit".
        /// </summary>
        public static void generateManyDynamicAddresses(tblM_Wallet w)
        {
            DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);

            try
            {
                tblM_Wallet wa = db.tblM_Wallet.Where(p => p.Type == "Deposit" && p.WalletID == w.WalletID).FirstOrDefault();

                if (wa != null)
                {
                    GenerateManyAddressRequest req = new GenerateManyAddressRequest();
                    GenerateManyAddressRequest.Wallet req_w = new GenerateManyAddressRequest.Wallet();
                    req_w.coin = w.Coin.ToLower();
                    // A null LiminalWalletID becomes 0 here.
                    req_w.walletId = Convert.ToInt32(w.LiminalWalletID);
                    req_w.allToken = true;
                    req.wallet = req_w;
                    GenerateManyAddressRequest.Path req_p = new GenerateManyAddressRequest.Path();
                    tblM_Setting_Address_Path r = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == w.LiminalWalletID && p.Coin == w.Coin).FirstOrDefault();
                    // On the first run a path row is created at index -1 (nothing stored yet), and
                    // the range asked for is 0 to 100.
                    if (r == null)
                    {
                        tblM_Setting_Address_Path rr = new tblM_Setting_Address_Path();
                        rr.Coin = w.Coin;
                        rr.LatestPathIndex = -1;
                        rr.LiminalWalletID = w.LiminalWalletID;
                        db.tblM_Setting_Address_Path.Add(rr);
                        db.SaveChanges();
                        req_p.startIndex = 0;
                        req_p.endIndex = req_p.startIndex + 100;
                    }
                    else
                    {
                        // Later runs start one past the stored index: a stored 100 gives 101 to
                        // 201.
                        req_p.startIndex = Convert.ToInt32(r.LatestPathIndex) + 1;
                        req_p.endIndex = req_p.startIndex + 100;
                    }
                    req.path = req_p;
                    GenerateManyAddress200Response x = LiminalService.generateManyAddresses(req);
                    if (x != null)
                    {
                        if (x.success)
                        {
                            for (int i = 0; i < x.data.Count; i++)
                            {
                                tblM_Address_Dynamic a = new tblM_Address_Dynamic();
                                a.AddressID = Guid.NewGuid().ToString();
                                a.Coin = w.Coin;
                                a.LiminalWalletID = w.LiminalWalletID;
                                a.AddressType = "Deposit";
                                a.Address = x.data[i].address;
                                a.Fullpath = x.data[i].path;
                                // The numeric index is the third slash-separated part of the path;
                                // for example "a/b/57" gives 57.
                                string[] p = a.Fullpath.Split('/');
                                a.Path = Convert.ToInt32(p[2]);
                                a.DateCreated = DateTime.Now;
                                a.isActive = 1;
                                a.isInUse = 0;
                                a.isFreeze = 0;
                                db.tblM_Address_Dynamic.Add(a);
                                // Each address is saved on its own together with the path index it
                                // took, so a failure part-way keeps the addresses already added and
                                // the next run starts after the last of them.
                                db.tblM_Setting_Address_Path.Where(q => q.LiminalWalletID == w.LiminalWalletID && q.Coin == w.Coin).FirstOrDefault().LatestPathIndex = Convert.ToInt32(a.Path);
                                db.SaveChanges();
                            }

                            // The stored index becomes the requested endIndex, whatever count of
                            // addresses came back. The path row is assumed to exist because it was
                            // created above when missing.
                            db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == w.LiminalWalletID && p.Coin == w.Coin).FirstOrDefault().LatestPathIndex = req.path.endIndex;
                            // Exceptions are swallowed below, so callers never learn that a run
                            // failed; rows saved before the failure stay, and the stored index
                            // points at the last of them.
                            db.SaveChanges();
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
