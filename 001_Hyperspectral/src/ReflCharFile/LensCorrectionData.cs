/*
 * Holds lens correction data, either as a read-only view of a saved file or as a writable
 * in-memory scratch map. A row is Samples × Bands floats stored band by band. A Line correction
 * has one row, while a Suface correction has Lines face rows plus one line row placed after them
 * at index Lines. Writers fill rows through SetLineData and SetFaceData, which mark _savedTags,
 * then call CreateVerificationCode to put a digest string into Header, then call Save, which
 * writes the header and appends the rows. Readers use GetLineData and GetFaceData, and
 * VerifCorrectionData recomputes the digest in the same order to compare it with the stored one.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.Cryptography;
using Hyperspectral.SpectralFile;
using Hyperspectral.Tools;

namespace Hyperspectral.ReflCharFile
{
    public class LensCorrectionData
    {
        /// <summary>
        /// For writable data this is the caller's own header object; CreateVerificationCode writes
        /// its MD5 property.
        /// </summary>
        public readonly LensCorrectionHeader Header;

        /// <summary>
        /// For read-only data the map covers the whole file, header included, so reads add Offset;
        /// the writable map holds rows only, starting at byte 0.
        /// </summary>
        private readonly MemoryMappedFile _raw;

        private readonly bool _readOnly;

        /// <summary>
        /// One flag per row of the writable map, set by each Set method; it stays null for
        /// read-only instances, which is why the completeness checks test _readOnly first.
        /// </summary>
        private bool[] _savedTags;

        public const string FILE_EXTENSION = ".briretolens";

        public int Lines => Header.Lines;

        public int Samples => Header.Samples;

        public int Bands => Header.Bands;

        public long Offset => Header.Offset;

        /// <summary>
        /// Bytes per row, computed in int; e.g. 100 samples × 50 bands × 4 = 20000.
        /// </summary>
        public int SizeOfLine => Samples * Bands * 4;

        /// <summary>
        /// 构造一个只读的标定文件
        /// </summary>
        public LensCorrectionData(string fileName)
        {
            if (!fileName.EndsWith(FILE_EXTENSION))
            {
                throw new ArgumentException("Please check file extension");
            }

            // The whole file is mapped and the header is parsed from the same map, so the header's
            // Offset marks where the rows begin within it.
            _raw = MemoryMappedFile.CreateFromFile(fileName, FileMode.Open);
            Header = new LensCorrectionHeader(_raw);
            _readOnly = true;
        }

        /// <summary>
        /// Wraps an existing map in read-only mode; Dispose disposes that map.
        /// </summary>
        public LensCorrectionData(MemoryMappedFile raw)
        {
            _raw = raw;
            Header = new LensCorrectionHeader(_raw);
            _readOnly = true;
        }

        /// <summary>
        /// 构造一个可写的标定文件
        /// </summary>
        /// <param name="header">数据文件头</param>
        public LensCorrectionData(LensCorrectionHeader header) : this(Guid.NewGuid().ToString(), header)
        {
        }

        public LensCorrectionData(string mapName, LensCorrectionHeader header)
        {
            Header = header;
            int lines = header.Type == LensCorrectionHeader.CorrectionType.Suface ? Lines + 1 : Lines;
            _savedTags = new bool[lines];
            // The name only labels a scratch map; where names are not supported the map is unnamed.
            _raw = OperatingSystem.IsWindows() ? MemoryMappedFile.CreateOrOpen(mapName, (long)lines * SizeOfLine, MemoryMappedFileAccess.ReadWrite)
                : MemoryMappedFile.CreateNew(null, (long)lines * SizeOfLine, MemoryMappedFileAccess.ReadWrite);
            _readOnly = false;
        }

        /// <summary>
        /// 存储校正数据
        /// </summary>
        /// <param name="data">校正数据</param>
        public unsafe void SetLineData(float[] data)
        {
            if (_readOnly)
            {
                throw new InvalidOperationException("This data is readOnly");
            }

            if (data.Length != SizeOfLine / 4)
            {
                throw new ArgumentOutOfRangeException();
            }

            // A Line correction keeps its single row at index 0; a Suface correction keeps it
            // after the face rows, at index Lines, the row the extra map space was allotted for.
            int line = Header.Type == LensCorrectionHeader.CorrectionType.Line ? 0 : Lines;
            var offset = (long)line * SizeOfLine;
            var bytes = data.Length * 4L;
            // The view spans exactly one row; the acquired pointer is advanced by PointerOffset so
            // it lands on the requested offset rather than on the aligned start of the view.
            var stream = _raw.CreateViewStream(offset, bytes);
            byte* ptr = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
            ptr += stream.PointerOffset;
            // Pinning the array lets its float bytes be copied as they are, in machine byte order,
            // which is the order the Get methods read back.
            fixed (float* pf = data)
            {
                var ptrT = (byte*)pf;
                for (var i = 0; i < bytes; i++)
                {
                    *ptr = *ptrT;
                    ptr++;
                    ptrT++;
                }
            }

            // Marks the row so the completeness checks in CreateVerificationCode and Save pass
            // once every row is written.
            _savedTags[line] = true;
            stream.ReleaseStream();
        }

        /// <summary>
        /// 存储校正数据
        /// </summary>
        /// <param name="data">校正数据</param>
        public unsafe void SetFaceData(int lineIndex, float[] data)
        {
            if (_readOnly)
            {
                throw new InvalidOperationException("This data is readOnly");
            }

            if (Header.Type != LensCorrectionHeader.CorrectionType.Suface)
            {
                throw new InvalidOperationException();
            }

            // Face rows occupy indices 0 to Lines - 1; index Lines is reserved for the line row.
            if (data.Length != SizeOfLine / 4 || lineIndex >= Lines)
            {
                throw new ArgumentOutOfRangeException();
            }

            var offset = (long)lineIndex * SizeOfLine;
            var bytes = data.Length * 4L;
            var stream = _raw.CreateViewStream(offset, bytes);
            byte* ptr = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
            ptr += stream.PointerOffset;
            fixed (float* pf = data)
            {
                var ptrT = (byte*)pf;
                for (var i = 0; i < bytes; i++)
                {
                    *ptr = *ptrT;
                    ptr++;
                    ptrT++;
                }
            }

            _savedTags[lineIndex] = true;
            stream.ReleaseStream();
        }

        /// <summary>
        /// 存储校正数据
        /// </summary>
        /// <param name="data">校正数据</param>
        public unsafe void SetFaceData(int lineIndex, byte[] data)
        {
            if (_readOnly)
            {
                throw new InvalidOperationException("This data is readOnly");
            }

            if (Header.Type != LensCorrectionHeader.CorrectionType.Suface)
            {
                throw new InvalidOperationException();
            }

            // Here data is raw bytes, so its length must equal SizeOfLine itself rather than
            // SizeOfLine / 4.
            if (data.Length != SizeOfLine || lineIndex >= Lines)
            {
                throw new ArgumentOutOfRangeException();
            }

            var offset = (long)lineIndex * SizeOfLine;
            int bytes = data.Length;
            MemoryMappedViewStream stream = _raw.CreateViewStream(offset, bytes);
            byte* ptr = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
            ptr += stream.PointerOffset;
            for (var i = 0; i < bytes; i++)
            {
                *ptr = data[i];
                ptr++;
            }

            _savedTags[lineIndex] = true;
            stream.ReleaseStream();
        }

        /// <summary>
        /// 获取单行校正数据
        /// </summary>
        /// <param name="supportBands">指定波段数</param>
        public unsafe float[] GetLineData(int[] supportBands = null)
        {
            // Validation runs before any pointer read, so band indexes outside the row cannot
            // reach the indexing below.
            CheckLayout(supportBands);
            // With a band subset, the result holds only those bands, Samples floats each, in the
            // order the subset lists them.
            var r = new float[supportBands == null ? SizeOfLine / 4 : Samples * supportBands.Length];
            var offset = (_readOnly ? Offset : 0) + (long)(Header.Type == LensCorrectionHeader.CorrectionType.Line ? 0 : Lines) * SizeOfLine;
            var bytes = SizeOfLine;
            MemoryMappedViewStream stream = _raw.CreateViewStream(offset, bytes);
            byte* basePtr = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
            basePtr += stream.PointerOffset;
            float* fPtr = (float*)basePtr;
            for (int i = 0; i < Samples; i++)
            {
                if (supportBands != null)
                {
                    for (int jj = 0; jj < supportBands.Length; jj++)
                    {
                        // Within a row, band j of sample i sits at i + j × Samples; e.g. with 3
                        // samples, sample 1 of band 1 is at 4, and a subset [1] copies it to
                        // position 1 of the result.
                        var srcIndex = i + supportBands[jj] * Samples;
                        r[i + jj * Samples] = fPtr[srcIndex];
                    }
                }
                else
                {
                    for (int j = 0; j < Bands; j++)
                    {
                        var index = i + j * Samples;
                        r[index] = fPtr[index];
                    }
                }
            }
            stream.ReleaseStream();
            return r;
        }

        /// <summary>
        /// 获取特定行下的标定数据
        /// </summary>
        /// <param name="line">行</param>
        /// <param name="supportBands">支持的波段标号（文件实际波段排列索引）</param>
        /// <returns></returns>
        public unsafe float[] GetFaceData(int line, int[] supportBands = null)
        {
            if (Header.Type != LensCorrectionHeader.CorrectionType.Suface)
            {
                throw new InvalidOperationException();
            }

            if (line < 0 || line >= Lines)
            {
                throw new ArgumentOutOfRangeException();
            }

            CheckLayout(supportBands);
            var r = new float[supportBands == null ? SizeOfLine / 4 : Samples * supportBands.Length];
            // Face row line starts line × SizeOfLine bytes into the row data, which in read-only
            // mode begins after the header.
            var offset = (_readOnly ? Offset : 0) + (long)line * SizeOfLine;
            var bytes = SizeOfLine;
            var stream = _raw.CreateViewStream(offset, bytes);


            byte* basePtr = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
            basePtr += stream.PointerOffset;
            var fPtr = (float*)basePtr;
            for (int i = 0; i < Samples; i++)
            {
                if (supportBands != null)
                {
                    for (var jj = 0; jj < supportBands.Length; jj++)
                    {
                        var srcIndex = i + supportBands[jj] * Samples;
                        r[i + jj * Samples] = fPtr[srcIndex];
                    }
                }
                else
                {
                    for (int j = 0; j < Bands; j++)
                    {
                        var index = i + j * Samples;
                        r[index] = fPtr[index];
                    }
                }
            }
            stream.ReleaseStream();
            return r;
        }

        /// <summary>
        /// 生成验证码
        /// </summary>
        /// <param name="progress">参数1代表当前进度，<br/></param>
        /// 参数2代表总进度，<br/>
        /// 参数3代表是否处理完成
        /// <returns></returns>
        public void CreateVerificationCode(Action<int, int, bool> progress = null)
        {
            // Writable data must have every row stored before hashing; read-only data skips this
            // check.
            if (!_readOnly && _savedTags.ToList().Exists(v => !v))
                throw new ArgumentNullException("Correction data not fully added");

            using (var md5 = MD5.Create())
            {
                byte[] hashBytes = null;
                switch (Header.Type)
                {
                    case LensCorrectionHeader.CorrectionType.Line:
                        {
                            var lineData = GetLineData().ToByteArray();
                            md5.TransformFinalBlock(lineData, 0, lineData.Length);
                            hashBytes = md5.Hash;
                            progress?.Invoke(1, 1, true);
                            break;
                        }

                    case LensCorrectionHeader.CorrectionType.Suface:
                        {
                            var lineData = GetLineData().ToByteArray();
                            // Face rows are hashed in index order and the line row last, as the
                            // final block; VerifCorrectionData uses this same order, and the
                            // stored and recomputed digests only match if both keep it.
                            for (int i = 0; i < Lines; i++)
                            {
                                var faceData = GetFaceData(i).ToByteArray();
                                // TransformBlock only feeds the hash here; with a null output
                                // buffer nothing is copied out.
                                md5.TransformBlock(faceData, 0, faceData.Length, hashBytes, 0); //添加一个校正块
                                progress?.Invoke(i + 1, Lines + 1, false);
                            }

                            md5.TransformFinalBlock(lineData, 0, lineData.Length);
                            hashBytes = md5.Hash;
                            progress?.Invoke(Lines + 1, Lines + 1, true);
                            break;
                        }

                    default:
                        throw new NotSupportedException();
                }

                // The digest is stored on the header as a string; Save refuses to write a file
                // without it.
                Header.MD5 = hashBytes.ToMd5();
            }
        }

        /// <summary>
        /// 校正文件校验
        /// </summary>
        /// <returns>数据完整为true，损坏为false</returns>
        public bool VerifCorrectionData(Action<int, int, bool> progress = null)
        {
            byte[] hashBytes = null;
            using (var md5 = MD5.Create())
            {
                switch (Header.Type)
                {
                    case LensCorrectionHeader.CorrectionType.Line:
                        {
                            var lineData = GetLineData().ToByteArray();
                            md5.TransformFinalBlock(lineData, 0, lineData.Length);
                            hashBytes = md5.Hash;
                            progress?.Invoke(1, 1, true);
                            break;
                        }

                    case LensCorrectionHeader.CorrectionType.Suface:
                        {
                            var lineData = GetLineData().ToByteArray();
                            for (int i = 0; i < Lines; i++)
                            {
                                var faceData = GetFaceData(i).ToByteArray();
                                md5.TransformBlock(faceData, 0, faceData.Length, hashBytes, 0); //添加一个校正块
                                progress?.Invoke(i + 1, Lines + 1, false);
                            }

                            md5.TransformFinalBlock(lineData, 0, lineData.Length);
                            hashBytes = md5.Hash;
                            progress?.Invoke(Lines + 1, Lines + 1, true);
                            break;
                        }

                    default:
                        throw new NotSupportedException();
                }
            }

            // Returns true only when the recomputed digest string equals the one read from the
            // header.
            return Header.MD5 == hashBytes.ToMd5();
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        public void Save(string filename)
        {
            if (!_readOnly && _savedTags.ToList().Exists(v => !v))
            {
                throw new ArgumentNullException("Correction data not fully added");
            }

            if (Header.MD5 == null)
            {
                throw new ArgumentNullException("MD5 is null");
            }

            // The header is written first and the rows are appended after it, so when the file is
            // reopened the header's Offset points at the first row.
            Header.Save(filename);
            using (FileStream fs = new FileStream(filename, FileMode.Append))
            {
                using (var viewAccessor = _raw.CreateViewAccessor())
                {
                    // Rows 0 to Lines - 1 are copied one at a time through a buffer of SizeOfLine
                    // bytes.
                    for (int i = 0; i < Lines; i++)
                    {
                        var offset = (_readOnly ? Offset : 0) + (long)i * SizeOfLine;
                        var buffer = new byte[SizeOfLine];
                        viewAccessor.ReadArray(offset, buffer, 0, buffer.Length);
                        fs.Write(buffer, 0, buffer.Length);
                    }

                    // A Suface correction has one more row, the line row at index Lines, which is
                    // written last.
                    if (Header.Type == LensCorrectionHeader.CorrectionType.Suface)
                    {
                        var offset = (_readOnly ? Offset : 0) + (long)Lines * SizeOfLine;
                        var buffer = new byte[SizeOfLine];
                        viewAccessor.ReadArray(offset, buffer, 0, buffer.Length);
                        fs.Write(buffer, 0, buffer.Length);
                    }
                }
            }
        }

        /// <summary>
        /// The class declares no IDisposable, so callers release the map, and for a file its
        /// mapping, by calling this method directly.
        /// </summary>
        public void Dispose()
        {
            _raw.Dispose();
        }

        private void CheckLayout(int[] supportBands)
        {
            // Comparing the long product with the int SizeOfLine rejects dimensions whose int byte
            // count wrapped or went negative, e.g. 40000 samples × 20000 bands.
            if (Samples < 0 || Bands < 0 || (long)Samples * Bands * 4 != SizeOfLine)
            {
                throw new InvalidDataException("Invalid correction data dimensions");
            }

            if (supportBands != null && supportBands.Any(b => b < 0 || b >= Bands))
            {
                throw new ArgumentOutOfRangeException(nameof(supportBands));
            }
        }
    }
}
