// 替身: IKVM.NET 的 Java 类库 (java.security.MessageDigest、java.util.HashMap) 本项目用到的成员 — stand-in, not the vendor code
using System;
using System.Collections.Generic;
using StandIn.Sdk;

namespace java.security
{
    /// <summary>消息摘要：getInstance 取算法（MD5、SHA-1、SHA-256 等），update 追加数据，digest 得结果并复位。</summary>
    public class MessageDigest
    {
        private readonly string algorithm;
        private readonly System.IO.MemoryStream buffer = new System.IO.MemoryStream();

        private MessageDigest(string algorithm)
        {
            this.algorithm = algorithm;
        }

        public static MessageDigest getInstance(string algorithm)
        {
            // 算法名不被支持时在这里就报错，与 Java 的 NoSuchAlgorithmException 时机一致
            SdkCrypto.Digest(algorithm, new byte[0]);
            return new MessageDigest(algorithm);
        }

        public void update(byte[] input)
        {
            buffer.Write(input, 0, input.Length);
        }

        public byte[] digest()
        {
            byte[] result = SdkCrypto.Digest(algorithm, buffer.ToArray());
            buffer.SetLength(0);
            return result;
        }
    }
}

namespace java.util
{
    /// <summary>键值表；put 返回该键原来的值（没有则为 null）。序列化为 JSON 对象。</summary>
    public class HashMap : Dictionary<object, object>
    {
        public object put(object key, object value)
        {
            object old;
            TryGetValue(key, out old);
            this[key] = value;
            return old;
        }
    }
}
