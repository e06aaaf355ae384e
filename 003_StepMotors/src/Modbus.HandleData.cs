/*
 * Sends a command frame over an ICommStream and collects exactly the reply length the command
 * declares within the stream's read timeout. Only a full-length reply reaches the command's Check;
 * an empty result there lets Handle decode it, any other text is thrown.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace StepMotors {
	    public static partial class Modbus { 
        /// <summary> 
        /// 向流中发送消息并读取响应。 
        /// </summary> 
        public static T SendCmd<T> (this ICommStream stream, BaseCmd<T> cmd){
            // Locking the stream keeps each write together with its reply when several threads
            // share one stream, so no caller reads another's answer.
            lock (stream) {
                // 发送数据 
                stream.Write(cmd.Send(), 0, cmd.Send().Length);
                // 读取响应 
                return HandleData(stream, cmd);
            }
        }
		  /// <summary>
		  /// Example: bytes 1,3,4,0x0A print as [1,3,4,a]; values are unpadded lowercase hex and an
		  /// empty array gives an empty string.
		  /// </summary>
		  internal static String PrintHex(this Byte[] buf) { 
        var sb = new System.Text.StringBuilder(); 
        for (Int32 i = 0; i < buf.Length; i++) { 
            if (i == 0) { 
                sb.Append('['); 
            } 

            sb.Append($"{buf[i]:x}"); 

            if (i == buf.Length - 1) { 
                sb.Append(']'); 
            } else { 
                sb.Append(","); 
            } 
        } 
        return sb.ToString(); 
    } 

    internal static T HandleData<T>(ICommStream stream, BaseCmd<T> cmd) { 
        var timeout = stream.ReadTimeout;

        // The timeout is spent twice: once waiting here for the first byte, then again from the
        // stopwatch below for the rest.
        if (!WaitUntilAvailable(stream, timeout)) {
            throw new TimeoutException();
        }

        // 开启计时器开始计时 
        var sw = Stopwatch.StartNew(); 
        Int32 total = 0; 
        var buf = new Byte[cmd.ReceiveLength]; 

        do { 
            // 读取一批数据 
            var nums = stream.Read(buf, total, buf.Length - total); 
            // 计数 
            total += nums; 

            // 没收到足够的字节就继续 
            if (total < buf.Length) { 
                while (stream.Available < 1 && timeout > sw.ElapsedMilliseconds) { 
                    Thread.Sleep(1); 
                } 
                // continue jumps to the while test, so an expired timeout ends the loop instead of
                // reading again.
                continue; 
            } 
            break; 
        } while (timeout > sw.ElapsedMilliseconds); 

        // A short reply, or one that never filled the buffer, ends with an exception naming both
        // byte counts.
        if (total == buf.Length) { 
            var chk = cmd.Check(buf);
            if (String.IsNullOrEmpty(chk)) { 
                return cmd.Handle(buf); 
            } 
            throw new Exception(chk); 
        } 
        throw new Exception($"Required {buf.Length} bytes but received {total} bytes."); 
		} 
	
		private static bool WaitUntilAvailable(ICommStream stream, int timeout) {
            var sw = Stopwatch.StartNew();
            while (stream.Available < 1 && timeout > sw.ElapsedMilliseconds) {
                Thread.Sleep(50);
            }
            return stream.Available > 0;
        }

    }
}
