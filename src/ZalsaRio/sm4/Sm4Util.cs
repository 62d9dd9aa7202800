/*
 * Static one-call wrappers that build a fresh Sm4 for each call and run one mode, with padding
 * fixed by the method: the ECB methods take only a key, and the CBC methods take a key and an IV.
 * The Padding variants add and strip the 1-to-16-byte padding that Sm4 applies, so input of any
 * length works. The NoPadding variants need input that is a multiple of 16 bytes. Nothing is kept
 * between calls.
 */
namespace ZalsaRio.sm4
{
    using ZalsaRio.common.util;

    public class Sm4Util
    {
        public static byte[] EncryptEcbPadding(byte[] key, byte[] data)
        {
            Sm4 sm4 = new Sm4(key);
            return sm4.EncryptEcb(data, true);
        }

        public static byte[] DecryptEcbPadding(byte[] key, byte[] cipherText)
        {
            Sm4 sm4 = new Sm4(key);
            return sm4.DecryptEcb(cipherText, true);
        }

        public static byte[] EncryptEcbNoPadding(byte[] key, byte[] data)
        {
            Sm4 sm4 = new Sm4(key);
            return sm4.EncryptEcb(data, false);
        }

        public static byte[] DecryptEcbNoPadding(byte[] key, byte[] cipherText)
        {
            Sm4 sm4 = new Sm4(key);
            return sm4.DecryptEcb(cipherText, false);
        }

        public static byte[] EncryptCbcPadding(byte[] key, byte[] iv, byte[] data)
        {
            Sm4 sm4 = new Sm4(key, iv);
            return sm4.EncryptCbc(data, true);
        }

        public static byte[] DecryptCbcPadding(byte[] key, byte[] iv, byte[] cipherText)
        {
            Sm4 sm4 = new Sm4(key, iv);
            return sm4.DecryptCbc(cipherText, true);
        }


        public static byte[] EncryptCbcNoPadding(byte[] key, byte[] iv, byte[] data)
        {
            Sm4 sm4 = new Sm4(key, iv);
            return sm4.EncryptCbc(data, false);
        }

        public static byte[] DecryptCbcNoPadding(byte[] key, byte[] iv, byte[] cipherText)
        {
            Sm4 sm4 = new Sm4(key, iv);
            return sm4.DecryptCbc(cipherText, false);
        }
    }
}
