using System.Linq;
using System.Security.Cryptography;

namespace WSACrashHelper
{
    /// <summary>
    /// The standard CRC-32 (reflected polynomial 0xEDB88320, initial value and final XOR
    /// 0xFFFFFFFF). The hash bytes are big-endian, so their hex reads as the CRC value.
    /// </summary>
    internal class CRC32 : HashAlgorithm
    {
        private static readonly uint[] Table = Enumerable.Range(0, 256)
            .Select(n => Enumerable.Range(0, 8).Aggregate((uint)n, (c, _) => (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1))
            .ToArray();

        private uint crc = 0xFFFFFFFF;

        public CRC32()
        {
            HashSizeValue = 32;
        }

        public override void Initialize()
        {
            crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                crc = Table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
            }
        }

        protected override byte[] HashFinal()
        {
            uint value = ~crc;
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
