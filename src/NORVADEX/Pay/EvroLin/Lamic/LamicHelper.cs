/*
 * Reads a decrypted XML config to choose the uid for a cash register, falling back to the parent
 * uid. It packs that uid with the timeout into the JSON parameter the SDK calls take. It also
 * offers two helpers that turn parameter dictionaries into a JSON body or a sorted signing string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;

using NORVADEX.Pay.EvroLin.Lamic.Model;

namespace NORVADEX.Pay.EvroLin.Lamic
{
    /// <summary>
    /// 读取莱米配置中的商户 uid: uids 为收银机(postId)与 uid 的对应列表(JSON), parentuid 为总部 uid, network_timeout 为 SDK 超时(秒)
    /// </summary>
    public class LamicHelper
    {
        public string parentuid { get; set; }
        public string network_timeout { get; set; }
        /// <summary>
        /// SDK 调用的 uid 参数: {"Uid":"..","Timeout":".."}
        /// </summary>
        public string uidparm { get; set; }

        private List<UidModel> uids;

        /// <summary>
        /// When decryption yields null, every field stays null, and the two-argument constructor
        /// then builds uidparm with null Uid and Timeout.
        /// </summary>
        public LamicHelper(string filename)
        {
            XElement b = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            if (b != null)
            {
                parentuid = b.Element("parentuid")?.Value.Trim();
                network_timeout = string.IsNullOrWhiteSpace(b.Element("network_timeout")?.Value) ? "30" : b.Element("network_timeout").Value.Trim();
                uids = string.IsNullOrWhiteSpace(b.Element("uids")?.Value) ? new List<UidModel>() : JsonConvert.DeserializeObject<List<UidModel>>(b.Element("uids").Value.Trim());
            }
        }

        /// <summary>
        /// 按收银机取 uid, 未配置时用总部 uid
        /// </summary>
        public LamicHelper(string postId, string filename) : this(filename)
        {
            // Exact, case-sensitive match on postId; the first match wins.
            string uid = uids?.FirstOrDefault(x => x.postId == postId)?.uid ?? parentuid;
            uidparm = JsonConvert.SerializeObject(new Dictionary<string, string> { { "Uid", uid }, { "Timeout", network_timeout } });
        }

        /// <summary>
        /// 业务参数按键名顺序转成 JSON 串
        /// </summary>
        public static string ParseDictionary(SortedDictionary<string, string> param)
        {
            // Serializes in the dictionary's own key order, so the comparer the caller chose
            // decides the order.
            return JsonConvert.SerializeObject(param);
        }

        /// <summary>
        /// 待签名串: 参数按键名(ordinal)升序拼成 key=value&amp;key=value
        /// </summary>
        public static string OrderDictionary(Dictionary<string, string> param)
        {
            // Values are joined as they are, without URL encoding, and empty ones are kept; e.g.
            // b=2 and a=1 give a=1&b=2.
            return string.Join("&", param.OrderBy(x => x.Key, System.StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value));
        }
    }
}
