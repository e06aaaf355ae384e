/*
 * An immutable header entry; ProtocolHeader writes and sizes an entry by Length, not by Value's
 * size, so Value must hold at least Length bytes.
 */
namespace Hyperspectral.ReflCharFile.CorrectionProtocol
{
    /// <summary>
    /// 文件头中的一项：编号、长度、内容
    /// </summary>
    public class FunctionDeclaration
    {
        public int Id { get; }

        public int Length { get; }

        public byte[] Value { get; }

        public FunctionDeclaration(int id, int length, byte[] value)
        {
            Id = id;
            Length = length;
            Value = value;
        }
    }
}
