/*
 * Holds code and msg strings plus data, whose only field, closeFlag, is also a string.
 */
namespace NORVADEX.Pay.EvroLin.GTXYPay.Model
{
    public class cancelRelation
    {
        public string code { get; set; }

        public string msg { get; set; }

        public cancelRelationData data { get; set; }
    }

    public class cancelRelationData
    {
        public string closeFlag { get; set; }
    }
}
