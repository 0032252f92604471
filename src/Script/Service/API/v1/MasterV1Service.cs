/*
 * Serves read-only master data to callers identified by an API key: the list of active coins, or
 * the active tokens that have an address for a named network. Each public method first resolves
 * the key through getMerchantId, and an unknown key ends the call in the catch with an "error"
 * status. A result is an OutputModel with a status string, a message and, on success, the list
 * serialized to a JSON string in Data. Both methods write into the single OutputModel held by the
 * instance and return that same object.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace PribeTec.INT.Script.Service.API.v1
{
    public class MasterV1Service :IMasterV1Service
    {
        //##################################################################
        //# DECLARATION
        //##################################################################
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared by every call on this instance, so a field that a path does not set keeps what an
        /// earlier call left in it.
        /// </summary>
        PribeTec.INT.Model.Service.OutputModel op = new PribeTec.INT.Model.Service.OutputModel();

        /// <summary>
        /// Resolves the merchant from the API key. FirstOrDefault returns null for an unknown or
        /// missing key (a deleted key's row holds null and matches none), so reading MerchantID
        /// then throws and the caller's catch turns it into an "error" result.
        /// </summary>
        private string getMerchantId(String key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().MerchantID;
        }


        public PribeTec.INT.Model.Service.OutputModel getAllCoin(string em)
        {
            try
            {
                // The coin list below is the same for every merchant, so this lookup only gates
                // access.
                var merchant = getMerchantId(em);

                // Only rows with isActive equal to 1 are returned, and an empty list still reports
                // success.
                var getallcoin = db.tblM_Coin.Where(p => p.isActive == 1).ToList();

                op.Status = "success";
                op.Message = "Success get all coins";
                // Data holds JSON text, so the response carries the list as a string rather than
                // as nested objects.
                op.Data = JsonConvert.SerializeObject(getallcoin);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }


        public PribeTec.INT.Model.Service.OutputModel getToken(string em, string ne)
        {
            try
            {
                // As in getAllCoin, an unknown key fails before any data is read.
                var merchant = getMerchantId(em);

                // Declared as object so that each branch can assign a list of a different token
                // entity, and the serializer writes out whichever list ends up here.
                var getAllToken = new object();
                // Matching is case-insensitive, so "bep20" selects the BEP20 table. A null network
                // name throws here and is reported as "error".
                if(ne.ToUpper() == "ERC20")
                {
                    getAllToken = db.tblM_Coin_ETH_Token.Where(p => p.Address != null && p.isActive == 1).ToList();
                }
                else if(ne.ToUpper() == "BEP20")
                {
                    getAllToken = db.tblM_Coin_BSC_Token.Where(p => p.Address != null && p.isActive == 1).ToList();
                }
                else if (ne.ToUpper() == "TRC20")
                {
                    getAllToken = db.tblM_Coin_TRON_Token.Where(p => p.Address != null && p.isActive == 1).ToList();
                }
                else if (ne.ToUpper() == "SOL")
                {
                    getAllToken = db.tblM_Coin_SOL_Token.Where(p => p.Address != null && p.isActive == 1).ToList();
                }
                else if (ne.ToUpper() == "CARDANO")
                {
                    getAllToken = db.tblM_Coin_CARDANO_Token.Where(p => p.Address != null && p.isActive == 1).ToList();
                }
                else if (ne.ToUpper() == "POLYGON")
                {
                    getAllToken = db.tblM_Coin_POLYGON_Token.Where(p => p.Address != null && p.isActive == 1).ToList();
                }
                else
                {
                    // An unsupported network returns "failed" without writing Data.
                    op.Status = "failed";
                    op.Message = "No token available";
                    return op;
                }

                op.Status = "success";
                op.Message = "Success get token list";
                op.Data = JsonConvert.SerializeObject(getAllToken);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }
    }
}
