// 替身: 华夏通国密工具 (CBC.hxt.Sm3Crypto) 的本项目用到的成员 — stand-in, not the vendor code
using System.Text;
using StandIn.Sdk;

namespace CBC.hxt
{
    public static class Sm3Crypto
    {
        /// <summary>UTF-8 文本的 SM3 摘要，小写十六进制。</summary>
        public static string ToSM3HexStr(string content)
        {
            return SdkCrypto.HexLower(SdkCrypto.Sm3(Encoding.UTF8.GetBytes(content)));
        }
    }
}
