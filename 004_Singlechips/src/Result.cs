/*
 * Pairs a success flag with a value, so a failed exchange is distinguishable from a default reply.
 */
namespace Singlechips
{
    public class Result<T>
    {
        public Result(bool success, T value)
        {
            Success = success;
            Value = value;
        }
        public bool Success { get; set; }
        public T Value { get; set; }
    }
}
