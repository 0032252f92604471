/*
 * Generates deposit addresses for a wallet through LiminalService, records them in
 * tblM_Address_Dynamic, and lists static and dynamic addresses as JSON. The three generate methods
 * follow one path. Each confirms a matching Deposit row in tblM_Wallet, then reads or creates the
 * tblM_Setting_Address_Path cursor for the wallet and coin. It asks the provider for the next
 * index or range, stores each returned address and then advances the cursor. The cursor's
 * LatestPathIndex is what moves successive calls on to new indexes, so each generate call reads it
 * before the request and writes it after a successful one. All methods share one database context
 * and one OutputModel, and they report outcomes through Status and Message rather than by
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script.Gateway.Crypto;

namespace PribeTec.INT.Script.Service.Admin.v1
{
    public class AddressV1Service : IAddressV1Service
    {
        /// <summary>
        /// One context lives as long as the service instance and is shared by every method, so each
        /// SaveChanges commits whatever the context is tracking at that moment, including changes
        /// an earlier call left pending.
        /// </summary>
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Every method writes Status and Message onto this one object, and the OutputModel methods
        /// return it. A property not set on a path, such as Data after a generate call, keeps
        /// whatever an earlier call on the same instance left there.
        /// </summary>
        OutputModel op = new OutputModel();

        /// <summary>
        /// Requests the index range from one past the cursor to 100 beyond that start and stores
        /// every address the provider returns. The outcome is "Wallet doesn't exist" when no
        /// Deposit wallet matches, and "failed" when the provider returns null or success is false.
        /// Any exception, including a null Coin or a LiminalWalletID outside the Int32 range, gives
        /// "error" with the exception message.
        /// </summary>
        public OutputModel generateManyDynamicAddresses(tblM_Wallet x)
        {
            try
            {
                // Only deposit wallets qualify. The check matches the caller's WalletID,
                // LiminalWalletID and Coin, which every later step uses.
                var check = db.tblM_Wallet.Where(p => p.Type == "Deposit" && p.WalletID == x.WalletID && p.LiminalWalletID == x.LiminalWalletID && p.Coin == x.Coin).FirstOrDefault();
                // The matched row is used only as an existence test; all later values come from
                // the caller's x.
                if(check != null)
                {
                    Model.Liminal.Address.GenerateManyAddressRequest request = new Model.Liminal.Address.GenerateManyAddressRequest();

                    Model.Liminal.Address.GenerateManyAddressRequest.Wallet wallet = new Model.Liminal.Address.GenerateManyAddressRequest.Wallet();

                    // Only the request carries the lowercased coin; database rows and cursor
                    // lookups use x.Coin exactly as given, so they depend on the caller's casing.
                    wallet.coin = x.Coin.ToLower();
                    wallet.walletId = Convert.ToInt32(x.LiminalWalletID);
                    wallet.allToken = true;

                    request.wallet = wallet;
                    
                    Model.Liminal.Address.GenerateManyAddressRequest.Path path = new Model.Liminal.Address.GenerateManyAddressRequest.Path();
                    
                    // The cursor is keyed by LiminalWalletID and Coin only, not WalletID, so
                    // wallet rows sharing those two values share one index sequence.
                    tblM_Setting_Address_Path getAddressPath = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == x.LiminalWalletID && p.Coin == x.Coin).FirstOrDefault();
                    if(getAddressPath == null)
                    {
                        // On first use the cursor row is created and saved before the provider
                        // call at -1 (nothing stored yet), so after a failed call the next call
                        // still starts from 0.
                        tblM_Setting_Address_Path insAddPath = new tblM_Setting_Address_Path();

                        insAddPath.Coin = x.Coin;
                        insAddPath.LatestPathIndex = -1;
                        insAddPath.LiminalWalletID = x.LiminalWalletID;

                        db.tblM_Setting_Address_Path.Add(insAddPath);
                        db.SaveChanges();

                        path.startIndex = 0;
                        // A first batch therefore requests start 0 and end 100.
                        path.endIndex = path.startIndex+100;
                    }
                    else
                    {
                        // The next start is one past the last recorded index, so a row still at
                        // -1 (no address stored yet) starts at 0, as a brand new row does.
                        path.startIndex = Convert.ToInt32(getAddressPath.LatestPathIndex) + 1;
                        // Example: LatestPathIndex 140 gives startIndex 141 and endIndex 241.
                        path.endIndex = path.startIndex + 100;
                    }

                    request.path = path;

                    var generateAddress = LiminalService.generateManyAddresses(request);
                    if (generateAddress != null)
                    {
                        if (generateAddress.success)
                        {
                            // An empty data list stores nothing, yet the step after the loop still
                            // moves the cursor to endIndex.
                            for (int i = 0; i < generateAddress.data.Count; i++)
                            {
                                tblM_Address_Dynamic a = new tblM_Address_Dynamic();

                                a.AddressID = Guid.NewGuid().ToString();
                                a.Coin = x.Coin;
                                a.LiminalWalletID = x.LiminalWalletID;
                                a.AddressType = "Deposit";
                                a.Address = generateAddress.data[i].address;
                                a.Fullpath = generateAddress.data[i].path;

                                // The third '/'-separated segment of the returned path is taken as
                                // the address index. For example, "m/0/7" splits into "m", "0" and
                                // "7" and gives 7. A path with fewer than three segments, or a
                                // non-numeric third one, throws into the catch after the earlier
                                // addresses were already saved.
                                string[] onlyPath = a.Fullpath.Split('/');
                                a.Path = Convert.ToInt32(onlyPath[2]);
                                // Local server time; the list methods sort newest first on this
                                // value.
                                a.DateCreated = DateTime.Now;
                                // New addresses start active, not in use and not frozen.
                                a.isActive = 1;
                                a.isInUse = 0;
                                a.isFreeze = 0;

                                db.tblM_Address_Dynamic.Add(a);
                                // SaveChanges runs once per address and stores LatestPathIndex at
                                // that address's index with it, so a failure partway leaves the
                                // earlier addresses stored and the next batch starts after them.
                                db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == x.LiminalWalletID && p.Coin == x.Coin).FirstOrDefault().LatestPathIndex = Convert.ToInt32(a.Path);
                                db.SaveChanges();
                            }

                            // After the loop the cursor is overwritten with the requested endIndex
                            // rather than the last stored index, so the next batch starts at
                            // endIndex + 1 whatever count came back. With start 0 and end 100, the
                            // next request begins at 101.
                            var upPath = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == x.LiminalWalletID && p.Coin == x.Coin).FirstOrDefault();
                            upPath.LatestPathIndex = request.path.endIndex;
                            db.SaveChanges();

                            op.Message = "Success generate many addresses";
                            op.Status = "success";

                        }
                        else
                        {
                            op.Message = "Something bad happen";
                            op.Status = "failed";
                        }
                        
                    }
                    else
                    {
                        op.Message = "Something bad happen";
                        op.Status = "failed";
                    }
                
                }
                else 
                {
                    op.Message = "Wallet doesn't exist";
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Follows the same checks and outcomes as generateManyDynamicAddresses, but asks for one
        /// address at the single next index. The request's path is that index number itself.
        /// </summary>
        public OutputModel generateSingleDynamicAddress(tblM_Wallet x)
        {
            try
            {
                var check = db.tblM_Wallet.Where(p => p.Type == "Deposit" && p.WalletID == x.WalletID && p.LiminalWalletID == x.LiminalWalletID && p.Coin == x.Coin).FirstOrDefault();
                if(check != null)
                {
                    Model.Liminal.Address.GenerateSingleAddressRequest request = new Model.Liminal.Address.GenerateSingleAddressRequest();

                    Model.Liminal.Address.GenerateSingleAddressRequest.Wallet wallet = new Model.Liminal.Address.GenerateSingleAddressRequest.Wallet();

                    wallet.coin = x.Coin.ToLower();
                    wallet.walletId = Convert.ToInt32(x.LiminalWalletID);
                    wallet.allToken = true;

                    request.wallet = wallet;
                
                    tblM_Setting_Address_Path getAddressPath = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == x.LiminalWalletID && p.Coin == x.Coin).FirstOrDefault();
                    if(getAddressPath == null)
                    {
                        tblM_Setting_Address_Path insAddPath = new tblM_Setting_Address_Path();

                        insAddPath.Coin = x.Coin;
                        insAddPath.LatestPathIndex = -1;
                        insAddPath.LiminalWalletID = x.LiminalWalletID;

                        db.tblM_Setting_Address_Path.Add(insAddPath);
                        db.SaveChanges();

                        // A new cursor row starts at index -1, so the first single address uses 0;
                        // the next call then asks for 1.
                        request.path = 0;
                    }
                    else
                    {
                        // Example: LatestPathIndex 57 requests index 58.
                        request.path = Convert.ToInt32(getAddressPath.LatestPathIndex) + 1;
                    }

                    var generateAddress = LiminalService.generateSingleAddress(request);
                    if (generateAddress != null)
                    {
                        if (generateAddress.success)
                        {
                            tblM_Address_Dynamic a = new tblM_Address_Dynamic();

                            a.AddressID = Guid.NewGuid().ToString();
                            a.Coin = x.Coin;
                            a.LiminalWalletID = x.LiminalWalletID;
                            a.AddressType = "Deposit";
                            a.Address = generateAddress.data.address;
                            a.Fullpath = generateAddress.data.path;

                            // The index is read from the third '/'-separated segment, as in the
                            // batch method, and a short or non-numeric path throws before anything
                            // is saved.
                            string[] onlyPath = a.Fullpath.Split('/');
                            a.Path = Convert.ToInt32(onlyPath[2]);
                            a.DateCreated = DateTime.Now;
                            a.isActive = 1;
                            a.isInUse = 0;
                            a.isFreeze = 0;

                            db.tblM_Address_Dynamic.Add(a);
                            // The address is saved before the cursor moves. If the next
                            // SaveChanges fails, the address stays stored while the cursor still
                            // holds the previous index, so the next call requests that same index
                            // again.
                            db.SaveChanges();

                            var upPath = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == x.LiminalWalletID && p.Coin == x.Coin).FirstOrDefault();
                            // The cursor takes the requested index, not the a.Path value parsed
                            // from the returned path.
                            upPath.LatestPathIndex = request.path;
                            db.SaveChanges();

                            op.Message = "Success generate single addresses";
                            op.Status = "success";

                        }
                        else
                        {
                            op.Message = "Something bad happen";
                            op.Status = "failed";
                        }
                        
                    }
                    else
                    {
                        op.Message = "Something bad happen";
                        op.Status = "failed";
                    }
                
                }
                else 
                {
                    op.Message = "Wallet doesn't exist";
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }
        
        /// <summary>
        /// Batch variant that takes the coin and Liminal wallet id directly and asks for 40 indexes
        /// past the cursor instead of 100. It returns nothing, so its outcome is visible only in
        /// the shared op field.
        /// </summary>
        public void generateManyAddresses(string coin, long id)
        {
            try
            {
                // This check matches only Type and LiminalWalletID, not the coin, so any deposit
                // wallet with that id passes for whatever coin string is given.
                var check = db.tblM_Wallet.Where(p => p.Type == "Deposit" && p.LiminalWalletID == id).FirstOrDefault();
                if(check != null)
                {
                    Model.Liminal.Address.GenerateManyAddressRequest request = new Model.Liminal.Address.GenerateManyAddressRequest();

                    Model.Liminal.Address.GenerateManyAddressRequest.Wallet wallet = new Model.Liminal.Address.GenerateManyAddressRequest.Wallet();

                    wallet.coin = coin.ToLower();
                    // A long id outside the Int32 range throws OverflowException here, which the
                    // catch turns into status "error".
                    wallet.walletId = Convert.ToInt32(id);
                    wallet.allToken = true;

                    request.wallet = wallet;
                    
                    Model.Liminal.Address.GenerateManyAddressRequest.Path path = new Model.Liminal.Address.GenerateManyAddressRequest.Path();
                    
                    tblM_Setting_Address_Path getAddressPath = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == id && p.Coin == coin).FirstOrDefault();
                    if(getAddressPath == null)
                    {
                        tblM_Setting_Address_Path insAddPath = new tblM_Setting_Address_Path();

                        insAddPath.Coin = coin;
                        insAddPath.LatestPathIndex = -1;
                        insAddPath.LiminalWalletID = id;

                        db.tblM_Setting_Address_Path.Add(insAddPath);
                        db.SaveChanges();

                        path.startIndex = 0;
                        // Example: a new cursor requests indexes 0 to 40, and after success the
                        // cursor is stored as 40, so the following call starts at 41.
                        path.endIndex = path.startIndex+40;
                    }
                    else
                    {
                        path.startIndex = Convert.ToInt32(getAddressPath.LatestPathIndex) + 1;
                        path.endIndex = path.startIndex + 40;
                    }

                    request.path = path;

                    var generateAddress = LiminalService.generateManyAddresses(request);
                    if (generateAddress != null)
                    {
                        if (generateAddress.success)
                        {
                            for (int i = 0; i < generateAddress.data.Count; i++)
                            {
                                tblM_Address_Dynamic a = new tblM_Address_Dynamic();

                                a.AddressID = Guid.NewGuid().ToString();
                                a.Coin = coin;
                                a.LiminalWalletID = id;
                                a.AddressType = "Deposit";
                                a.Address = generateAddress.data[i].address;
                                a.Fullpath = generateAddress.data[i].path;

                                string[] onlyPath = a.Fullpath.Split('/');
                                a.Path = Convert.ToInt32(onlyPath[2]);
                                a.DateCreated = DateTime.Now;
                                a.isActive = 1;
                                a.isInUse = 0;
                                a.isFreeze = 0;

                                db.tblM_Address_Dynamic.Add(a);
                                // Like the batch method above, the cursor is saved together with
                                // each address, so a failure partway leaves it after the last
                                // stored address.
                                db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == id && p.Coin == coin).FirstOrDefault().LatestPathIndex = Convert.ToInt32(a.Path);
                                db.SaveChanges();
                            }

                            var upPath = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == id && p.Coin == coin).FirstOrDefault();
                            upPath.LatestPathIndex = request.path.endIndex;
                            db.SaveChanges();

                            op.Message = "Success generate many addresses";
                            op.Status = "success";

                        }
                        else
                        {
                            op.Message = "Something bad happen";
                            op.Status = "failed";
                        }
                        
                    }
                    else
                    {
                        op.Message = "Something bad happen";
                        op.Status = "failed";
                    }
                
                }
                else 
                {
                    op.Message = "Wallet doesn't exist";
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
        }
        
        public void viewStaticAddressModel(vw_Address_Static x)
        {
            
        }

        /// <summary>
        /// Loads every active static address newest first, then narrows the list in memory. The
        /// value "all" for CompanyID or CoinID skips that filter, and any other value must match
        /// exactly. A null filter model throws and is reported as "error".
        /// </summary>
        public OutputModel getStaticAddressFilter(AddressFilterModel fil)
        {
            try
            {
                // ToList runs the database query here, so the later Where calls filter the loaded
                // list rather than the query.
                List<vw_Address_Static> get = db.vw_Address_Static.Where(p => p.isActive == 1).OrderByDescending(p => p.DateCreated).ToList();

                if (fil.CompanyID != "all")
                {
                    get = get.Where(p => p.CompanyID == fil.CompanyID).ToList();
                }
                
                if (fil.CoinID != "all")
                {
                    get = get.Where(p => p.CoinID == fil.CoinID).ToList();
                }

                op.Status = "success";
                op.Message = "Success get static address list";
                // Data holds the filtered list as compact JSON. When nothing matches, it is an
                // empty JSON array and the status is still success.
                op.Data = JsonConvert.SerializeObject(get, Formatting.None);
                
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        public void viewDynamicAddressModel(vw_Address_Dynamic x)
        {
            
        }

        /// <summary>
        /// Same flow as getStaticAddressFilter but over the dynamic address view. It has no
        /// isActive condition and only the CoinID filter, so "all" returns every row newest first.
        /// </summary>
        public OutputModel getDynamicAddressFilter(AddressFilterModel fil)
        {
            try
            {
                List<vw_Address_Dynamic> get = db.vw_Address_Dynamic.OrderByDescending(p => p.DateCreated).ToList();
                
                if (fil.CoinID != "all")
                {
                    // CoinID must match exactly; there is no case folding here, unlike the
                    // lowercased coin sent to the provider.
                    get = get.Where(p => p.CoinID == fil.CoinID).ToList();
                }

                op.Status = "success";
                op.Message = "Success get static address list";
                // An empty result still gives status success with an empty JSON array in Data.
                op.Data = JsonConvert.SerializeObject(get, Formatting.None);
                
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }
    }
}
