/*
 * Encrypts and decrypts with the SM4 block cipher, using BouncyCastle's SM4Engine for single
 * 16-byte blocks and doing the ECB or CBC chaining itself. The key and optional IV are fixed at
 * construction, and the mode-free Encrypt and Decrypt pick CBC when an IV was given and ECB
 * otherwise. String overloads turn text into bytes with Encoding.Default and represent ciphertext
 * as hex. Every path ends in Process, which pads before encrypting and strips padding after
 * decrypting when asked.
 */
namespace ZalsaRio.sm4
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using ZalsaRio.common.util;
    using Org.BouncyCastle.Crypto.Engines;
    using Org.BouncyCastle.Crypto.Parameters;

    public class Sm4
    {
        private byte[] key;
        /// <summary>
        /// Null when built with the key-only constructor; CbcProcess copies 16 bytes from it.
        /// </summary>
        private byte[] iv;

        public Sm4(byte[] key)
        {
            this.key = key;
        }

        public Sm4(byte[] key, byte[] iv)
        {
            this.key = key;
            this.iv = iv;
        }

        public string Encrypt(string data)
        {
            // No padding by default, so the encoded text must already fill whole 16-byte blocks.
            return Encrypt(data, false);
        }

        public string Encrypt(string data, bool padding)
        {
            if (iv != null)
            {
                return EncryptCbc(data, padding);
            }

            return EncryptEcb(data, padding);
        }

        public string EncryptCbc(string data)
        {
            return EncryptCbc(data, false);
        }

        public string EncryptCbc(string data, bool padding)
        {
            return StringUtils.Bytes2Hex(EncryptCbc(Encoding.Default.GetBytes(data), padding));
        }


        public byte[] EncryptCbc(byte[] data, bool padding)
        {
            return Process(data, true, padding, false);
        }

        public string EncryptEcb(string data)
        {
            return EncryptEcb(data, false);
        }

        public string EncryptEcb(string data, bool padding)
        {
            return StringUtils.Bytes2Hex(EncryptEcb(Encoding.Default.GetBytes(data), padding));
        }

        public byte[] EncryptEcb(byte[] data, bool padding)
        {
            return Process(data, true, padding, true);
        }

        public string Decrypt(string data)
        {
            return Decrypt(data, false);
        }

        public string Decrypt(string encryptedData, bool padding)
        {
            if (iv != null)
            {
                return DecryptCbc(encryptedData, padding);
            }

            return DecryptEcb(encryptedData, padding);
        }

        public string DecryptCbc(string encryptedData)
        {
            return DecryptCbc(encryptedData, false);
        }

        public string DecryptCbc(string encryptedData, bool padding)
        {
            return Encoding.Default.GetString(DecryptCbc(StringUtils.Hex2Bytes(encryptedData), padding));
        }

        public byte[] DecryptCbc(byte[] encryptedData, bool padding)
        {
            return Process(encryptedData, false, padding, false);
        }

        /// <summary>
        /// Packs four ints into 16 bytes, writing each one's most significant byte first.
        /// </summary>
        private byte[] Key2Bytes(IReadOnlyList<int> iv)
        {
            byte[] bytes = new byte[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    bytes[i * 4 + j] = (byte)(((iv[i] >> (3 - j) * 8)) & 0xff);
                }
            }

            return bytes;
        }

        public string DecryptEcb(string encryptedData)
        {
            return DecryptEcb(encryptedData, false);
        }

        public string DecryptEcb(string encryptedData, bool padding)
        {
            return Encoding.Default.GetString(DecryptEcb(StringUtils.Hex2Bytes(encryptedData), padding));
        }

        public byte[] DecryptEcb(byte[] encryptedData, bool padding)
        {
            return Process(encryptedData, false, padding, true);
        }

        private byte[] Process(byte[] data, bool encrypting, bool padding, bool ecb)
        {
            if (encrypting)
            {
                // Padding runs before the cipher so the length becomes a multiple of 16; without
                // padding, the caller must supply whole blocks.
                data = Pad(data, true, padding);
            }

            SM4Engine sm4Engine = new SM4Engine();
            sm4Engine.Init(encrypting, new KeyParameter(key));
            // The output has the same size as the (padded) input, since each 16-byte block maps to
            // one block.
            byte[] resultBytes = new byte[data.Length];

            resultBytes = ecb ? EcbProcess(sm4Engine, data, resultBytes) : CbcProcess(sm4Engine, data, resultBytes, encrypting);

            if (!encrypting)
            {
                resultBytes = Pad(resultBytes, false, padding);
            }

            return resultBytes;
        }

        private static byte[] EcbProcess(SM4Engine sm4Engine, byte[] data, byte[] resultBytes)
        {
            int totalLen = data.Length;
            int position = 0;
            // Each pass handles one full 16-byte block at the same offset in input and output; a
            // trailing partial block would leave ProcessBlock short of input.
            while (totalLen > 0)
            {
                sm4Engine.ProcessBlock(data, position, resultBytes, position);
                position += 16;
                totalLen -= 16;
            }

            return resultBytes;
        }

        private byte[] CbcProcess(SM4Engine sm4Engine, byte[] data, byte[] resultBytes, bool encrypting)
        {
            int position = 0;
            int totalLen = data.Length;
            byte[] cbcV = new byte[16];
            // Working on a copy keeps the stored IV unchanged between calls.
            Array.Copy(iv, 0, cbcV, 0, 16);

            if (encrypting)
            {
                while (totalLen > 0)
                {
                    // XORs the plaintext block into the chaining value and encrypts the result,
                    // then takes the ciphertext as the next chaining value.
                    for (int i = 0; i < 16; i++)
                    {
                        cbcV[i] ^= data[position + i];
                    }

                    sm4Engine.ProcessBlock(cbcV, 0, resultBytes, position);
                    Array.Copy(resultBytes, position, cbcV, 0, 16);

                    position += 16;
                    totalLen -= 16;
                }
            }
            else
            {
                byte[] lastBlock = new byte[16];
                byte[] tmp = new byte[16];
                while (totalLen > 0)
                {
                    if (totalLen >= 16)
                    {
                        // Saves this ciphertext block before decrypting it, because it becomes the
                        // chaining value for the next block.
                        Array.Copy(data, position, lastBlock, 0, 16);
                    }

                    sm4Engine.ProcessBlock(data, position, resultBytes, position);

                    for (var i = 0; i < 16; i++)
                    {
                        resultBytes[position + i] ^= cbcV[i];
                    }

                    position += 16;
                    totalLen -= 16;

                    // The two 16-byte arrays alternate: cbcV now holds the block just saved, and
                    // the next save goes into the other array, so the value in use is not
                    // overwritten.
                    cbcV = lastBlock;
                    lastBlock = tmp;
                    tmp = cbcV;
                }
            }

            return resultBytes;
        }

        private byte[] Pad(byte[] input, bool encrypt, bool padding)
        {
            if (!padding)
            {
                return input;
            }

            return Pad(input, encrypt);
        }

        private byte[] Pad(byte[] input, bool encrypt)
        {
            if (input == null)
            {
                return null;
            }

            byte[] bytes;

            if (encrypt)
            {
                // Always adds 1 to 16 bytes, each equal to the count: 20 bytes get 12 bytes of
                // value 12 to reach 32, and 16 bytes get a full extra block of 16s.
                int padding = 16 - input.Length % 16;
                bytes = new byte[input.Length + padding];
                Array.Copy(input, 0, bytes, 0, input.Length);
                for (var i = 0; i < padding; i++)
                {
                    bytes[input.Length + i] = (byte)padding;
                }
            }
            else
            {
                if (input.Length == 0)
                {
                    throw new CryptographicException("Invalid padding");
                }

                // The last byte gives how many bytes to drop; values outside 1 to 16, or larger
                // than the input length, are rejected, as is empty input above.
                int paddingLen = input[input.Length - 1];
                if (paddingLen < 1 || paddingLen > 16 || paddingLen > input.Length)
                {
                    throw new CryptographicException("Invalid padding");
                }

                bytes = new byte[input.Length - paddingLen];
                Array.Copy(input, 0, bytes, 0, input.Length - paddingLen);
            }

            return bytes;
        }
    }
}
