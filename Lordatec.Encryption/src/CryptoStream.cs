using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Lordatec.Encryption.CodeContracts;

namespace Lordatec.Encryption
{
    /// <summary>
    ///     A CryptoStream wraps another stream transparently and encrypts the data flowing through it. An encrypted
    ///     CryptoStream transparently decrypts the stream at any time reading and seeking.<br />
    ///     The data is encrypted and decrypted in blocks. This results in a small amount of storage overhead for each
    ///     block of data. This allows very fast random access as one can seek directly to any block.<br />
    ///     All read/write operations are single-threaded: no asynchronous calls are supported. The Length property is
    ///     computed from the length of the underlying stream.
    /// </summary>
    public sealed class CryptoStream : Stream
    {
        /// <summary>
        ///     CryptoStream has a maximum block size due to the length field of the AEAD-algorithm (in our case AES-GCm): max
        ///     length is 32 bit. We define a maximum block size of 1 MByte.
        /// </summary>
        private const int MaxBlockSize = 1024 * 1024;

        /// <summary>
        ///     The unique header of a crypto stream looks like this:<br />
        ///     [xx]{16}     - 128 bit signature<br />
        ///     [xx]{4}      - key length: int<br />
        ///     [xx]{n}      - key<br />
        /// </summary>
        private static readonly byte[] MagicHeader = new Guid("5F35E4D9-CC3D-4151-9BBF-94E435015CE6").ToByteArray();

        private static readonly int MagicHeaderLength = MagicHeader.Length;

        #region Private fields and constructor

        public interface IProtectData : IDisposable {
            int CryptogramOverhead { get; }
            byte[] Protect(byte[] data);
            byte[] Unprotect(byte[] data);
        }

        /// <summary>
        ///     The underlying source stream.
        /// </summary>
        private readonly Stream _sourceStream;

        private readonly IProtectData _protector;

        /// <summary>
        ///     A flag for each block that denotes whether it is encrypted. This is determined implicitly by the length of
        ///     the source stream.
        /// </summary>
        private readonly List<bool> _encryptedBlocks;

        /// <summary>
        ///     The decrypted block currently worked upon.
        /// </summary>
        private readonly byte[] _buffer;

        /// <summary>
        ///     Index of the block in the buffer.
        /// </summary>
        private int _bufferIdx;

        /// <summary>
        ///     The amount of bytes used in the buffer
        /// </summary>
        private int _bufferLength;

        /// <summary>
        ///     Offset of the position in the buffer.
        /// </summary>
        private int _bufferOffset;

        /// <summary>
        ///     A flag indicating whether the buffercontent has changed and needs to be flushed.
        /// </summary>
        private bool _isDirty;

        /// <summary>
        ///     1 if Dispose() has finished and _sourceStream has been closed and disposed.
        /// </summary>
        private volatile int _disposed;

        /// <summary>
        ///     The offset of the start of the crypto stream. This is after the magic number and the key.
        /// </summary>
        private readonly long _endOfHeader;

        private CryptoStream(Stream sourceStream, IProtectData protector, bool sourceIsEncrypted) {
            // The source position at this point is taken as the end of the header. Both factories
            // leave the stream right after the key, and every block offset is computed from this
            // value.
            _endOfHeader = sourceStream.Position;
            _sourceStream = sourceStream;
            _protector = protector;
            // The block flags are derived from the stored length alone. A reading stream marks
            // every existing block encrypted, and a writing stream marks none.
            _encryptedBlocks = Enumerable.Repeat(sourceIsEncrypted, GetBlockCount(sourceStream.Length - _endOfHeader, MaxBlockSize)).ToList();
            // The rented array may be larger than MaxBlockSize. Only the first MaxBlockSize bytes
            // are used, and the array goes back to the pool in Dispose.
            _buffer = ArrayPool<byte>.Shared.Rent(MaxBlockSize);

            ReadBuffer();
        }

        #endregion

        #region Static methods

        /// <summary>
        ///     Opens a crypto stream with an existing source stream. If the signature does not match the input stream is
        ///     returned.<br />
        ///     As a 128 bit signature and the key length are stored in the header of the crypto stream the function
        ///     requires more than that amount of source stream.
        /// </summary>
        /// <param name="sourceStream">
        ///     The input stream for reading and writing.
        /// </param>
        /// <param name="protectorFactory">
        ///     The factory for the protect data stream.
        /// </param>
        /// <returns>
        ///     A CryptoStream instance for reading and writing. If the signature does not match the source stream is
        ///     returned.
        /// </returns>
        public static Stream ForReading(Stream sourceStream, Func<Byte[], IProtectData> protectorFactory) {
            if (!IsEncryptedStream(sourceStream, out var key)) {
                return sourceStream;
            }

            // The reader has just consumed the key, so the new stream takes its current position
            // as the end of the header.
            return new CryptoStream(sourceStream, protectorFactory(key), true);
        }

        /// <summary>
        ///     Prepares a CryptoStream for writing, i.e. all previous contents of the target stream will be lost!
        /// </summary>
        /// <param name="targetStream"></param>
        /// <param name="key">
        ///     The cryptographic key stored in the header of the stream.<br />
        ///     It is very important to use savy methods to store your random key as the key may be required at unknown times.
        /// </param>
        /// <param name="protector"></param>
        /// <param name="length">The length of the cipher stream.</param>
        /// <returns></returns>
        public static Stream ForWriting(Stream targetStream, byte[] key, IProtectData protector, long? length = null) {
            Check.Argument(length == null || length > -1, "length == null || length > -1");
            Check.Argument(targetStream.CanWrite, "targetStream.CanWrite");

            // The length passed in is the plaintext length. The space reserved covers the header,
            // with 4 bytes for the key length, plus one overhead per block.
            targetStream.SetLength(CryptoLengthToSourceLength(length ?? 0, MaxBlockSize, protector.CryptogramOverhead, MagicHeaderLength + 4 + key.Length)); // reserve space for the full file
            // The header is always written at the very start, so earlier contents are overwritten.
            targetStream.Seek(0, SeekOrigin.Begin);
            using (var binaryStream = new BinaryWriter(targetStream, Encoding.UTF8, true)) {
                binaryStream.Write(MagicHeader);
                binaryStream.Write(key.Length);
                binaryStream.Write(key);
                binaryStream.Flush();
            }

            return new CryptoStream(targetStream, protector, false);
        }

        /// <summary>
        ///     Checks the signature of a source stream.
        /// </summary>
        /// <param name="sourceStream">
        ///     The input stream for reading and writing.
        /// </param>
        /// <returns>
        ///     A true if the signature matches, otherwise false.
        /// </returns>
        public static bool IsEncryptedStream(Stream sourceStream) {
            return IsEncryptedStream(sourceStream, out _);
        }

        /// <summary>
        ///     Checks the signature of a source stream and extracts the cryptographic key from the header.
        /// </summary>
        /// <param name="sourceStream">
        ///     The input stream for reading and writing.
        /// </param>
        /// <param name="key">Out parameter for the key.</param>
        /// <returns>
        ///     A true if the signature matches, otherwise false.
        /// </returns>
        public static bool IsEncryptedStream(Stream sourceStream, [NotNullWhen(true)] out byte[]? key) {
            Check.Argument(sourceStream.CanRead, "sourceStream.CanRead");
            // A stream that cannot seek can only be checked from its start, because the signature
            // sits at offset 0.
            Check.Argument(sourceStream.CanSeek || sourceStream.Position == 0, "sourceStream.CanSeek || sourceStream.Position == 0");

            key = null;
            // A stream no longer than the signature plus the length field cannot hold a key, so it
            // counts as not encrypted.
            if (sourceStream.Length <= MagicHeaderLength + 4) {
                return false;
            }

            if (sourceStream.Position != 0) {
                sourceStream.Seek(0, SeekOrigin.Begin);
            }

            using var binaryReader = new BinaryReader(sourceStream, Encoding.UTF8, true);
            var magicHeader = binaryReader.ReadBytes(MagicHeaderLength);
            if (!MagicHeader.SequenceEqual(magicHeader)) return false;

            var keyLength = binaryReader.ReadInt32();
            // A key length running past the end of the stream is treated as no signature rather
            // than read short.
            if (sourceStream.Length < (MagicHeaderLength + 4 + keyLength)) return false;
            key = binaryReader.ReadBytes(keyLength);

            return true;
        }

        /// <summary>
        ///     This is for fast conversion between file size and cipher length. It doesn't check whether it's really a crypto
        ///     stream!<br />
        ///     Beware: for each block the cryptogram overhead will be added.
        /// </summary>
        /// <param name="sourceStream">
        ///     The input stream for reading.
        /// </param>
        /// <param name="cryptogramOverhead"></param>
        /// <returns>The Length when the crypto stream would be opened for reading.</returns>
        public static long GetStreamSize(Stream sourceStream, int cryptogramOverhead) {
            Check.Argument(sourceStream.CanRead, "sourceStream.CanRead");
            Check.Argument(sourceStream.CanSeek || sourceStream.Position == 0, "sourceStream.CanSeek || sourceStream.Position == 0");

            if (sourceStream.Length <= MagicHeaderLength + 4) {
                return sourceStream.Length;
            }

            if (sourceStream.Position != 0) {
                sourceStream.Seek(0, SeekOrigin.Begin);
            }

            long cryptoLength;
            using (var binaryStream = new BinaryReader(sourceStream, Encoding.UTF8, true)) {
                var magicHeader = binaryStream.ReadBytes(MagicHeaderLength);
                if (!MagicHeader.SequenceEqual(magicHeader)) {
                    // Without the signature the stream is rewound and its own length is returned.
                    // The position is always back at 0 on return.
                    sourceStream.Seek(0, SeekOrigin.Begin);
                    return sourceStream.Length;
                }

                var keyLength = binaryStream.ReadInt32();
                Check.Argument(sourceStream.Length >= MagicHeaderLength + 4 + keyLength, "sourceStream.Length >= MagicHeaderLength + sizeof(int) + keyLength");

                sourceStream.Seek(0, SeekOrigin.Begin);
                // The header size comes from the stored key length. The rest of the source is
                // converted block by block.
                cryptoLength = SourceLengthToCryptoLength((MagicHeaderLength + 4 + keyLength), sourceStream.Length, cryptogramOverhead);
            }
            return cryptoLength;
        }

        #endregion

        #region Methods

        public override void Flush() {
            CheckNotDisposed();
            if (_isDirty) { FlushBuffer(); }
            _sourceStream.Flush();
        }

        /// <summary>
        /// The buffered content up to the larger of the current offset and the loaded length is
        /// encrypted and written, so bytes after the position inside the block are kept.
        /// </summary>
        private void FlushBuffer() {
            if (_bufferOffset <= 0) return;

            var length = Math.Max(_bufferOffset, _bufferLength);
            var input = new byte[length];
            Array.Copy(_buffer, input, length);
            var output = _protector.Protect(input);
            _sourceStream.Position = ((long)_bufferIdx * MaxBlockSize) + _endOfHeader;
            _sourceStream.Write(output, 0, output.Length);
            // Writing past the known blocks grows the flag list with unencrypted entries for any
            // gap, so the indexes stay aligned with block numbers.
            while (_bufferIdx >= _encryptedBlocks.Count) {
                _encryptedBlocks.Add(false);
            }

            _encryptedBlocks[_bufferIdx] = true;
            _isDirty = false;
        }

        public override int Read(byte[] buffer, int offset, int count) {
            CheckNotDisposed();
            var totalBytesRead = 0;
            while (count > 0) {
                var availableContent = _bufferLength - _bufferOffset;
                if (availableContent == 0) {
                    // Reading never goes past the last known block, so the end of the stream
                    // returns fewer bytes than requested, or 0.
                    if (_bufferIdx + 1 >= _encryptedBlocks.Count) {
                        break;
                    }

                    _bufferIdx++;
                    _bufferOffset = 0;
                    ReadBuffer();
                } else {
                    var bytesRead = Math.Min(count, availableContent);
                    Array.Copy(_buffer, _bufferOffset, buffer, offset, bytesRead);
                    _bufferOffset += bytesRead;
                    offset += bytesRead;
                    count -= bytesRead;
                    totalBytesRead += bytesRead;
                }
            }
            return totalBytesRead;
        }

        public override long Seek(long offset, SeekOrigin origin) {
            CheckNotDisposed();
            long absoluteSeekPosition;
            switch (origin) {
                case SeekOrigin.Begin:
                    absoluteSeekPosition = offset;
                    break;
                case SeekOrigin.Current:
                    absoluteSeekPosition = Position + offset;
                    break;
                case SeekOrigin.End:
                    absoluteSeekPosition = Length + offset;
                    break;
                default:
                    throw new ArgumentException("Invalid seek origin", nameof(origin));
            }

            if (absoluteSeekPosition < 0) {
                throw new IOException("Cannot seek before the beginning of the stream.");
            }

            // Pending changes are encrypted before the buffer is replaced by another block.
            if (_isDirty) FlushBuffer();
            // A plaintext block holds MaxBlockSize minus the overhead, so the block index divides
            // by that. With an overhead of 28, each block holds 1,048,548 bytes, and position
            // 2,000,000 maps to block 1 at offset 951,452.
            _bufferIdx = (int)(absoluteSeekPosition / (MaxBlockSize - _protector.CryptogramOverhead));
            _bufferOffset = (int)(absoluteSeekPosition % (MaxBlockSize - _protector.CryptogramOverhead));
            ReadBuffer();

            return absoluteSeekPosition;
        }

        public override void SetLength(long value) {
            Check.ArgumentRange(value >= 0, "Length cannot be negative.");
            CheckNotDisposed();

            if (_isDirty) FlushBuffer();

            var cipherLength = CryptoLengthToSourceLength(value, MaxBlockSize, _protector.CryptogramOverhead, _endOfHeader);

            // The block count for a plaintext length uses the plaintext capacity per block. The
            // source length then adds one overhead per block.
            var newBlockCount = GetBlockCount(value, MaxBlockSize - _protector.CryptogramOverhead);
            if (newBlockCount <= _encryptedBlocks.Count) {
                var newLastBlockIndex = newBlockCount - 1;
                var newLastBlockLength = (int)(value % (MaxBlockSize - _protector.CryptogramOverhead));
                // When the new end falls inside a block, that block is decrypted, cut to the new
                // length and encrypted again, so its stored size matches the truncated source.
                if (newLastBlockLength > 0) {
                    // Load new end of stream
                    _bufferIdx = newLastBlockIndex;
                    _bufferOffset = 0;
                    ReadBuffer();
                    _bufferOffset = newLastBlockLength;
                    _bufferLength = newLastBlockLength;
                    _isDirty = true;
                    FlushBuffer();
                }

                _sourceStream.SetLength(cipherLength);
                _encryptedBlocks.RemoveRange(newBlockCount, _encryptedBlocks.Count - newBlockCount);
            }
            else if (newBlockCount > _encryptedBlocks.Count) {
                _sourceStream.SetLength(cipherLength);
                _encryptedBlocks.AddRange(Enumerable.Repeat(false, newBlockCount - _encryptedBlocks.Count));
            }

            // A position left beyond the new end is pulled back to it.
            if (Position > value) {
                Seek(value, SeekOrigin.Begin);
            }
        }

        public override void Write(byte[] buffer, int offset, int count) {
            CheckNotDisposed();
            while (count > 0) {
                // The current block is written out and the next one loaded when the block is
                // full.
                if (_bufferOffset == MaxBlockSize - _protector.CryptogramOverhead) {
                    FlushBuffer();
                    _bufferIdx++;
                    _bufferOffset = 0;
                    ReadBuffer();
                }

                var bufferFree = MaxBlockSize - _protector.CryptogramOverhead - _bufferOffset;
                var bytesToCopy = Math.Min(count, bufferFree);
                Array.Copy(buffer, offset, _buffer, _bufferOffset, bytesToCopy);
                _bufferOffset += bytesToCopy;
                _bufferLength = Math.Max(_bufferLength, _bufferOffset);
                offset += bytesToCopy;
                count -= bytesToCopy;
                _isDirty = true;
            }
        }

        #endregion

        #region Properties

        public override bool CanRead => _sourceStream.CanRead;
        public override bool CanSeek => _sourceStream.CanSeek;
        public override bool CanWrite => _sourceStream.CanWrite;

        /// <summary>
        ///     Returns the cleartext length of the stream. It is computed from the length of the underlying source stream.
        /// </summary>
        public override long Length => SourceLengthToCryptoLength(_sourceStream.Length, _protector.CryptogramOverhead);

        /// <summary>
        ///     Returns or sets the cleartext position of the stream.
        /// </summary>
        public override long Position {
            // The position counts plaintext bytes, so whole blocks contribute their plaintext
            // capacity, not MaxBlockSize.
            get => _bufferOffset + ((long)_bufferIdx * (MaxBlockSize - _protector.CryptogramOverhead));
            set => Seek(value, SeekOrigin.Begin);
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing) {
            // The exchange makes the cleanup run once, even when Dispose is called repeatedly. The
            // finally block disposes the protector even if the final flush or the source disposal
            // throws.
            if (disposing && Interlocked.Exchange(ref _disposed, 1) == 0) {
                try {
                    if (_isDirty) FlushBuffer();
                    ArrayPool<byte>.Shared.Return(_buffer);
                    _sourceStream.Dispose();
                }
                finally {
                    _protector.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void CheckNotDisposed() {
            Check.NotDisposed(_disposed != 0, this);
        }

        #endregion


        #region Little helper functions

        private void ReadBuffer() {
            // A stored block always takes MaxBlockSize bytes of the source, except the last one,
            // so block i starts at i * MaxBlockSize after the header whatever the overhead.
            var offset = (long)_bufferIdx * MaxBlockSize + _endOfHeader;
            if (_sourceStream.Position != offset) {
                _sourceStream.Position = offset;
            }

            // Blocks not marked as encrypted, or lying past the known blocks, load as empty. A
            // later write then starts from a zeroed length rather than from stale bytes.
            if (_bufferIdx < _encryptedBlocks.Count && _encryptedBlocks[_bufferIdx]) {
                // The last block may be shorter than MaxBlockSize, so the read is clamped to the
                // bytes that remain in the source.
                var input = new byte[Math.Min(MaxBlockSize, _sourceStream.Length - offset)]; // Check for EOF;
                try {
                    _sourceStream.ReadExactly(input);
                    var output = _protector.Unprotect(input);
                    Array.Copy(output, _buffer, output.Length);
                    _bufferLength = output.Length;
                }
                catch (EndOfStreamException) {
                    _bufferLength = 0;
                    return;
                }
            }
            else {
                _bufferLength = 0;
            }
        }

        private static int GetBlockCount(long totalSize, int blockSize) {
            // This rounds up to whole blocks: a size of 0 gives 0 blocks, and 1 up to blockSize
            // gives 1 block.
            return (int)((totalSize + blockSize - 1) / blockSize);
        }

        private static long CryptoLengthToSourceLength(long length, int maxBlockSize, int cryptogramOverhead, long endOfHeader) {
            // This is the inverse direction. With an overhead of 28, a plaintext length of
            // 1,048,549 needs 2 blocks, so the source length is endOfHeader + 1,048,549 + 56.
            return endOfHeader + length + (GetBlockCount(length, maxBlockSize - cryptogramOverhead) * cryptogramOverhead);
        }

        /// <summary>
        /// The stored length counts full MaxBlockSize blocks, each carrying one overhead. For
        /// example, with a 28-byte overhead, 2,097,200 data bytes form 2 blocks, giving 2,097,144
        /// plaintext bytes.
        /// </summary>
        private long SourceLengthToCryptoLength(long sourceStreamLength, int cryptogramOverhead) {
            return SourceLengthToCryptoLength(_endOfHeader, sourceStreamLength, cryptogramOverhead);
        }

        private static long SourceLengthToCryptoLength(long endOfHeader, long sourceStreamLength, int cryptogramOverhead) {
            var dataLength = sourceStreamLength - endOfHeader;
            var blockCount = GetBlockCount(dataLength, MaxBlockSize);
            return dataLength - (blockCount * cryptogramOverhead);
        }

        #endregion
    }
}
