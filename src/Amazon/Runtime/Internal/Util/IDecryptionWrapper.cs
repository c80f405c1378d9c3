/*
 * Wraps a decryption transform built from a supplied key and IV, exposed through Transformer.
 */
using System.Security.Cryptography;

namespace Amazon.Runtime.Internal.Util
{
    public interface IDecryptionWrapper
    {
        ICryptoTransform Transformer { get; }

        void SetDecryptionData(byte[] key, byte[] IV);

        void CreateDecryptor();
    }
}
