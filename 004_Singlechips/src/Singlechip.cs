/*
 * Exposes the device's operations as async methods over one SerialPortHelper. Each method builds a
 * command object and sends it with SendCmd. Most bool-returning methods give true only when the
 * exchange completed and the reply value was true, while reads return the Result itself. Open
 * confirms the link by reading the device info and can start a 2-second heartbeat; Close stops the
 * heartbeat and raises ConnectChange. Frames that arrive outside a synchronous exchange are parsed
 * by the handler set up in the constructor and raised as Click and MeasureComplete.
 */
using Singlechips.Cmd;
using Singlechips.Cmd.Lasers;
using Singlechips.Cmd.Lens;
using Singlechips.Entities;
using Singlechips.Enums;
using Singlechips.Structs;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace Singlechips
{
    public class Singlechip
    {
        private readonly SerialPortHelper serialPort;
        private readonly System.Timers.Timer timer;
        /// <summary>
        /// Incremented before each automatic heartbeat, so the first one carries 1; it wraps after
        /// uint.MaxValue.
        /// </summary>
        private uint heartbeatIndex = 0;

        /// <summary>
        /// Filled from the device during Open and reset to an empty DeviceInfo when that read
        /// fails.
        /// </summary>
        public DeviceInfo Info { get; internal set; }
        public string ConnectName { get;internal set; }
        /// <summary>
        /// Becomes true only after Open has read the device info, and is set false by Close and by
        /// SendRestart before it reopens.
        /// </summary>
        public bool IsConnected { get; internal set; }
        internal void OnConnectChange(string connectName, bool connected)
        {
            this.ConnectChange?.Invoke(connectName, connected);
        }

        internal void OnClick()
        {
            Click?.Invoke();
        }
        internal void OnMeasureComplete(EnumGrabCompleteStatus completeStatus)
        {
            MeasureComplete?.Invoke(completeStatus);
        }
        /// <summary>
        /// ConnectChange is raised on the caller's thread from Open or Close. Click and
        /// MeasureComplete come from the serial port's event thread through PassiveCmd.
        /// </summary>
        public event ConnectChangeEvent ConnectChange;
        public event ClickEvent Click;
        public event MeasureCompleteEvent MeasureComplete;
        public Singlechip()
        {
            // Info is still null here, so it always starts as an empty DeviceInfo and is never
            // null before Open.
            this.Info = this.Info ?? new DeviceInfo();
            serialPort = new SerialPortHelper();
            // Fires every 2000 ms, but only Open with heartbeat set starts it.
            timer = new System.Timers.Timer(2000);
            timer.Elapsed += TimerCallback;
            // These parsers are created once and reused for every unsolicited frame.
            var read = new ReadClick();
            var read_complete = new ReadMeasureComplete();
            // Both parsers run on the same buffer and each takes the lock itself. Click is raised
            // only when a frame parses and reports true, and MeasureComplete carries the parsed
            // status. The buffer is printed in hex after each check.
            serialPort.PassiveCmd = (olock, buf) =>{
                if (read.CheckAndHandle(olock, buf, out bool click) && click)
                {
                    this.OnClick();
                }
                Console.WriteLine("Click执行完  buf=" + (BitConverter.ToString(buf.ToArray())).Replace("-", " "));
                if (read_complete.CheckAndHandle(olock, buf, out EnumGrabCompleteStatus completeStatus))
                {
                    this.OnMeasureComplete(completeStatus);
                }
                Console.WriteLine("ReadMeasureComplete执行完  buf=" + (BitConverter.ToString(buf.ToArray())).Replace("-", " "));
            };
        }
        /// <summary>
        /// Sends a heartbeat only while connected and only when at least 2 s have passed since
        /// LastSendTime, which moves only when a synchronous command claims the port. The Result is
        /// discarded, so a missed heartbeat neither closes the port nor changes IsConnected.
        /// </summary>
        private async void TimerCallback(object state, ElapsedEventArgs e)
        {
            if (IsConnected)
            {
                //如果需要补充发送心跳包
                if ((DateTime.Now - serialPort.LastSendTime).TotalSeconds >= 2)
                {
                    heartbeatIndex++;
                    var heartbeat = new SendHeartbeat(true, heartbeatIndex);
                    await serialPort.SendCmd(heartbeat);
                }
            }

        }
        /// <summary>
        /// When already connected, it returns true without touching the port, even for a different
        /// name. Otherwise it opens the port and reads the device info as a handshake, and the link
        /// counts as up only if that read succeeds. On failure the port is closed, Info is reset
        /// and false is returned with no ConnectChange, because Close sees IsConnected still false.
        /// The timer starts before IsConnected is set, and its first tick comes 2 s later.
        /// </summary>
        public async Task<bool> Open(string connectName, bool heartbeat = false, int baudRate=115200, int timeout = 1000)
        {
            if (!this.IsConnected && await serialPort.Open(connectName, baudRate, timeout))
            {
                this.ConnectName = connectName;
                var read_Info = new Singlechips.Cmd.ReadDeviceInfo();
                var read_result =await serialPort.SendCmd(read_Info);
                if (read_result.Success)
                {
                    this.Info = DeviceInfo.Parse(read_result.Value);

                }
                else
                {
                    serialPort.Close();
                    this.Info = new DeviceInfo();
                }

                if (read_result.Success && heartbeat)
                {
                    this.timer.Start();
                }
                IsConnected = read_result.Success;
                if (!this.IsConnected)
                {
                    this.Close();
                }
                else
                {
                    this.OnConnectChange(connectName, read_result.Success);
                }
            }
            return IsConnected;
        }
        /// <summary>
        /// Stopping the timer first means later ticks send nothing. ConnectChange(false) is raised
        /// only if the link was up, with the name from the last Open.
        /// </summary>
        public void Close()
        {
            timer.Stop();
            var oldConnect = this.IsConnected;
            serialPort.Close();
            if (oldConnect)
            {
                this.IsConnected = false;
                this.OnConnectChange(this.ConnectName, this.IsConnected);
            }
        }

        /// <summary>
        /// The caller chooses the index, which is separate from the timer's heartbeatIndex.
        /// </summary>
        public async Task<Result<EnumHeartbeatStatus>> SendHeartbeat(bool activate, uint index = 0)
        {
            var heartbeat = new SendHeartbeat(activate, index);
            return await serialPort.SendCmd(heartbeat);
        }

        /// <summary>
        /// Returns the raw struct and leaves Info unchanged; DeviceInfo.Parse decodes it.
        /// </summary>
        public async Task<Result<StructDeviceInfo>> ReadDeviceInfo()
        {
            var read = new Singlechips.Cmd.ReadDeviceInfo();
            return await serialPort.SendCmd(read);
        }

        /// <summary>
        /// The struct is sent as given, and DeviceInfo.Parse(DeviceInfo) can build it. Info is not
        /// refreshed after writing.
        /// </summary>
        public async Task<bool> SendDeviceInfo(StructDeviceInfo deviceInfo)
        {
           
            var cmd = new SendDeviceInfo(deviceInfo);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendReset()
        {
            var cmd = new SendReset();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }


        public async Task<bool> SendMeasure()
        {
            var cmd = new SendMeasure();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendPreviewPosition()
        {
            var cmd = new SendPreviewPosition();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }
        public async Task<bool> SendMeasurePosition()
        {
            var cmd = new SendMeasurePosition();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendLensCenterPosition()
        {
            var cmd = new SendLensCenterPosition();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// This is the command SerialPortHelper lets clear waitReply even when sent asynchronously.
        /// </summary>
        public async Task<bool> SendStop()
        {
            var cmd = new SendStop();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendShutdown()
        {
            var cmd = new SendShutdown();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendGrabParams(StructGrabParams grabParams)
        {
            var cmd = new SendGrabParams(grabParams);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<Result<StructGrabParams>> ReadGrabParams()
        {
            var cmd = new ReadGrabParams();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<Result<EnumConnectionType>> ReadConnectionType()
        {
            var cmd = new ReadConnectionType();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<bool> SendConnectionType(EnumConnectionType connectionType)
        {
            var cmd = new SendConnectionType(connectionType);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }


        public async Task<Result<Battery>> ReadBattery()
        {
            var cmd = new ReadBattery();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<bool> SendMotorMode(EnumMotorMode workingMode)
        {
            var cmd = new SendMotorMode(workingMode);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }


        public async Task<Result<EnumMotorMode>> ReadMotorMode()
        {
            var cmd = new ReadMotorMode();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<bool> SendWaveLength(StructWaveLength waveLength)
        {
            var cmd = new SendWaveLength(waveLength);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<Result<StructWaveLength>> ReadWaveLength()
        {
            var cmd = new ReadWaveLength();
            return await serialPort.SendCmd(cmd);
        }


        public async Task<bool> SendCaliberInfoCmd(StructCaliberInfo caliberInfo)
        {
            var cmd = new SendCaliberInfoCmd(caliberInfo);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<Result<StructCaliberInfo>> ReadCaliberInfo()
        {
            var cmd = new ReadCaliberInfo();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<bool> SendLamp(bool openLamp)
        {
            var cmd = new SendLamp(openLamp);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// speed defaults to 0 and goes to the command unchanged.
        /// </summary>
        public async Task<bool> SendMotorPosition(float position, float speed = 0)
        {
            var cmd = new SendMotorPosition(position, speed);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<Result<float>> ReadMotorPosition()
        {
            var cmd = new ReadMotorPosition();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<bool> SendBattery(bool discharge)
        {
            var cmd = new SendBattery(discharge);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }


        /// <summary>
        /// After an accepted restart it waits 3 s and marks the link down without raising
        /// ConnectChange. It then reopens with ConnectName and Open's defaults: baud rate 115200,
        /// timeout 1000, heartbeat off. A running timer is not stopped, so heartbeats resume once
        /// the reopen succeeds, which raises ConnectChange(true). Success becomes the reopen
        /// outcome, while Value stays the restart reply.
        /// </summary>
        public async Task<bool> SendRestart()
        {
            var cmd = new SendRestart();
            var result = await serialPort.SendCmd(cmd);
            if (result.Success && result.Value)
            {

                await Task.Delay(3000);

                this.IsConnected = false;
                serialPort.Close();
                result.Success = await this.Open(this.ConnectName);
            }
            return result.Success && result.Value;
        }

        public async Task<Result<StructFixedWave>> ReadFixedWave()
        {
            var cmd = new ReadFixedWave();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<bool> SendFixedWave(StructFixedWave fixedWave)
        {
            var cmd = new SendFixedWave(fixedWave);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<Result<StructMSWave>> ReadMSWave()
        {
            var cmd = new ReadMSWave();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<bool> SendMSWave(StructMSWave mSWave)
        {
            var cmd = new SendMSWave(mSWave);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }


        public async Task<Result<string>> ReadChipSN()
        {
            var cmd = new ReadChipSN();
            return await serialPort.SendCmd(cmd);
        }

        /// <summary>
        /// Reports only the reply's true/false value, not any parameter data.
        /// </summary>
        public async Task<bool> ReadLensParameters()
        {
            var cmd = new ReadLensParameters();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<Result<byte[]>> ReadLensFocusParameters()
        {
            var cmd = new ReadLensFocusParameters();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<Result<byte[]>> ReadLensApertureParameters()
        {
            var cmd = new ReadLensApertureParameters();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<bool> SendLensApertureMax()
        {
            var cmd = new SendLensApertureMax();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendLensApertureIncrease(byte value)
        {
            var cmd = new SendLensApertureIncrease(value);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendLensApertureReduction(byte value)
        {
            var cmd = new SendLensApertureReduction(value);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }
        public async Task<bool> SendLensFocusEmpty()
        {
            var cmd = new SendLensFocusEmpty();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<Result<Int16>> ReadLensFocus()
        {
            var cmd = new ReadLensFocus();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<bool> SendLensFocusMin()
        {
            var cmd = new SendLensFocusMin();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendLensFocusMax()
        {
            var cmd = new SendLensFocusMax();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }
        /// <summary>
        /// The step goes to the command unchanged, with no range check here.
        /// </summary>
        public async Task<bool> SendLensFocusIncrease(Int16 value)
        {
            var cmd = new SendLensFocusIncrease(value);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendLensFocusReduction(Int16 value)
        {
            var cmd = new SendLensFocusReduction(value);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendLensReset()
        {
            var cmd = new SendLensReset();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<Result<float>> ReadLaserDistance()
        {
            var cmd = new ReadLaserDistance();
            return await serialPort.SendCmd(cmd);
        }
        public async Task<bool> SendLaserAccuracy(EnumLaserAccuracy type)
        {
            var cmd = new SendLaserAccuracy(type);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// The range byte is forwarded as is, with no check here.
        /// </summary>
        public async Task<bool> SendLaserRange(byte range)
        {
            var cmd = new SendLaserRange(range);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendLaserOpen()
        {
            var cmd = new SendLaserOpen();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        public async Task<bool> SendLaserClose()
        {
            var cmd = new SendLaserClose();
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// Unlike the other setters, this ignores the reply value and reports only that the
        /// exchange completed.
        /// </summary>
        public async Task<bool> SendLaserAutofocus()
        {
            var cmd = new SendLaserAutofocus();
            var result = await serialPort.SendCmd(cmd);
            return result.Success;
        }

        public async Task<bool> SendLaserCoefficient(StructLensLenght lensLenght)
        {
            var cmd = new SendLaserCoefficient(lensLenght);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }
        public async Task<Result<StructLensLenght>> ReadLaserCoefficient()
        {
            var cmd = new ReadLaserCoefficient();
            return await serialPort.SendCmd(cmd);
        }

        public async Task<bool> SendBlackCalibrationShutter(bool isOpen)
        {
            var cmd = new SendBlackCalibrationShutter(isOpen);
            var result = await serialPort.SendCmd(cmd);
            return result.Success && result.Value;
        }
    }
}
