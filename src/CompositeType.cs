/*
 * Data contract whose two DataMember properties expose a bool field and a string field to
 * DataContractSerializer.
 */
using System.Runtime.Serialization;
using System.Web;

namespace PribeTec.INT
{
    [DataContract]
    public class CompositeType
    {
        /// <summary>
        /// DataContractSerializer skips field initializers, so a member absent from input
        /// deserializes as false or null.
        /// </summary>
        bool boolValue = true;
        string stringValue = "Hello ";

        [DataMember]
        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; }
        }

        [DataMember]
        public string StringValue
        {
            get { return stringValue; }
            set { stringValue = value; }
        }
    }
}
