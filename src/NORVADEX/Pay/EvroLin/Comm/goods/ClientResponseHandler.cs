/*
 * Turns a gateway reply of the form <xml><k>v</k>...</xml> into a flat Hashtable that maps child
 * element names to their text, then checks the reply's sign field against that table. setContent
 * must run before either isTenpaySign overload. The MD5 overload also needs setKey first, because
 * it recomputes the signature through SwiftSignHelper with that key.
 */
using System.Collections;
using System.Xml;

namespace NORVADEX.Pay.EvroLin.Comm.goods
{
    /// <summary>
    /// 威富通应答处理：解析应答XML，验证签名
    /// </summary>
    public class ClientResponseHandler
    {
        /// <summary>
        /// MD5签名密钥
        /// </summary>
        private string key;

        /// <summary>
        /// 应答参数
        /// </summary>
        protected Hashtable parameters = new Hashtable();

        /// <summary>
        /// 设置应答内容（&lt;xml&gt;&lt;k&gt;v&lt;/k&gt;...&lt;/xml&gt;），空内容或非XML时参数为空
        /// </summary>
        public void setContent(string content)
        {
            // The table is replaced rather than cleared, so a Hashtable taken earlier from
            // getAllParameters keeps the previous reply's values. Blank or unparsable content
            // leaves the new table empty.
            parameters = new Hashtable();
            if (string.IsNullOrWhiteSpace(content))
                return;
            XmlDocument xmlDoc = new XmlDocument();
            // A null XmlResolver stops LoadXml from fetching any external DTD or entity named in
            // the reply.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(content);
            }
            catch (XmlException)
            {
                return;
            }
            // Only direct children of the root are read. A nested element contributes its
            // concatenated InnerText, and when a name repeats, the last value wins.
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                    parameters[node.Name] = node.InnerText;
            }
        }

        public void setKey(string key)
        {
            this.key = key;
        }

        public Hashtable getAllParameters()
        {
            return parameters;
        }

        /// <summary>
        /// MD5验签（密钥由setKey设置）
        /// </summary>
        public bool isTenpaySign()
        {
            string sign = parameters["sign"]?.ToString();
            if (string.IsNullOrEmpty(sign))
                return false;
            // The MD5 is recomputed over every non-empty field except sign and compared ignoring
            // case, since Md5Sign produces upper-case hex.
            return SwiftSignHelper.Md5Sign(parameters, key).Equals(sign, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// RSA_1_256验签（平台公钥）
        /// </summary>
        public bool isTenpaySign(string platPublicKey)
        {
            return SwiftSignHelper.RsaVerify(SwiftSignHelper.SignString(parameters), parameters["sign"]?.ToString(), platPublicKey);
        }
    }
}
