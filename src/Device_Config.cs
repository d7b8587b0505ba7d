/*
 * Configures a USB HID audio device: the window gathers screen text, output switches, up to ten
 * presets and an optional firmware update, and writes them to the device in one transfer.
 * Start_WriteData builds an ordered queue of TransferController records and sends the first one.
 * Each record goes out as one or more 63-byte feature reports through usb_SendData. Each
 * acknowledgement received in usb_OnDataRecieved sends the next report, and a 10-second timer ends
 * the transfer if no reply arrives. Device presence and incoming reports reach the USB library
 * through the window message hook installed in Window_Loaded, which relies on the handle
 * registered in OnSourceInitialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using UsbLibrary;
using System.Windows.Interop;
using System.Collections;
using System.Xml.Serialization;
using System.IO;

namespace Device_Config_Tool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Mirrors the selected index of ComboBox_Type, so the DeviceType values must keep the same
        /// order as the combo box items.
        /// </summary>
        public DeviceType DevType;
        /// <summary>
        /// Queue of records for the write in progress; it and Controller are null when no write is
        /// running, and late replies use that to tell.
        /// </summary>
        private List<TransferController> TansferList;
        /// <summary>
        /// Cursor into TansferList, shared by usb_SendData, which advances it, and
        /// usb_OnDataRecieved, which checks whether it has run past the end.
        /// </summary>
        private IEnumerator<TransferController> Controller;
        private UsbHidPort usb = new UsbHidPort();
        /// <summary>
        /// Set by a device error reply or a timeout; Stop_WriteData reads it to decide whether to
        /// show the error box.
        /// </summary>
        private bool usbSendError = false;
        /// <summary>
        /// Restarted after every report sent and stopped on every reply, so it fires only when the
        /// device has been silent for usbTimout_s seconds.
        /// </summary>
        private DispatcherTimer SendErrorTimer = new DispatcherTimer();
        private const int usbTimout_s = 10;
        /// <summary>
        /// Width in bytes of each screen text field in the settings block built by CreateSetting.
        /// </summary>
        private int ScreenStrMaxLenght = 16;
        /// <summary>
        /// Bound to ListBox_Presets. Presets are only added or removed at the end, so each ID
        /// equals its list position, and Button_Save_Proj_Click relies on that when it indexes
        /// p.Preset.
        /// </summary>
        private ObservableCollection<PresetController> Presets = new ObservableCollection<PresetController>();

        /// <summary>
        /// True when the current write includes the firmware update, so the queue adds the update
        /// records.
        /// </summary>
        private bool IsUpdate;
        private Update Update;


        public MainWindow()
        {
            InitializeComponent();
           
            TextBox_StartScr_1st.MaxLength = ScreenStrMaxLenght;
            // The second start-screen line allows 12 characters instead of 16, though
            // CreateSetting still gives it a full 16-byte field.
            TextBox_StartScr_2nd.MaxLength = ScreenStrMaxLenght - 4;
            TextBox_MainScr_1st.MaxLength = ScreenStrMaxLenght;

            // Регистрация обработчиков  
            Loaded += Window_Loaded;
            SendErrorTimer.Tick += SendErrorTimer_Tick;

            ComboBox_Type.SelectionChanged += ComboBox_Type_SelectionChanged;
            Button_WriteSetting.Click += Button_WriteSetting_Click;
            Button_Write_Update.Click += Button_Write_Update_Click;
            Button_WriteAll.Click += Button_WriteAll_Click;

            Button_Add.Click += Button_Add_Click;
            Button_Remove.Click += Button_Remove_Click;

            Button_Open_Update.Click += Button_Open_Update_Click;
            Button_Open_Proj.Click += Button_Open_Proj_Click;
            Button_Save_Proj.Click += Button_Save_Proj_Click;

            // Starts with a single preset because Button_Remove_Click never lets the list drop
            // below one.
            ListBox_Presets.ItemsSource = Presets;

            PresetController p = new PresetController();
            p.ID = 0;
            p.Title = "Preset 01";
            Presets.Add(p);

            // Stays disabled until the USB library reports the configured device as present.
            Button_WriteAll.IsEnabled = false;


            DevType = (DeviceType)ComboBox_Type.SelectedIndex;
        }

        /// <summary>
        /// Loads a project, rebuilds the preset list from it, and, if firmware is enabled, loads
        /// the update file and accepts it only if its name matches the current device type.
        /// </summary>
        private void Button_Open_Proj_Click(object sender, RoutedEventArgs e)
        {
            FileManager file = new FileManager();
            Proj p = file.DeserializeProject();
            if (p == null) return;

            // Changing the index raises ComboBox_Type_SelectionChanged, which updates DevType and
            // reopens USB before the update check below reads DevType.
            ComboBox_Type.SelectedIndex = (int)p.Type;
            TextBox_StartScr_1st.Text = p.StartScr_1st;
            TextBox_StartScr_2nd.Text = p.StartScr_2nd;
            TextBox_MainScr_1st.Text = p.MainScr_1st;
            CheckBox_OutputXLR1.IsChecked = p.OutputXLR1;
            CheckBox_OutputXLR2.IsChecked = p.OutputXLR2;
            CheckBox_OutputXLR3.IsChecked = p.OutputXLR3;
            CheckBox_OutputXLR4.IsChecked = p.OutputXLR4;
            
            // Rebuilds the presets from scratch so IDs run 0..Preset_Number-1. For example, 3
            // presets are titled "Preset 01" to "Preset 03".
            Presets.Clear();
            for (int i = 0; i < p.Preset_Number; i++)
            {
                PresetController preset = new PresetController();
                preset.ID = Presets.Count;
                preset.Title = "Preset " + (preset.ID + 1).ToString("00");
                Presets.Add(preset);
                // p.Preset[i] holds only the file name stored by Button_Save_Proj_Click, and
                // FileManager resolves it.
                preset.PresetLoad(file.DeserializePreset(p.Preset[i]));
            }

            CheckBox_FW_Enable.IsChecked = p.FW_Enable;
            if (CheckBox_FW_Enable.IsChecked == true)
            {
                Update = file.DeserializeUpdate(p.Update);
                if(Update != null)
                {
                    // An update is accepted only when its name contains the chip name for the
                    // selected type. In every other case, including any other type, the message
                    // below is shown and Update is cleared.
                    switch (DevType)
                    {
                        case DeviceType.ADAU1452:
                            if (Update.Name.Contains("ADAU1452"))
                            {
                                Update_Changed();
                                return;
                            }
                            break;
                        case DeviceType.ADAU1701:
                            if (Update.Name.Contains("ADAU1701"))
                            {
                                Update_Changed();
                                return;
                            }
                            break;
                    }
                    MessageBox.Show("Wrong file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Update = null;
                }
            }
        }

        /// <summary>
        /// Saves the project only when every preset has data for the current device type; otherwise
        /// it shows an error and writes nothing.
        /// </summary>
        private void Button_Save_Proj_Click(object sender, RoutedEventArgs e)
        {
            Proj p = new Proj();
            FileManager file = new FileManager();

            p.Type = DevType;
            p.StartScr_1st = TextBox_StartScr_1st.Text;
            p.StartScr_2nd = TextBox_StartScr_2nd.Text;
            p.MainScr_1st = TextBox_MainScr_1st.Text;
            p.OutputXLR1 = (bool)CheckBox_OutputXLR1.IsChecked;
            p.OutputXLR2 = (bool)CheckBox_OutputXLR2.IsChecked;
            p.OutputXLR3 = (bool)CheckBox_OutputXLR3.IsChecked;
            p.OutputXLR4 = (bool)CheckBox_OutputXLR4.IsChecked;
            p.Preset_Number = Presets.Count;
            foreach (PresetController preset in Presets)
            {
                // Only the file name is stored, under the preset's ID, which matches its position.
                if (DevType == DeviceType.ADAU1452 && preset.Preset_1452 != null) p.Preset[preset.ID] = Path.GetFileName(preset.Preset_1452.filePath);
                else if (DevType == DeviceType.ADAU1701 && preset.Preset_1701 != null) p.Preset[preset.ID] = Path.GetFileName(preset.Preset_1701.filePath);
                else
                {
                    MessageBox.Show("Еhe device type does not match the presets or some preset are not configured", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            p.FW_Enable = (bool)CheckBox_FW_Enable.IsChecked;
            p.Update = TextBox_UpdateFileName.Text;

            file.SerializeProject(p);
        }

        /// <summary>
        /// Switching the device type reopens the USB port with that type's product ID and shows
        /// four outputs for ADAU1452 or one for ADAU1701.
        /// </summary>
        private void ComboBox_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            DevType = (DeviceType)cb.SelectedIndex;

            switch (DevType)
            {
                case DeviceType.ADAU1452:
                    // Closes first so the library starts watching for the new product ID from a
                    // clean state.
                    usb.Close();
                    usb.ProductId = 0x5760;
                    usb.VendorId = 0x483;
                    usb.Open(true);

                    CheckBox_OutputXLR1.Visibility = Visibility.Visible;
                    CheckBox_OutputXLR2.Visibility = Visibility.Visible;
                    CheckBox_OutputXLR3.Visibility = Visibility.Visible;
                    CheckBox_OutputXLR4.Visibility = Visibility.Visible;

                    Label_OutputXLR1.Content = "XLR1";
                    Label_OutputXLR2.Content = "XLR2";
                    Label_OutputXLR3.Content = "XLR3";
                    Label_OutputXLR4.Content = "XLR4";
                    break;
                case DeviceType.ADAU1701:
                    usb.Close();
                    usb.ProductId = 0x5761;
                    usb.VendorId = 0x483;
                    usb.Open(true);

                    // The hidden boxes keep their checked state, but CreateSetting ignores them
                    // for this type.
                    CheckBox_OutputXLR1.Visibility = Visibility.Visible;
                    CheckBox_OutputXLR2.Visibility = Visibility.Hidden;
                    CheckBox_OutputXLR3.Visibility = Visibility.Hidden;
                    CheckBox_OutputXLR4.Visibility = Visibility.Hidden;

                    Label_OutputXLR1.Content = "XLR";
                    Label_OutputXLR2.Content = "";
                    Label_OutputXLR3.Content = "";
                    Label_OutputXLR4.Content = "";
                    break;
            }
        }

        /// <summary>
        /// Loads an update file and keeps it only if its name contains the chip name of the current
        /// type; otherwise it warns and clears Update.
        /// </summary>
        private void Button_Open_Update_Click(object sender, RoutedEventArgs e)
        {
            FileManager file = new FileManager();
            Update = file.DeserializeUpdate();
            if (Update != null)
            {
                switch (DevType)
                {
                    case DeviceType.ADAU1452:
                        if (Update.Name.Contains("ADAU1452"))
                        {
                            Update_Changed();
                            return;
                        }
                        break;
                    case DeviceType.ADAU1701:
                        if (Update.Name.Contains("ADAU1701"))
                        {
                            Update_Changed();
                            return;
                        }
                        break;
                }
                MessageBox.Show("Wrong file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Update = null;
            }
        }

        /// <summary>
        /// Shows the accepted update's name, which Button_Save_Proj_Click later stores in the
        /// project.
        /// </summary>
        void Update_Changed()
        {
            TextBox_UpdateFileName.Text = Update.Name;
        }

        /// <summary>
        /// All three write buttons share Start_WriteData, and the WriteButton value picks which
        /// records get queued.
        /// </summary>
        private void Button_WriteSetting_Click(object sender, RoutedEventArgs e)
        {
            Start_WriteData(WriteButton.BUTT_SETTING);
        }

        private void Button_Write_Update_Click(object sender, RoutedEventArgs e)
        {
            Start_WriteData(WriteButton.BUTT_UPDATE);
        }

        private void Button_WriteAll_Click(object sender, RoutedEventArgs e)
        {
            Start_WriteData(WriteButton.BUTT_ALL);
        }

        /// <summary>
        /// Adds a preset with the next sequential ID, up to 10 presets.
        /// </summary>
        private void Button_Add_Click(object sender, RoutedEventArgs e)
        {
            if(Presets.Count < 10)
            {
                PresetController preset = new PresetController();
                preset.ID = Presets.Count;
                preset.Title = "Preset " + (preset.ID +1).ToString("00");
                Presets.Add(preset);
            }
        }

        /// <summary>
        /// Removes only the last preset, which keeps IDs equal to list positions.
        /// </summary>
        private void Button_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (Presets.Count > 1)
            {
                Presets.RemoveAt(Presets.Count - 1);
            }
        }

        /// <summary>
        /// Builds the 49-byte settings block: three 16-byte ASCII text fields at offsets 0, 16 and
        /// 32, zero-padded because the array starts zeroed, then one output bitmask byte at offset
        /// 48.
        /// </summary>
        private byte[] CreateSetting()
        {
            byte[] setting = new byte[64];
            int i = 0;
            // ASCII encoding gives one byte per character, so Text.Length equals the number of
            // bytes copied.
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(TextBox_StartScr_1st.Text), 0, setting, i, TextBox_StartScr_1st.Text.Length);
            i += ScreenStrMaxLenght;
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(TextBox_StartScr_2nd.Text), 0, setting, i, TextBox_StartScr_2nd.Text.Length);
            i += ScreenStrMaxLenght;
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(TextBox_MainScr_1st.Text), 0, setting, i, TextBox_MainScr_1st.Text.Length);
            i += ScreenStrMaxLenght;

            // Each output is one bit. For example, an ADAU1452 with XLR1 and XLR3 checked gives
            // 0x01|0x04 = 0x05.
            setting[i] = 0;
            switch (DevType)
            {
                case DeviceType.ADAU1452:
                    if (CheckBox_OutputXLR1.IsChecked == true) setting[i] |= 0x01;
                    if (CheckBox_OutputXLR2.IsChecked == true) setting[i] |= 0x02;
                    if (CheckBox_OutputXLR3.IsChecked == true) setting[i] |= 0x04;
                    if (CheckBox_OutputXLR4.IsChecked == true) setting[i] |= 0x08;
                    break;
                case DeviceType.ADAU1701:
                    if (CheckBox_OutputXLR1.IsChecked == true) setting[i] |= 0x01;
                    break;
            }
            i++;
            // i is 49 here, so the 64-byte buffer is trimmed to 49 bytes.
            Array.Resize(ref setting, i);

            return setting;
        }

        /// <summary>
        /// Validates the selected work, sets the progress maximum, builds the ordered record queue
        /// and sends the first report; later reports are driven by the replies.
        /// </summary>
        private void Start_WriteData(WriteButton butt)
        {
            TansferList = new List<TransferController>();
            IsUpdate = false;
            Label_Total.Content = "";
            ProgressBar_Total.Value = 0;
            ProgressBar_Total.Maximum = 0;
            usbSendError = false;

            // A full write checks every preset before anything is queued, so a missing preset
            // aborts the whole write.
            if (butt == WriteButton.BUTT_ALL)
            {
                foreach (PresetController preset in Presets)
                {
                    switch (DevType)
                    {
                        case DeviceType.ADAU1452:
                            if (preset.Preset_1452 == null)
                            {
                                MessageBox.Show("Some preset are not configured.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            break;
                        case DeviceType.ADAU1701:
                            if (preset.Preset_1701 == null)
                            {
                                MessageBox.Show("Some preset are not configured.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            break;

                    }
                    // The progress maximum counts only preset and update bytes, while usb_SendData
                    // adds every payload byte, settings included, to the value.
                    ProgressBar_Total.Maximum += preset.PresetSize;
                }
            }
            if(butt == WriteButton.BUTT_ALL || butt == WriteButton.BUTT_UPDATE)
            {
                if(CheckBox_FW_Enable.IsChecked == true)
                {
                    // The update's name must contain the DeviceType name, the same test the
                    // file-open handlers use.
                    if (Update == null || Update.Data == null || !Update.Name.Contains(DevType.ToString()))
                    {
                        MessageBox.Show("Update are not configured.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    ProgressBar_Total.Maximum += Update.Size;
                    IsUpdate = true;
                }
            }
            ProgressBar_Total.Visibility = Visibility.Visible;
            Label_Total.Visibility = Visibility.Visible;


            // Queue order: settings (102), then for a full write a 101/1 record, then per preset a
            // 101/2 record and its 104 fields, then 101/3 and the 105 update data. For example,
            // Write Setting queues only 102 then 101/8.
            if (butt == WriteButton.BUTT_SETTING || butt == WriteButton.BUTT_ALL)
            {
                TansferList.Add(new TransferController(102, 0, 0, CreateSetting()));
            }
            if (butt == WriteButton.BUTT_ALL)
            {
                TansferList.Add(new TransferController(101, 1, 0, null));
                foreach (PresetController preset in Presets)
                {
                    if(preset.Preset_1452 != null)
                    {
                        // The preset ID goes in the header's ID byte. ADAU1452 presets send four
                        // data fields, while ADAU1701 presets below send three.
                        TansferList.Add(new TransferController(101, 2, (byte)preset.ID, null));                            
                        TansferList.Add(new TransferController(104, 1, (byte)preset.ID, preset.Preset_1452.Config));
                        TansferList.Add(new TransferController(104, 2, (byte)preset.ID, preset.Preset_1452.PM));
                        TansferList.Add(new TransferController(104, 3, (byte)preset.ID, preset.Preset_1452.DM0));
                        TansferList.Add(new TransferController(104, 4, (byte)preset.ID, preset.Preset_1452.DM1));
                    }
                    else if(preset.Preset_1701 != null)
                    {
                        TansferList.Add(new TransferController(101, 2, (byte)preset.ID, null));
                        TansferList.Add(new TransferController(104, 1, (byte)preset.ID, preset.Preset_1701.Config));
                        TansferList.Add(new TransferController(104, 2, (byte)preset.ID, preset.Preset_1701.PM));
                        TansferList.Add(new TransferController(104, 3, (byte)preset.ID, preset.Preset_1701.DM));
                    }                        
                }
            }
            if (butt == WriteButton.BUTT_ALL || butt == WriteButton.BUTT_UPDATE)
            {
                if (IsUpdate)
                {
                    // A firmware-only write with the update enabled queues 101/3, 105, 101/5 and
                    // 101/8.
                    TansferList.Add(new TransferController(101, 3, 0, null));
                    TansferList.Add(new TransferController(105, 0, 0, Update.Data));
                }
            }
            if (butt == WriteButton.BUTT_ALL)
            {
                TansferList.Add(new TransferController(101, 4, 0, null));
            }
            if (butt == WriteButton.BUTT_ALL || butt == WriteButton.BUTT_UPDATE)
            {
                if (IsUpdate)
                {
                    TansferList.Add(new TransferController(101, 5, 0, null));
                }
            }
            // Every queue ends with a 101/8 record.
            TansferList.Add(new TransferController(101, 8, 0, null));


            // MoveNext positions the enumerator on the first record, since usb_SendData reads
            // Current.
            Controller = TansferList.GetEnumerator();
            Controller.MoveNext();
            usb_SendData(Controller);
        }

        /// <summary>
        /// Ends a transfer on success, timeout or device error, and clears the queue so any later
        /// reply is ignored.
        /// </summary>
        private void Stop_WriteData()
        {
            SendErrorTimer.Stop();

            TansferList = null;
            Controller = null;
            // UI changes go through the window dispatcher because this can run from the USB
            // receive handler as well as from the timer.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                Label_Total.Visibility = Visibility.Hidden;
                ProgressBar_Total.Visibility = Visibility.Hidden;
            }));

            if (usbSendError)
            {
                MessageBox.Show("Error writing to device.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The device did not answer within usbTimout_s seconds of the last report.
        /// </summary>
        private void SendErrorTimer_Tick(object sender, EventArgs e)
        {
            usbSendError = true;
            Stop_WriteData();
        }

        /// <summary>
        /// Handles device reports that start with 0x02. A 101/6 reply acknowledges the last report
        /// and sends the next one, and a 101/7 reply ends the transfer as failed.
        /// </summary>
        private void usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            byte[] data = args.data;

            if (data[0] == 0x02)
            {
                if (data[1] == 101 && data[2] == 6)
                {
                    SendErrorTimer.Stop();
                    if (Controller != null)
                    {
                        // After the last record the enumerator has moved past the end, so Current
                        // is null and the transfer finishes without an error.
                        if (!usbSendError && Controller.Current == null)
                        {
                            Stop_WriteData();
                            return;
                        }
                        else usb_SendData(Controller);
                    }
                }
                else if (data[1] == 101 && data[2] == 7)
                {
                    // The device reported a failure, so the transfer stops and shows the error
                    // message.
                    usbSendError = true;
                    SendErrorTimer.Stop();
                    Stop_WriteData();
                }
            }

        }

        /// <summary>
        /// Device presence only gates Write All; the other write buttons stay enabled.
        /// </summary>
        private void usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
            Button_WriteAll.IsEnabled = false;
        }

        private void usb_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
            Button_WriteAll.IsEnabled = true;
        }

        /// <summary>
        /// Sends one report for the current record. Payloads over 56 bytes are split by the
        /// record's own Fragment counter, and the enumerator moves on once the last fragment is
        /// out.
        /// </summary>
        private void usb_SendData(IEnumerator<TransferController> etr)
        {
            int Data_Size;
            // If the port is not ready, nothing is sent and the timeout is not started.
            if (!usb.Ready()) return;
            byte[] buf = new byte[63];
            byte[] rec = null;
            int Transfer_Data_Size;
            int Data_Pos = 0;

            // Records without data, such as the 101 records, go out as a header with a zero size.
            if (etr.Current.Transfer_Data != null)
                Transfer_Data_Size = etr.Current.Transfer_Data.Length;
            else
                Transfer_Data_Size = 0;

            // Fragmenting example for 130 bytes: fragment 0 sends bytes 0–55 with More_Fragment 1,
            // fragment 1 sends 56–111 with 1, and fragment 2 sends 18 bytes from 112 with 0.
            if (Transfer_Data_Size > 56)
            {
                Data_Pos = etr.Current.Fragment * 56;
                Data_Size = Transfer_Data_Size - Data_Pos;
                if (Data_Size > 56)
                {
                    Data_Size = 56;
                    etr.Current.More_Fragment = 1;
                }
                else
                    etr.Current.More_Fragment = 0;
            }
            else
            {
                Data_Size = Transfer_Data_Size;
                etr.Current.More_Fragment = 0;
            }

            // Progress advances by the payload size before the report is written.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (etr.Current.Transfer_Type == 104) Label_Total.Content = "Sending presets";
                else if (etr.Current.Transfer_Type == 105) Label_Total.Content = "Sending updates";
                ProgressBar_Total.Value += Data_Size;
            }));

            //  Заполнить буфер
            buf[0] = etr.Current.Transfer_Type;
            // The 7-byte header holds type, field, ID, the fragment number as big-endian 16 bits,
            // the more-fragments flag and the payload size, and up to 56 payload bytes follow to
            // fill the 63-byte buffer.
            buf[1] = etr.Current.Transfer_Field;
            buf[2] = etr.Current.Transfer_ID;
            buf[3] = (byte)((etr.Current.Fragment & 0xff00) >> 8);
            buf[4] = (byte)(etr.Current.Fragment & 0x00ff);
            buf[5] = (byte)etr.Current.More_Fragment;
            buf[6] = (byte)Data_Size;
            if (etr.Current.Transfer_Data != null)
                Array.Copy(etr.Current.Transfer_Data, Data_Pos, buf, 7, Data_Size);
            etr.Current.Fragment += 1;
            // Data_Pos reaches the total only on the last fragment. Only then does the cursor
            // move, so the next acknowledgement sends the next record instead of another fragment.
            Data_Pos += Data_Size;

            //  Перейти к следующей записи
            if (Data_Pos == Transfer_Data_Size)
                etr.MoveNext();

            // Sent as feature report 1; the device's reply arrives later through
            // usb_OnDataRecieved.
            usb.WriteFeatureReport(1, buf, ref rec);
            SendErrorTimer.Interval = new TimeSpan(0, 0, usbTimout_s);
            SendErrorTimer.Start();
        }


        // Настраивает обработчик событий Windows для приема сообщений оборудования  
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // this will hook into the message pump and allow processing of hardware messages.  
            System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle).AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
            // Starts by watching for the ADAU1452 product ID, the same value used in that case of
            // ComboBox_Type_SelectionChanged.
            usb.ProductId = 0x5760;
            usb.VendorId = 0x483;
            usb.OnSpecifiedDeviceArrived += new EventHandler(usb_OnSpecifiedDeviceArrived);
            usb.OnSpecifiedDeviceRemoved += new EventHandler(usb_OnSpecifiedDeviceRemoved);
            usb.OnDataRecieved += new DataRecievedEventHandler(usb_OnDataRecieved);
            usb.Open(true);
        }

        // Направляет событие Windows проверке библиотеки USB.  
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // The USB library takes a Windows Forms Message, so the WPF hook values are copied
            // into one.
            System.Windows.Forms.Message m = new System.Windows.Forms.Message();
            m.HWnd = hwnd;
            m.Msg = msg;
            m.WParam = wParam;
            m.LParam = lParam;
            // Notice does not pass event anywhere else. If you need to hook
            // into this message handle it here.
            usb.ParseMessages(ref m);
            // handled is left false, so WPF still processes every message after the library sees
            // it.
            return IntPtr.Zero;
        }

        // Регистрирует дескриптор окна в библиотеке USB.
        protected override void OnSourceInitialized(EventArgs e)
        {
            // This runs before Loaded, so the library has the window handle before Window_Loaded
            // opens the port.
            base.OnSourceInitialized(e);
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            usb.RegisterHandle(handle);
        }
    }
}
