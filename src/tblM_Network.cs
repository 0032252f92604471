/*
 * Names one network with two separate nullable int flags, isActive and isAvailable, and no other
 * data.
 */
namespace PribeTec.INT
{
    public class tblM_Network
    {
        public long NetworkID { get; set; }
        public string Network { get; set; }
        public int? isActive { get; set; }
        public int? isAvailable { get; set; }
    }
}
