/*
 * Carries only the id and status returned for a consolidation request.
 */
namespace PribeTec.INT.Model.Fireblocks.Transaction
{
    public class FBCreateConsolidateResponseModel
    {

        public string id { get; set; }
        public string status { get; set; }

    }
}
