using LibUsbDotNet;
using LibUsbDotNet.Main;
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace USBTest_CSharp
{
    class Program
    {
        /// <summary>
        /// Vendor and product id pair used to locate the board; OpenUsbDevice returns null when no
        /// match is attached.
        /// </summary>
        public static UsbDeviceFinder MyUsbFinder = new UsbDeviceFinder(0x16c0, 0x05dc);
        public static UsbDevice MyUsbDevice;
        public const byte CMD_LED_OFF = 0;
        public const byte CMD_LED_ON = 1;
        public const byte CMD_DATA_OUT = 2;
        public const byte CMD_DATA_WRITE = 3;
        public const byte CMD_DATA_IN = 4;
        /*
         *  definitions from USB specification 1.1, chapter 9
         *  USB requests types
         *  Check that requestType matches bmRequestType:
         *  bmRequestType = D7 Data Phase Transfer Direction
         *                      0 = Host to Device
         *                      1 = Device to Host
         *                  D6..5 Type
         *                      0 = Standard
         *                      1 = Class
         *                      2 = Vendor
         *                      3 = Reserved
         *                  D4..0 Recipient
         *                      0 = Device
         *                      1 = Interface
         *                      2 = Endpoint
         *                      3 = Other
         *                   4..31 = Reserved
         *  these values are used as bmRequestType in the control transfer
        */
        public const byte USB_DEVICE_TO_HOST = 1 << 7;
        public const byte USB_HOST_TO_DEVICE = 0 << 7;
        public const byte USB_TYPE_VENDOR = 2 << 5;
        public const byte USB_RECIP_DEVICE = 0;

        public static void Main(string[] args)
        {
            // Error codes from LibUsb
            ErrorCode ec = ErrorCode.None;
            byte[] buffer = new byte[1024];
            // Unmanaged block the control transfers read from and write to; it is freed in finally
            // on every path.
            IntPtr readBuffer = Marshal.AllocHGlobal(buffer.Length);
            int i;

            try
            {
                // Find and open the usb device.
                MyUsbDevice = UsbDevice.OpenUsbDevice(MyUsbFinder);

                // If the device is open and ready
                if (MyUsbDevice == null) throw new Exception("Device Not Found.");

                // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                // it exposes an IUsbDevice interface. If not (WinUSB) the 
                // 'wholeUsbDevice' variable will be null indicating this is 
                // an interface of a device; it does not require or support 
                // configuration and interface selection.
                IUsbDevice wholeUsbDevice = MyUsbDevice as IUsbDevice;
                if (!ReferenceEquals(wholeUsbDevice, null))
                {
                    // This is a "whole" USB device. Before it can be used, 
                    // the desired configuration and interface must be selected.
                    Console.WriteLine("Whole USB device...");

                    // Select config #1
                    wholeUsbDevice.SetConfiguration(1);

                    // Claim interface #0.
                    wholeUsbDevice.ClaimInterface(0);
                }

                // The LED commands are sent as device-to-host vendor requests with a 1024 byte
                // length; any reply bytes land in readBuffer and are ignored.
                UsbSetupPacket packet = new UsbSetupPacket(
                    USB_DEVICE_TO_HOST | USB_TYPE_VENDOR | USB_RECIP_DEVICE,
                    CMD_LED_ON,
                    0, // value
                    0, // index
                    1024); // length


                Console.WriteLine("LED ON...");
                // do some transfers:
                MyUsbDevice.ControlTransfer(ref packet, readBuffer, buffer.Length, out i); // turn on led

                // Pause so the LED state can be observed before the next command.
                System.Threading.Thread.Sleep(2500); // sleep for 2.5 seconds

                packet = new UsbSetupPacket(USB_DEVICE_TO_HOST | USB_TYPE_VENDOR | USB_RECIP_DEVICE, CMD_LED_OFF, 0, 0, 1024);
                MyUsbDevice.ControlTransfer(ref packet, readBuffer, buffer.Length, out i);   // turn off led
                Console.WriteLine("...LED OFF");

                System.Threading.Thread.Sleep(2500); // sleep for 2.5 seconds

                // Host-to-device direction with CMD_DATA_IN carries the message to the board; the
                // command names follow the device's own naming and are not host-side directions.
                packet = new UsbSetupPacket(USB_HOST_TO_DEVICE | USB_TYPE_VENDOR | USB_RECIP_DEVICE, CMD_DATA_IN, 0, 0, 1024);
                string helloStr = "Tester C#";
                byte[] myStr = Encoding.UTF8.GetBytes(helloStr);
                Buffer.BlockCopy(myStr, 0, buffer, 0, myStr.Length);
                // This index must stay below buffer.Length, so the UTF-8 message may be at most
                // 1023 bytes.
                buffer[myStr.Length] = 0;    // terminate with 0 byte
                // Only the message and its 0 terminator are copied to unmanaged memory, so the
                // transfer below sends myStr.Length + 1 bytes, e.g. 10 for "Tester C#", not the
                // whole buffer.
                Marshal.Copy(buffer, 0, readBuffer, myStr.Length + 1);
                // The transfer length passed here (myStr.Length + 1) is what goes out, even though
                // the setup packet was built with 1024.
                MyUsbDevice.ControlTransfer(ref packet, readBuffer, myStr.Length + 1, out i);
                Console.WriteLine("Wrote " + i + " bytes (" + myStr.Length + " chars and NULL) with DATA IN: " + helloStr);

                System.Threading.Thread.Sleep(5000); // sleep for 5 seconds

                // Device-to-host read of up to 1024 bytes; i receives how many bytes the board
                // actually returned.
                packet = new UsbSetupPacket(USB_DEVICE_TO_HOST | USB_TYPE_VENDOR | USB_RECIP_DEVICE, CMD_DATA_OUT, 0, 0, 1024);
                MyUsbDevice.ControlTransfer(ref packet, readBuffer, buffer.Length, out i);
                // Only the i bytes the board sent are copied back; anything after them in buffer
                // is left from the earlier write.
                Marshal.Copy(readBuffer, buffer, 0, i);
                int strLen;
                // Scans for the first 0 byte but never past i, so a reply without a terminator
                // still yields strLen = i.
                for (strLen = 0; strLen < i && buffer[strLen] != 0; ++strLen) ;
                Console.WriteLine("Got " + i + " bytes (" + strLen + " chars and NULL) with DATA OUT: " + Encoding.UTF8.GetString(buffer, 0, strLen));
                Console.WriteLine("Taste drucken");
                Console.ReadKey();
            }

            catch (Exception ex)
            {
                Console.WriteLine();
                // ec is never changed from None, so only the exception message is printed.
                Console.WriteLine((ec != ErrorCode.None ? ec + ":" : String.Empty) + ex.Message);
            }

            finally
            {
                if (MyUsbDevice != null)
                {
                    if (MyUsbDevice.IsOpen)
                    {
                        // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                        // it exposes an IUsbDevice interface. If not (WinUSB) the 
                        // 'wholeUsbDevice' variable will be null indicating this is 
                        // an interface of a device; it does not require or support 
                        // configuration and interface selection.
                        IUsbDevice wholeUsbDevice = MyUsbDevice as IUsbDevice;
                        // Only whole devices claimed interface 0 on open, so only they release it
                        // here.
                        if (!ReferenceEquals(wholeUsbDevice, null))
                        {
                            // Release interface #0.
                            wholeUsbDevice.ReleaseInterface(0);
                        }

                        MyUsbDevice.Close();
                    }
                    // Cleared so the static field no longer refers to the closed device.
                    MyUsbDevice = null;

                    // Free usb resources
                    UsbDevice.Exit();
                }
                // Runs even when the device was never found, since the buffer was allocated before
                // the try.
                Marshal.FreeHGlobal(readBuffer);
            }
        }
    }
}
