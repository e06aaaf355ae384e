/*
 * Runs request/reply exchanges with a device over one serial port. SerialPort_DataReceived appends
 * incoming bytes to a buffer guarded by olock, and SendAndWaitForResponse polls that buffer
 * through each command's CheckAndHandle. The waitReply flag marks a synchronous exchange in
 * progress. It clears the buffer and stamps LastSendTime when set, it makes a second synchronous
 * command be refused, and while it is false, received data goes to PassiveCmd instead. Open must
 * succeed before SendCmd; otherwise SendCmd closes and returns a failed Result.
 */
using Singlechips.Cmd;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Singlechips
{
    class SerialPortHelper
    {
        private SerialPort serialPort;

        public Parity Parity { get; set; }

        public bool IsOpen => serialPort?.IsOpen ?? false;

        public int BaudRate { get; set; } = 115200;

        public int DataBits { get; set; } = 8;

        /// <summary>
        /// Written on the port's event thread and read by commands on worker threads, which is why
        /// the reads and appends go through olock.
        /// </summary>
        private List<byte> receiveDatas = new List<byte>();

        private bool _waitReply = false;

        public DateTime LastSendTime { get; set; }

        /// <summary>
        /// Setting true drops bytes left from earlier traffic, so a reply is not matched against
        /// stale data, and records the time the heartbeat timer checks. Setting false leaves the
        /// buffer untouched.
        /// </summary>
        private bool waitReply
        {
            get => _waitReply;
            set
            {
                if (value)
                {
                    lock (olock)
                    {
                        receiveDatas.Clear();
                    }
                    this.LastSendTime = DateTime.Now;
                }
                this._waitReply = value;
            }
        }
        /// <summary>
        /// Receives the lock object and the live buffer rather than a copy, so a handler must lock
        /// before reading it.
        /// </summary>
        internal Action<object, List<byte>> PassiveCmd;
        private readonly object olock = new object();
        /// <summary>
        /// Measures the gap between received chunks; a gap over 3000 ms discards whatever was
        /// buffered.
        /// </summary>
        private readonly Stopwatch stopwatch_DataReceived = new Stopwatch();


        internal SerialPortHelper()
        {

        }

        /// <summary>
        /// SerialPort.Open can block on some drivers, so it runs on a worker task raced against the
        /// timeout. Cancelling the token does not interrupt an Open already running; it prevents
        /// the task from starting, or closes the port once that Open returns.
        /// </summary>
        internal async Task<bool> Open(string portName, int baudRate, int timeout = 1000)
        {
            var cts = new CancellationTokenSource();
            var task = Task.Run(() =>
            {
                try
                {
                    receiveDatas.Clear();
                    this.BaudRate = baudRate;
                    // The 500 ms timeouts bound a blocking Write, and SendAndWaitForResponse turns
                    // its TimeoutException into a failed attempt.
                    this.serialPort = new SerialPort(portName, BaudRate, this.Parity, DataBits)
                    {
                        ReadTimeout = 500,
                        WriteTimeout = 500
                    };
                    serialPort.Open();
                    if (cts.IsCancellationRequested)
                    {
                        serialPort.Close();
                        return false;
                    }
                    serialPort.DataReceived += SerialPort_DataReceived;
                    return true;
                }
                catch
                {
                    return false;
                }

            }, cts.Token);
            if (await Task.WhenAny(task, Task.Delay(timeout)) == task)
            {
                return task.Result;
            }
            else
            {
                cts.Cancel();
                this.Close();
                return false;
            }
        }

        /// <summary>
        /// Resetting waitReply keeps a synchronous exchange cut off by closing from blocking later
        /// commands. The disposed port stays referenced, so IsOpen reads false.
        /// </summary>
        internal void Close()
        {
            try
            {
                if (this.serialPort != null)
                {
                    serialPort?.Close();
                    serialPort?.Dispose();
                    waitReply = false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to close the serial port", ex);
            }
        }
        
        /// <summary>
        /// Sends the packages from cmd.Send in order, and each package must get its reply before
        /// the next is written. A synchronous command is refused while another holds waitReply, and
        /// it holds the flag itself for the whole exchange. Async commands skip that check and can
        /// overlap.
        /// </summary>
        internal async Task<Result<T>> SendCmd<T>(Cmd.BaseCmd<T> cmd)
        {
            if (!cmd.Async && waitReply)
            {
                return await Task.Run(() => new Result<T>(false, default));
            }
            if (!(serialPort?.IsOpen ?? false))
            {
                this.Close();
                return await Task.Run(() => new Result<T>(false, default));
            }
            if (!cmd.Async)
            {
                waitReply = true;
            }
            return await Task.Run(() =>
            {
                var sendPackagesIndex = 0;
                var sendPackages = cmd.Send();

                var result = default(T);
                while ((serialPort?.IsOpen ?? false))
                {
                    if (sendPackagesIndex >= sendPackages.Count)
                    {
                        break;
                    }
                    else
                    {
                        if (!SendAndWaitForResponse(cmd, cmd.Timeout, cmd.RepeatCount, sendPackages, ref sendPackagesIndex, out result))
                        {
                            if (!cmd.Async)
                            {
                                waitReply = false;
                            }
                            return new Result<T>(false, result);
                        }
                    }
                }

                // SendStop clears waitReply even though it is asynchronous, which frees the port
                // for a new synchronous command and routes later data to PassiveCmd.
                if (!(cmd.Async) || cmd is SendStop)
                {
                    waitReply = false;
                }
                return new Result<T>(true, result);
            });
        }
        /// <summary>
        /// One attempt writes the current package and then polls every 10 ms for up to timeout ms,
        /// counting CheckAndHandle successes. When the count reaches ReceivePackageCount, the index
        /// advances. A timeout resends the same package while repeatCount is above 1, so a timeout
        /// of 500 with repeatCount 3 means up to three writes and about 1.5 s. A write error fails
        /// at once with no retry.
        /// </summary>
        private bool SendAndWaitForResponse<T>(Cmd.BaseCmd<T> cmd, int timeout, int repeatCount, List<byte[]> sendPackages, ref int sendPackagesIndex, out T result)
        {
            if (serialPort == null || !serialPort.IsOpen)
            {
                this.Close();
                result = default;
                return false;
            }

            try
            {
                var bytes = sendPackages[sendPackagesIndex];

                serialPort.Write(bytes, 0, bytes.Length);
            }
            catch (TimeoutException)
            {
                result = default;
                return false;
            }
            catch
            {
                result = default;
                return false;
            }

            var startTime = DateTime.Now;
            var count = 0;
            try
            {
                do
                {
                    Thread.Sleep(10);
                    if (cmd.CheckAndHandle(olock, receiveDatas, out result))
                    {
                        count++;
                        // The count restarts at zero on each retry, so all expected replies must
                        // arrive within one attempt.
                        if (count >= cmd.ReceivePackageCount)
                        {
                            sendPackagesIndex++;
                            return true;
                        }
                    }
                    if (!(serialPort?.IsOpen ?? false))
                    {
                        break;
                    }
                } while ((DateTime.Now - startTime).TotalMilliseconds < timeout);
            }
            catch
            {
                result = default;
                return false;
            }

            if (repeatCount > 1)
            {
                return SendAndWaitForResponse(cmd, timeout, --repeatCount, sendPackages, ref sendPackagesIndex, out result);
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Reads everything the driver holds, appends it under the lock, and hands the whole buffer
        /// to PassiveCmd only when no synchronous reply is pending.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var sp = (SerialPort)sender;
            var rdLen = sp.IsOpen ? sp.BytesToRead : 0;
            if (rdLen > 0)
            {
                var rdBuffer = new byte[rdLen];
                sp.Read(rdBuffer, 0, rdLen);

                lock (olock)
                {
                    // ElapsedMilliseconds is 0 before the first Restart, so the first chunk never
                    // triggers a clear.
                    if (this.stopwatch_DataReceived.ElapsedMilliseconds > 3000)
                    {
                        receiveDatas.Clear();
                    }
                    this.stopwatch_DataReceived.Restart();
                    receiveDatas.AddRange(rdBuffer);
                }
                if (!this.waitReply)
                {
                    this.PassiveCmd?.Invoke(olock, receiveDatas);
                }
            }
        }

    }
}
