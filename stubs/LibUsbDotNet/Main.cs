// Stand-in for LibUsbDotNet.Main, since LibUsbDotNet can't be had here. Only what
// src/Program.cs uses is written.
namespace LibUsbDotNet.Main
{
    public enum ErrorCode
    {
        None = 0
    }

    public class UsbDeviceFinder
    {
        public int Vid { get; private set; }
        public int Pid { get; private set; }

        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }
    }

    public struct UsbSetupPacket
    {
        public byte Request;

        public UsbSetupPacket(byte requestType, byte request, short value, short index, short length)
        {
            Request = request;
        }
    }
}
