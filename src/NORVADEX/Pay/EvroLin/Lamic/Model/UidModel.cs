namespace NORVADEX.Pay.EvroLin.Lamic.Model
{
    /// <summary>
    /// Pairs a seller postId with its aggregator uid.
    /// </summary>
    public class UidModel
    {
        public string postId { get; set; }
        public string uid { get; set; }
    }
}
