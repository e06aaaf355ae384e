/*
 * Writes and reads the binary header of a correction file with BinaryWriter and BinaryReader,
 * whose integers are little-endian. Write emits only the header, creating or overwriting the file.
 * Size gives the byte offset where the data that follows must start. Read parses from the start of
 * a memory-mapped file and leaves the data to the caller.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;

namespace Hyperspectral.ReflCharFile.CorrectionProtocol
{
    /// <summary>
    /// 校正文件头：版本(ushort)、项数(ushort)，然后每项为编号(int)、长度(int)、内容；
    /// 数据紧随其后，从Size开始
    /// </summary>
    public class ProtocolHeader
    {
        private readonly List<FunctionDeclaration> _declarations;

        public ushort Version { get; }

        public ushort Count { get; }

        /// <summary>
        /// For example, entries of 10 and 6 bytes give 4 + (8+10) + (8+6) = 36.
        /// </summary>
        public long Size => 4 + _declarations.Sum(d => 8L + d.Length);

        public ProtocolHeader(ushort version, ushort count, List<FunctionDeclaration> declarations)
        {
            Version = version;
            Count = count;
            _declarations = declarations;
        }

        public FunctionDeclaration GetFunctionDeclaration(int id)
        {
            // Throws InvalidOperationException when no entry has the id; with duplicate ids, the
            // first entry wins.
            return _declarations.First(d => d.Id == id);
        }

        public static void Write(string fileName, ProtocolHeader header)
        {
            using (var writer = new BinaryWriter(File.Create(fileName)))
            {
                writer.Write(header.Version);
                // Count is written as stored rather than taken from the list, so it must equal the
                // number of entries for Read to parse the file back.
                writer.Write(header.Count);
                foreach (var declaration in header._declarations)
                {
                    writer.Write(declaration.Id);
                    writer.Write(declaration.Length);
                    writer.Write(declaration.Value, 0, declaration.Length);
                }
            }
        }

        public static ProtocolHeader Read(MemoryMappedFile mappedFile)
        {
            // A size of 0 maps the view from offset 0 to the end of the file.
            using (var reader = new BinaryReader(mappedFile.CreateViewStream(0, 0, MemoryMappedFileAccess.Read)))
            {
                var version = reader.ReadUInt16();
                var count = reader.ReadUInt16();
                var declarations = new List<FunctionDeclaration>();
                for (int i = 0; i < count; i++)
                {
                    var id = reader.ReadInt32();
                    var length = reader.ReadInt32();
                    declarations.Add(new FunctionDeclaration(id, length, reader.ReadBytes(length)));
                }
                return new ProtocolHeader(version, count, declarations);
            }
        }
    }
}
