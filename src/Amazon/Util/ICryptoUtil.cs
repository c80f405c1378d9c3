/*
 * HMAC signing to a string or to raw bytes, using the SigningAlgorithm chosen. Also SHA-256 and
 * MD5 hashing of byte arrays or streams.
 */
using System.IO;
using Amazon.Runtime;

namespace Amazon.Util
{
    internal interface ICryptoUtil
    {
        string HMACSign(string data, string key, SigningAlgorithm algorithmName);

        string HMACSign(byte[] data, string key, SigningAlgorithm algorithmName);

        byte[] ComputeSHA256Hash(byte[] data);

        byte[] ComputeSHA256Hash(Stream stream);

        byte[] ComputeMD5Hash(byte[] data);

        byte[] ComputeMD5Hash(Stream stream);

        byte[] HMACSignBinary(byte[] data, byte[] key, SigningAlgorithm algorithmName);
    }
}
