/*
 * Nested reply shapes: Root carries a result string and a Data object holding one message.
 */
namespace NORVADEX.Pay.EvroLin.TaiMi.Model
{
    public class CreateResponse
    {
        public class Root
        {
            public Data data { get; set; }
            public string result { get; set; }
        }

        public class Data
        {
            public string message { get; set; }
        }

    }
}
