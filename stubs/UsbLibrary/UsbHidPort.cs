// Replacement for the USB HID library UsbLibrary, which this project does not have:
// only the members that MainWindow calls, with the HID work handed to HidSharp.
using System;
using System.IO;
using System.Threading;
using HidSharp;

namespace UsbLibrary
{
    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

    public class DataRecievedEventArgs : EventArgs
    {
        public byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public class UsbHidPort
    {
        private const int WM_DEVICECHANGE = 0x0219;

        private HidStream stream;

        public int VendorId { get; set; }
        public int ProductId { get; set; }

        public event EventHandler OnSpecifiedDeviceArrived;
        public event EventHandler OnSpecifiedDeviceRemoved;
        public event DataRecievedEventHandler OnDataRecieved;

        public void Open(bool raiseArrived)
        {
            HidDevice device = DeviceList.Local.GetHidDeviceOrNull(VendorId, ProductId);
            HidStream opened;
            if (device == null || !device.TryOpen(out opened)) return;

            opened.ReadTimeout = Timeout.Infinite;
            stream = opened;
            byte[] buffer = new byte[device.GetMaxInputReportLength()];
            Thread reader = new Thread(() => ReadReports(opened, buffer));
            reader.IsBackground = true;
            reader.Start();

            if (raiseArrived && OnSpecifiedDeviceArrived != null) OnSpecifiedDeviceArrived(this, EventArgs.Empty);
        }

        public void Close()
        {
            if (stream == null) return;
            stream.Dispose();
            stream = null;
            if (OnSpecifiedDeviceRemoved != null) OnSpecifiedDeviceRemoved(this, EventArgs.Empty);
        }

        public bool Ready()
        {
            return stream != null;
        }

        public void WriteFeatureReport(int reportId, byte[] data, ref byte[] received)
        {
            byte[] report = new byte[data.Length + 1];
            report[0] = (byte)reportId;
            Array.Copy(data, 0, report, 1, data.Length);
            stream.SetFeature(report);
        }

        // Windows sends WM_DEVICECHANGE to every top-level window, so nothing needs registering.
        public void RegisterHandle(IntPtr handle)
        {
        }

        public void ParseMessages(ref System.Windows.Forms.Message m)
        {
            if (m.Msg != WM_DEVICECHANGE) return;
            bool present = DeviceList.Local.GetHidDeviceOrNull(VendorId, ProductId) != null;
            if (present && !Ready()) Open(true);
            else if (!present && Ready()) Close();
        }

        // Ends when Close disposes the stream or the device goes away.
        private void ReadReports(HidStream source, byte[] buffer)
        {
            while (true)
            {
                int count;
                try
                {
                    count = source.Read(buffer, 0, buffer.Length);
                }
                catch (IOException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                byte[] report = new byte[count];
                Array.Copy(buffer, report, count);
                if (OnDataRecieved != null) OnDataRecieved(this, new DataRecievedEventArgs(report));
            }
        }
    }
}
