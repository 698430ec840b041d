using UnityEngine;
using System.IO;
using System.Text;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// Stream decorator that keeps a CRC-32 of the bytes as they sit in the underlying stream,
    /// which is the encrypted form when a key is given. Writer and reader therefore compute the
    /// same value.
    /// </summary>
    public class SaveStream : Stream
    {
        private Stream _decoratedStream;
        private Crc32 _crc32;
        private Rc4 _rc4;

        /// <summary>
        /// Covers every byte passed through since construction. A new SaveStream starts at 0.
        /// </summary>
        public uint Crc { get { return _crc32.Value; } }

        public override bool CanRead
        {
            get { return _decoratedStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _decoratedStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _decoratedStream.CanWrite; }
        }

        public override long Length
        {
            get { return _decoratedStream.Length; }
        }

        public override long Position
        {
            get { return _decoratedStream.Position; }
            set { _decoratedStream.Position = value; }
        }

        public SaveStream(Stream decoratedStream)
        {
            _decoratedStream = decoratedStream;
            _crc32 = new Crc32();
        }

        public SaveStream(Stream decoratedStream, byte[] key)
        {
            _decoratedStream = decoratedStream;
            _crc32 = new Crc32();

            if (key != null)
            {
                _rc4 = new Rc4(key);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var bytesRead = _decoratedStream.Read(buffer, offset, count);

            // The CRC is taken before decryption, so it matches GetCrc run over the raw file
            // bytes.
            _crc32.Add(buffer, offset, bytesRead);

            if (_rc4 != null)
            {
                // RC4 is position-dependent: bytes must pass through in file order, and one
                // instance must cover the whole payload.
                _rc4.ProcessInPlace(buffer, offset, bytesRead);
            }

            return bytesRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_rc4 != null)
            {
                // The caller's buffer is cloned so it is left unencrypted. Only the clone is
                // encrypted, checksummed and written.
                buffer = (byte[])buffer.Clone();
                _rc4.ProcessInPlace(buffer, offset, count);
            }

            _crc32.Add(buffer, offset, count);
            _decoratedStream.Write(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _decoratedStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _decoratedStream.SetLength(value);
        }

        public override void Flush()
        {
            _decoratedStream.Flush();
        }

        /// <summary>
        /// The decorated stream is not disposed, and its owner must close it. SaveDocument relies
        /// on this to seek after the writer is gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads from the current position to the end, then restores the position, so the stream
        /// must be seekable. The loop stops at the first read shorter than 512 bytes.
        /// </summary>
        public static uint GetCrc(Stream stream)
        {
            var initialPosition = stream.Position;

            var bytes = new byte[512];

            var crc32 = new Crc32();
            var numRead = 0;
            do
            {
                numRead = stream.Read(bytes, 0, bytes.Length);
                crc32.Add(bytes, 0, numRead);
            }
            while (numRead == bytes.Length);

            stream.Position = initialPosition;

            return crc32.Value;
        }

        public static uint GetCrc(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                // Matches the CRC of no bytes, which is also 0.
                return 0;
            }

            // Encoding.ASCII turns non-ASCII characters into '?', so strings that differ only in
            // those characters give the same CRC.
            return GetCrc(new MemoryStream(Encoding.ASCII.GetBytes(str)));
        }

        public class Crc32
        {
            // We'll store the trick for the polynomial division here, reusable across instances
            static uint[] _table;

            // Following the zlib reference implementation
            public const uint DefaultSeed = 0xFFFFFFFF;

            // Stored value of crc
            public uint Value { get { return _value; } }
            uint _value;

            /// <summary>
            /// Builds the byte-wise table for the reflected polynomial, one entry for each of the
            /// 256 byte values.
            /// </summary>
            static Crc32()
            {
                // Same as the zlib reference implementation, constants for the algorithm
                // Note: Changing this will break compatibility, version this
                // if you have to.
                uint poly = 0xEDB88320;
                _table = new uint[256];

                // Calculations for each byte
                uint crc = 0;
                for (uint i = 0; i < _table.Length; ++i)
                {
                    crc = i;

                    for (int j = 8; j > 0; --j)
                    {
                        if ((crc & 1) == 1)
                        {
                            crc = (crc >> 1) ^ poly;
                        }
                        else
                        {
                            crc >>= 1;
                        }
                    }

                    _table[i] = crc;
                }
            }

            /// <summary>
            /// Add a buffer to the calculation. You can call Add as many times as you'd
            /// like (i.e. input is streamed, and doesn't need to be read into a big buffer)
            /// to calculate the crc of a larger input a piece at a time.
            /// </summary>
            /// <param name="buffer">The buffer we'll add.</param>
            /// <param name="offset">The position from which to read.</param>
            /// <param name="count">The number of bytes to read.</param>
            public void Add(byte[] buffer, int offset, int count)
            {
                // The seed is XORed in on entry and out on exit. Chained calls therefore equal one
                // call over the joined input, and the result is standard CRC-32: "123456789" gives
                // 0xCBF43926.
                _value = _value ^ DefaultSeed;

                while (--count >= 0)
                {
                    _value = _table[(_value ^ buffer[offset++]) & 0xFF] ^ (_value >> 8);
                }

                _value = _value ^ DefaultSeed;
            }
        }
        /// <summary>
        /// Symmetric stream cipher: the same key and the same byte order both encrypt and decrypt.
        /// </summary>
        public class Rc4
        {
            private byte[] _S;
            private int _x;
            private int _y;

            /// <summary>
            /// Initializes a new instance of the <see cref="BRIBEVEL.Core.SaveStream.Rc4"/> class.
            /// You should reuse this object across multiple encryptions, in order
            /// to avoid allocations.
            /// </summary>
            /// <param name="key">Initial encryption key.</param>
            public Rc4(byte[] key)
            {
                SetKey(key);
            }

            /// <summary>
            /// Sets the key for the encryption.
            /// </summary>
            /// <param name="key">Encryption Key.</param>
            public void SetKey(byte[] key)
            {
                // An empty key throws DivideByZeroException at the modulo below, and a null key
                // throws NullReferenceException here.
                int keyLen = key.Length;
                if (_S == null)
                {
                    _S = new byte[256];
                }

                for (int i = 0; i < 256; i++)
                {
                    _S[i] = (byte)i;
                }

                int j = 0;
                int swap = 0;
                for (int i = 0; i < 256; i++)
                {
                    // Key scheduling: the key bytes repeat cyclically over 256 swaps. A 4-byte key
                    // is used 64 times.
                    j = (j + key[i % keyLen] + _S[i]) & 0xFF;
                    swap = _S[i];
                    _S[i] = _S[j];
                    _S[j] = (byte)swap;
                }

                Reset();
            }

            /// <summary>
            /// Resets the mask at current position. Basically takes the state to the one
            /// after we call SetKey. It's easier to do this than to recreate the RC-4 object.
            /// </summary>
            public void Reset()
            {
                _x = _y = 0;
            }

            /// <summary>
            /// Gets the mask for the current position...
            /// </summary>
            /// <returns>The mask at given position.</returns>
            byte GetNextMask()
            {
                _x = (_x + 1) & 0xFF;
                _y = (_y + _S[_x]) & 0xFF;

                var swap = _S[_x];
                _S[_x] = _S[_y];
                _S[_y] = swap;

                // Each call swaps two state entries, so the mask depends on every byte processed
                // before it.
                return _S[(_S[_x] + _S[_y]) & 0xFF];
            }

            /// <summary>
            /// Process the given buffer. Encrypts/decrypts the bytes in place,
            /// modifying the buffer.
            /// </summary>
            /// <param name="buffer">The buffer.</param>
            /// <param name="offset">The initial offset of the buffer to process.</param>
            /// <param name="count">Count number of bytes to process.</param>
            public void ProcessInPlace(byte[] buffer, int offset, int count)
            {
                while (--count >= 0)
                {
                    buffer[offset++] ^= GetNextMask();
                }
            }
        }
    }
}
