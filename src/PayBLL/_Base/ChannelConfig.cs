/*
 * Loads a payment channel's settings from an encrypted XML file into string properties, with
 * optional per-organisation and per-device overrides. The base constructor decrypts the file and
 * fills each writable property from its matching element. The organisation constructor then reads
 * a JSON list from the orgsConfig element, picks one entry and copies its non-null strings over
 * the file values. ValidateRequired checks chosen settings afterwards, and GetPayment builds a
 * display label from the channel description and isacronym.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using Common;
using Common.Enums;
using Newtonsoft.Json;
using Utils;

namespace PayBLL._Base
{
    public class ChannelConfig
    {
        private XElement ls_e;
        private Enum_ChannelType channelType;
        /// <summary>
        /// Defaults to 1; when 1 on the file-level object, the file settings themselves serve as
        /// fallback when no organisation entry matches.
        /// </summary>
        public int isPubConfig { get; set; } = 1;

        /// <summary> 通道名称（动态从枚举获取） </summary>
        public string channelName => channelType.GetDescription();
        [XmlElement("url")]
        public string api_url { get; set; }
        public string isacronym { get; set; }
        public string appId { get; set; }
        public string appSecret { get; set; }
        public string aesKey { get; set; }
        public string privateKey { get; set; }
        public string publicKey { get; set; }
        public string open_id { get; set; }
        public string open_key { get; set; }
        public string shop_pass { get; set; }
        public string mch_id { get; set; }
        public string term_no { get; set; }
        public string mch_create_ip { get; set; }
        public string orgId { get; set; }
        public string device { get; set; }
        public List<ChannelConfig> orgsConfig { get; set; }

        private ChannelConfig()
        {
        }

        public ChannelConfig(Enum_ChannelType _enum, string _fileName)
        {
            channelType = _enum;
            // Passes the value of GetSystemInfo.GetMacAddress() as the second argument; a null
            // result aborts construction with an exception naming the channel.
            ls_e = FileEncrypt.DecryptFile(_fileName, GetSystemInfo.GetMacAddress());
            if (ls_e == null)
            {
                throw new Exception("[" + channelName + "]配置文件解密失败，请联系管理员！");
            }

            // channelName has only a getter, so CanWrite leaves it out; api_url is looked up under
            // the element name url.
            var props = this.GetType().GetProperties().Where(x => x.CanWrite);
            foreach (var prop in props)
            {
                var xmlAttr = prop.GetCustomAttribute<XmlElementAttribute>();
                var elName = xmlAttr?.ElementName ?? prop.Name;
                var el = ls_e.Element(elName);
                if (el != null)
                {
                    var converter = TypeDescriptor.GetConverter(prop.PropertyType);
                    // Properties whose converter cannot parse a string keep their defaults even if
                    // the element exists; text is trimmed first, and isPubConfig is parsed as an
                    // int.
                    if (converter.CanConvertFrom(typeof(string)))
                    {
                        prop.SetValue(this, converter.ConvertFromInvariantString(el.Value.Trim()));
                    }
                }
            }
        }

        public ChannelConfig(Enum_ChannelType _enum, string _fileName, string _org, string _device = null) : this(_enum, _fileName)
        {
            // ls_e is kept from the base constructor for this read; a missing orgsConfig element
            // yields an empty list and the file values stay unchanged.
            this.orgsConfig = JsonConvert.DeserializeObject<List<ChannelConfig>>(ls_e.Element("orgsConfig")?.Value ?? "[]");

            if (this.orgsConfig == null || !this.orgsConfig.Any())
                return;

            var matchedOrgs = this.orgsConfig?.Where(x => x.orgId == _org);

            if (string.IsNullOrEmpty(_device))
            {
                // Without a device, the first entry whose orgId equals _org wins; failing that,
                // the file-level object is used only if its own isPubConfig is 1, otherwise null
                // makes setConfig throw.
                setConfig(matchedOrgs?.FirstOrDefault() ?? (isPubConfig == 1 ? this : null));
                return;
            }

            var pubConfig = matchedOrgs?.FirstOrDefault(x => x.isPubConfig == 1);
            // With a device: an entry for the organisation with that device, then the
            // organisation's first entry with isPubConfig 1, then the file-level object under the
            // same rule.
            var tmpConfig = matchedOrgs?.FirstOrDefault(x => x.device == _device) ?? pubConfig ?? (isPubConfig == 1 ? this : null);

            setConfig(tmpConfig);
        }

        private void setConfig(ChannelConfig _tmpConfig)
        {
            if (_tmpConfig == null)
            {
                throw new Exception("[" + channelName + "]未配置机构设备信息，请联系管理员！");
            }

            var excludedPropertyNames = new string[] { "channelName", "orgId", "device" };
            var properties = this.GetType().GetProperties()
                .Where(x => x.CanRead && x.CanWrite && x.PropertyType == typeof(string)
                    && x.GetIndexParameters().Length == 0 && !excludedPropertyNames.Contains(x.Name));

            foreach (PropertyInfo prop in properties)
            {
                var propVal = prop.GetValue(_tmpConfig);

                // Only nulls are skipped, so an empty string in the chosen entry overwrites the
                // file value; orgId, device and the non-string isPubConfig and orgsConfig are
                // never copied.
                if (propVal != null)
                {
                    prop.SetValue(this, propVal);
                }
            }
        }


        /// <summary>
        /// 验证指定配置属性或 XmlElement 名称是否为空
        /// </summary>
        /// <param name="requiredProperties">需要验证的配置属性名或 XmlElement 名称</param>
        /// <exception cref="Exception"></exception>
        public void ValidateRequired(params string[] requiredProperties)
        {
            // A name matches a property name first, then an XmlElement name, so api_url and url
            // both work; an unknown name throws during ToArray before any emptiness is reported.
            var emptyConfigs = requiredProperties.Where(name =>
            {
                var p = this.GetType().GetProperty(name)
                        ?? this.GetType().GetProperties()
                               .FirstOrDefault(p =>
                                   p.GetCustomAttribute<XmlElementAttribute>()?.ElementName == name);

                if (p == null)
                {
                    throw new Exception("配置属性不存在：" + name);
                }

                // A non-string property reads as null through the as cast and is therefore always
                // reported as empty.
                return string.IsNullOrWhiteSpace(p.GetValue(this) as string);
            }).ToArray();

            if (emptyConfigs.Length > 0)
            {
                // Names appear as passed, e.g. ValidateRequired("url", "appId") with a blank appId
                // lists only appId.
                throw new Exception("以下配置不能为空：" + string.Join("、", emptyConfigs));
            }
        }

        public string GetPayment(string _paytype)
        {
            string payName = "";
            switch (_paytype)
            {
                case "42001":
                case "001":
                    payName = "微信";
                    break;
                case "42002":
                case "002":
                    payName = "支付宝";
                    break;
                case "42003":
                case "003":
                    payName = "银行卡";
                    break;
                case "42005":
                case "005":
                    payName = "银联";
                    break;
                default:
                    break;
            }

            // Empty or 0 gives description plus method label, 1 the label only, 2 the description
            // only, any other value is returned verbatim; e.g. isacronym "1" with "42002" returns
            // 支付宝, and an unknown code leaves the label empty.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return this.channelName + payName;
            }
            else if (isacronym == "1")
            {
                return payName;
            }
            else if (isacronym == "2")
            {
                return this.channelName;
            }
            return isacronym;
        }
    }
}
