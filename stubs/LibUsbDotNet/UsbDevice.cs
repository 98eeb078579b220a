// Stand-in for LibUsbDotNet's device classes and for the USB board itself, since neither the
// library nor a USB bus can be had here. Only what src/Program.cs uses is written.
using LibUsbDotNet.Main;
using System;
using System.Runtime.InteropServices;

namespace LibUsbDotNet
{
    public interface IUsbDevice
    {
        void SetConfiguration(byte config);
        void ClaimInterface(int interfaceId);
        void ReleaseInterface(int interfaceId);
    }

    public abstract class UsbDevice
    {
        public bool IsOpen { get; protected set; }

        /// <summary>Returns the simulated board, open, when the finder's ids match it and
        /// USB_BOARD_UNPLUGGED is not 1; else null.</summary>
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            if (Environment.GetEnvironmentVariable("USB_BOARD_UNPLUGGED") == "1") return null;
            if (finder.Vid != Board.Vid || finder.Pid != Board.Pid) return null;
            return new Board();
        }

        public static void Exit() { }

        public abstract void ControlTransfer(ref UsbSetupPacket setupPacket, IntPtr buffer, int bufferLength, out int lengthTransferred);

        public void Close() { IsOpen = false; }
    }

    /// <summary>The simulated board: a whole device with an LED and a message store.</summary>
    class Board : UsbDevice, IUsbDevice
    {
        public const int Vid = 0x16c0;
        public const int Pid = 0x05dc;
        private byte[] message = new byte[0];

        public Board() { IsOpen = true; }

        public void SetConfiguration(byte config) { }
        public void ClaimInterface(int interfaceId) { }
        public void ReleaseInterface(int interfaceId) { }

        public override void ControlTransfer(ref UsbSetupPacket setupPacket, IntPtr buffer, int bufferLength, out int lengthTransferred)
        {
            lengthTransferred = 0;
            switch (setupPacket.Request)
            {
                case 0: Console.Error.WriteLine("board: LED off"); break;
                case 1: Console.Error.WriteLine("board: LED on"); break;
                case 4: // data in: the host sends the board its message
                    message = new byte[bufferLength];
                    Marshal.Copy(buffer, message, 0, bufferLength);
                    lengthTransferred = bufferLength;
                    break;
                case 2: // data out: the board sends its message back
                    lengthTransferred = Math.Min(message.Length, bufferLength);
                    Marshal.Copy(message, 0, buffer, lengthTransferred);
                    break;
            }
        }
    }
}
