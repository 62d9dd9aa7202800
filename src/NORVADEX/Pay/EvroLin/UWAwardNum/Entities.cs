/*
 * Holds the settings and request shapes used by the award-number generator in Main. Setting
 * carries the ERP connection string from app config, and Request is the JSON body that
 * Main.PokemonGo deserializes for one sale.
 */
using System;

namespace NORVADEX.Pay.EvroLin.UWAwardNum
{
    public class Entities
    {
        /// <summary>
        /// 系统设置参数
        /// </summary>
        public class Setting
        {
            /// <summary>
            /// 最大号数
            /// </summary>
            public int MaxNum { get; set; }
            /// <summary>
            /// 最小号数
            /// </summary>
            public int MinNum { get; set; }
            /// <summary>
            /// 中奖号数
            /// </summary>
            public int AwardNumCount { get; set; }
            /// <summary>
            /// Erp数据库连接
            /// </summary>
            public string ErpConnctionStr { get; set; }
        }


        /// <summary>
        /// One sale asking for award numbers. The fields from organ to cardFace are copied into
        /// each inserted row. The id field keys the duplicate checks.
        /// </summary>
        public class Request
        {
            public string organ { get; set; }
            public DateTime time { get; set; }
            public string posid { get; set; }
            public string receipt { get; set; }
            public string receid { get; set; }
            public string id { get; set; }
            public decimal sumSell { get; set; }
            /// <summary>
            /// Number of tickets to draw; zero or less draws none.
            /// </summary>
            public int count { get; set; }
            public string vipType { get; set; }

            /// <summary>
            /// Numbers per ticket, each drawn from minNum inclusive to maxNum exclusive.
            /// </summary>
            public int awardNumCount { get; set; }
            public int minNum { get; set; }
            public int maxNum { get; set; }
            public string cardFace { get; set; }
        }
    }

}
