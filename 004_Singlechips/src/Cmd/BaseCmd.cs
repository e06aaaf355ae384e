/*
 * Defines the shared contract for serial device commands. Each subclass supplies its outgoing
 * frames through Send, a header test through Check and a decoder through Handle. On the receive
 * side, CheckAndHandle takes a byte list shared with whoever fills it, plus the lock object
 * guarding that list. Under the lock, it pulls out the first ReceiveLength-byte window that passes
 * Check, then decodes it. Every thread that touches the same list must lock the same object,
 * because matching and removal both happen inside that lock.
 */
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 控制底层设备命令的基类，该类由以下三个线程完成对串口中字节流的操作：
    /// 1. 将需要发送的命令转变为PC可以认识的字节流，并在需要的时间将准备好的数据输入带串口中发送出去；
    /// 2. 将串口中采集到的字节流输入到类内的一个静态属性字节队列中；
    /// 3. 以类实例为单位逐条检查是否满足类内的检测条件，如果满足，则将该实例添加到结果集中；
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BaseCmd<T>
    {
        /// <summary>
        /// 是否为异步操作，如果为异步操作，则置为true
        /// </summary>
        internal abstract bool Async { get; }
        internal abstract int ReceivePackageCount { get; }
        /// <summary>
        /// 应答帧长度
        /// </summary>
        internal abstract int ReceiveLength { get; }
        internal abstract int SendLength { get; }
        internal virtual int RepeatCount { get { return 1; } }
        /// <summary>
        /// 该命令发送后的超时处理时长，如果设定为0，则系统默认接受不到数据处理
        /// </summary>
        internal abstract int Timeout { get; }
        /// <summary>
        /// 检查数据是否满足命令要求
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        internal abstract bool Check(List<byte> buf);
        /// <summary>
        /// 一条数据验证通过后的处理结果
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        internal abstract T Handle(List<byte> buf);
        /// <summary>
        /// 需要发送的数据序列数组
        /// </summary>
        /// <returns></returns>
        internal abstract List<byte[]> Send();

        /// <summary>
        /// 验证和
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        internal bool CheckAndHandle(object olock, List<byte> buf, out T result)
        {
            result = default(T);
            // A zero ReceiveLength means no reply is awaited: Handle gets null and success is
            // reported at once, so a subclass using zero must not index buf in Handle.
            if (ReceiveLength == 0)
            {
                result = Handle(null);
                return true;
            }

            // Any exception thrown while matching or decoding, such as an index past the end of a
            // window, is treated as no match. If Handle threw, the frame has already been removed
            // from buf by then.
            try
            {
                List<byte> v = FindAndRemove(olock, buf);
                if (null != v && v.Count > 0)
                {
                    // Handle runs after the lock is released and works on its own copy of the
                    // frame.
                    result = Handle(v);
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// 在list中找到符合命令要求的子list，并返回，如果list中没有子list满足条件，则返回为null
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        private List<byte> FindAndRemove(object olock, List<byte> buf)
        {
            if (buf.Count == 0)
                return null;
            int index = -1;
            List<byte> handle = null;
            lock (olock)
            {

                // The window slides one byte at a time, so a frame preceded by stray bytes is
                // still found. With 130 bytes buffered and ReceiveLength 60, offsets 0 to 70 are
                // tried and the first match wins. Every window holds exactly ReceiveLength bytes,
                // which is why subclass Check methods index fixed positions.
                for (int i = 0; i <= buf.Count - ReceiveLength; i++)
                {
                    List<byte> temp = buf.Skip(i).Take(ReceiveLength).ToList();
                    if (this.Check(temp))
                    {
                        handle = temp.ToList();
                        index = i;
                        break;
                    }
                }
                if (index != -1)
                {
                    // Only the matched frame is cut out; bytes before it stay in buf, and a second
                    // identical frame waits for the next call.
                    buf.RemoveRange(index, ReceiveLength);
                }
            }
            return handle;
        }
    }
}
