using System.IO;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// A save value with a binary form.
    /// </summary>
    public interface IBinarizable
    {
        void WriteBinary(BinaryWriter writer, KeyStore keyStore);
        void ReadBinary(BinaryReader reader, KeyStore keyStore);
    }
}
