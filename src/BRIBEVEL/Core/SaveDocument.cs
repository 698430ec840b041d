using System.IO;
using System;
using System.Linq;
using UnityEngine;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// Encapsulates data serialization and de-serialization. The save
    /// document contains a top level SaveObject which can be navigated
    /// and queried to search for already serialized values, and you
    /// can store new values inside its root object.
    ///
    /// You can load/save documents to/from disk in binary format
    /// (with encryption support), or directly generate/parse from/to
    /// raw bytes (not recommended).
    /// </summary>
    public class SaveDocument
    {
        /// <summary>
        /// Used by the constructors that take no version. Loading reads the version but never
        /// checks it.
        /// </summary>
        public const int UndefinedVersion = 0;

        public SaveObject Root { get; set; }
        public int Version { get; set; }

        // The binary tag to use for verifying binary format
        private static readonly byte[] BinaryTag = new[] { (byte)'F', (byte)'S', (byte)'D', (byte)'1' };

        // The backup extension used when trying to load documents
        // Since we never delete saves, they will never be purged by
        // the underlying platform, so we should always be able to
        // fallback to a valid version if the most recent save is
        // invalid.
        private static readonly string BackupExtension = ".bkp";

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIBEVEL.Core.SaveDocument"/> class.
        /// </summary>
        public SaveDocument()
        {
            Version = UndefinedVersion;
            Root = new SaveObject();
        }

        public SaveDocument(int version)
        {
            Version = version;
            Root = new SaveObject();
        }

        public SaveDocument(int version, SaveObject root)
        {
            Version = version;
            Root = root;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIBEVEL.Core.SaveDocument"/> class with
        /// a root save object.
        /// </summary>
        /// <param name="root"> Set the root object of this document to a save object </param>
        public SaveDocument(SaveObject root)
        {
            Version = UndefinedVersion;
            Root = root;
        }

        /// <summary>
        /// Payload layout is an Int32 version followed by the root object. ReadBinary must read in
        /// the same order. Each call gets a fresh KeyStore, so key mapping never carries across
        /// documents.
        /// </summary>
        private void WriteBinary(BinaryWriter writer)
        {
            writer.Write(Version);
            Root.WriteBinary(writer, new KeyStore());
        }

        private void ReadBinary(BinaryReader reader)
        {
            Version = reader.ReadInt32();
            Root.ReadBinary(reader, new KeyStore());
        }

        /// <summary>
        /// Saves this document to the specified savePath.
        /// </summary>
        /// <returns>The save.</returns>
        /// <param name="savePath">Save path (File location), without file extension.</param>
        /// <param name="encryptionKey">
        /// Optional encryption key. This allows you to provide a key to encrypt the stream.
        /// The key consists 4 bytes, and can be null (no encryption). If a key is provided,
        /// its checksum is stored with the data, so it can later be used to verify the decryption
        /// of the stream.
        /// </param>
        public bool Save(string savePath, byte[] encryptionKey)
        {
			// ".bin" is appended here. Callers pass the path without extension, as Load and
			// GetCreationDateUtc expect.
			return SaveToBinary(savePath + ".bin", encryptionKey);
        }

        public bool Save(string savePath)
        {
        	return Save(savePath, null);
        }

        /// <summary>
        /// Writes to ".tmp" first, so a failed write leaves the current save untouched. Only then
        /// does the old save become ".bkp", replacing any earlier backup, and the temp file takes
        /// the main name. Any exception returns false.
        /// </summary>
        private bool SaveToBinary(string savePath, byte[] encryptionKey)
        {
            var tempPath = savePath + ".tmp";
            var backupPath = savePath + BackupExtension;

            try
            {
                using (var stream = File.Create(tempPath))
                {
                    if (!SaveToBinary(stream, encryptionKey))
                    {
                        // Turns a false result into the same catch path as real I/O errors.
                        throw new IOException();
                    }
                }

                // Handle file rename and backup
                if (File.Exists(savePath))
                {
                    if (File.Exists(backupPath))
                    {
                        File.Delete(backupPath);
                    }
                    File.Move(savePath, backupPath);
                }

                File.Move(tempPath, savePath);

                return true;
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Error writing savegame: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// File layout is: 4-byte tag, 4-byte CRC, 1 flag byte (1 when a key is given), then the
        /// payload through SaveStream. The stream must be seekable so the CRC can be patched in
        /// afterwards.
        /// </summary>
        private bool SaveToBinary(Stream stream, byte[] encryptionKey)
        {
            // Write the binary tag
            stream.Write(BinaryTag, 0, 4);

            // Skip 4 bytes for CRC (store this index)
            var bytes = new byte[4];
            // Zero placeholder that is overwritten once the payload CRC is known.
            stream.Write(bytes, 0, bytes.Length);

            stream.WriteByte((byte)(encryptionKey == null ? 0 : 1));

            using (var ss = new SaveStream(stream, encryptionKey))
            {
                using (var writer = new BinaryWriter(ss))
                {
                    // Disposing the writer disposes ss. SaveStream.Dispose does not close the file
                    // stream, so the seek below still works.
                    WriteBinary(writer);
                }

                // Calculate and store CRC
                uint seed = encryptionKey == null ? 0 : BitConverter.ToUInt32(encryptionKey, 0);
                // The CRC covers only the payload bytes as stored, after encryption. It is XORed
                // with the first four key bytes read as a UInt32, so the key must be at least 4
                // bytes long, and a wrong key on load fails this check before any decryption.
                bytes = BitConverter.GetBytes(ss.Crc ^ seed);
            }

            // Back to offset 4, just after the tag.
            stream.Seek(4, SeekOrigin.Begin);
            stream.Write(bytes, 0, bytes.Length);

            return true;
        }

        /// <summary>
        /// Tries to load a document from a specified save path. If unsuccessful,
        /// returns null.
        /// </summary>
        /// <returns>The load document.</returns>
        /// <param name="savePath"> The savegame path. </param>
        public static SaveDocument Load(string savePath)
        {
            return Load(savePath, null);
        }
        
        /// <summary>
        /// savePath has no extension, as in Load. defaultDate is returned when there is no ".bin"
        /// file.
        /// </summary>
        public static DateTime GetCreationDateUtc(string savePath, DateTime defaultDate=default(DateTime) )
        {
            return File.Exists(savePath + ".bin") ? File.GetCreationTimeUtc(savePath + ".bin") : defaultDate;
        }

        /// <summary>
        /// Tries to load a document from a specified save path and with encryption key.
        /// If unsuccessful, returns null.
        /// </summary>
        /// <returns>The load document.</returns>
        /// <param name="savePath"> The savegame path. </param>
        /// <param name="encryptionKey">
        /// The encryption key to use when loading.If the key is wrong or
        /// the document does not contain any / has an invalid checksum,
        /// loading fails.
        /// </param>
        public static SaveDocument Load(string savePath, byte[] encryptionKey)
        {
            return LoadFromBinary(savePath + ".bin", encryptionKey);
        }

        private static SaveDocument LoadFromBinary(string savePath, byte[] encryptionKey)
        {
            // A ".bkp" path is the last resort. Every fallback below is skipped for it, so at most
            // one backup is tried.
            bool isBackupDocument = System.IO.Path.GetExtension(savePath) == BackupExtension;

            // Check if document really exists in the desired path
            if (!File.Exists(savePath) && !isBackupDocument)
            {
                // We didn't find a valid save document on the given path,
                // check if we have a backup of it
                return LoadFromBinary(savePath + BackupExtension, encryptionKey);
            }

            try
            {
                // Open for reading
                using (var stream = File.OpenRead(savePath))
                {
                    var doc = LoadFromBinary(stream, encryptionKey);

                    // A main file that exists but has a bad tag, a bad CRC or a missing key also
                    // falls back to the backup.
                    if (doc == null && !isBackupDocument)
                    {
                        // We didn't find a valid save document on the given path,
                        // check if we have a backup of it
                        return LoadFromBinary(savePath + BackupExtension, encryptionKey);
                    }

                    return doc;
                }
            }
            catch (Exception)
            {
                // A main file that cannot be read falls back to its backup, as an invalid one does
                return isBackupDocument ? null : LoadFromBinary(savePath + BackupExtension, encryptionKey);
            }
        }

        /// <summary>
        /// Returns null for a wrong tag, an encrypted file read without a key, or a CRC mismatch.
        /// </summary>
        private static SaveDocument LoadFromBinary(Stream stream, byte[] encryptionKey)
        {
            var doc = new SaveDocument();

            var bytes = new byte[4];
            stream.Read(bytes, 0, 4);

            if (!BinaryTag.SequenceEqual(bytes))
            {
                return null;
            }

            bytes = new byte[4];
            stream.Read(bytes, 0, 4);
            // Any flag other than 1, including -1 at end of stream, is taken as unencrypted.
            bool usingEncryption = stream.ReadByte() == 0x01;

            // If file has encryption, but we didn't provide a key, return
            // invalid document
            if (usingEncryption && encryptionKey == null)
            {
                return null;
            }

            // Clean up encryption key, if the document has no encryption
            if (!usingEncryption)
            {
                // A key given for an unencrypted file is dropped, so the seed is 0 and the payload
                // is read as plain bytes.
                encryptionKey = null;
            }

            uint seed = encryptionKey == null ? 0 : BitConverter.ToUInt32(encryptionKey, 0);
            // GetCrc reads from just after the flag byte to the end and restores the position, so
            // the payload is then read from that same spot.
            if ((BitConverter.ToUInt32(bytes, 0) ^ seed) != SaveStream.GetCrc(stream))
            {
                return null;
            }

            using (var ss = new SaveStream(stream, encryptionKey))
            {
                using (var reader = new BinaryReader(ss))
                {
                    doc.ReadBinary(reader);
                    return doc;
                }
            }
        }

        /// <summary>
        /// Only version and root, with no tag, CRC or encryption. This is the layout FromRawBytes
        /// reads.
        /// </summary>
        public byte[] ToRawBytes()
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    WriteBinary(writer);
                }

                return ms.ToArray();
            }
        }

        public static SaveDocument FromRawBytes(byte[] data)
        {
            // Null or empty data gives an empty document with UndefinedVersion instead of
            // throwing.
            if (data == null || data.Length == 0)
            {
                return new SaveDocument();
            }

            using (var ms = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(ms))
                {
                    var doc = new SaveDocument();
                    doc.ReadBinary(reader);

                    return doc;
                }
            }
        }
    }
}
