using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using PribeTec.Sec;
using System.Web;

namespace PribeTec.INT.Script.Service.v1
{
    public class UserServiceV1 : IUserServiceV1
    {
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        //Decrypt user login
        private tblH_User_Login decodeUserLogin(string hash)
        {
            var dec = Secure.DecryptAPP(hash);
            return JsonConvert.DeserializeObject<tblH_User_Login>(dec);
        }  
        
    }
}
