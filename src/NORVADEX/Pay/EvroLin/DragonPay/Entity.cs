/*
 * Holds the DragonPay connection settings as a nested Config class whose merchant number and URL
 * are plain string properties.
 */
namespace NORVADEX.Pay.EvroLin.DragonPay
{
   public class Entity
    {


        public Entity()
        {

        }

        public class Config
        {
            /// <summary>
            ///门店商户号
            /// </summary>
            public string MERCHANTID { get; set; }

            /// <summary>
            /// URL
            /// </summary>
            public string URL { get; set; }



            public Config()
            {

            }


        }

    }

}
