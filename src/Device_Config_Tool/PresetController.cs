/*
 * Shows one loaded DSP preset in a WPF control and builds the byte configuration block stored with
 * it. Opening a file clears the fields, gets a preset object from the FileManager and hands it to
 * PresetLoad, which keeps one of the two preset models and calls PresetChanged. PresetChanged
 * fills the size bar, derives the preset name from the file path, then builds Config through that
 * model's ConfigInit method. ConfigInit serialises the name, section lengths, CRCs and parameter
 * blocks with the big-endian helpers below. The name must be set before ConfigInit runs, because
 * the block embeds it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Device_Config_Tool
{
    public partial class PresetController : UserControl
    {

        /// <summary>
        /// Display limit for the file path box; longer paths are shown as "..." plus their last 37
        /// characters.
        /// </summary>
        public const int MaxfilePathLength = 40;
        /// <summary>
        /// Upper bound for the preset name, so its length always fits the single length byte at the
        /// start of the config block.
        /// </summary>
        public const int MaxNameLength = 12;
        /// <summary>
        /// Byte size of the current preset's sections as shown on the progress bar, clamped to the
        /// model's maximum by PresetChanged.
        /// </summary>
        public Int32 PresetSize = 0;

        public int ID { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// After PresetLoad at most one of Preset_1701 and Preset_1452 is non-null; PresetChanged
        /// checks Preset_1452 first.
        /// </summary>
        public Preset_ADAU1701 Preset_1701 { get; set; }
        public Preset_ADAU1452 Preset_1452 { get; set; }
        /// <summary>
        /// Source of the deserialised preset objects used by the Open button.
        /// </summary>
        FileManager fm = new FileManager();
        public PresetController()
        {
            InitializeComponent();
            // Makes this control the binding source for its own properties.
            this.DataContext = this;
            // MaxLength limits user typing only; text set from code is trimmed separately in
            // PresetChanged.
            TextBox_PresetName.MaxLength = MaxNameLength;
            TextBox_FileName.MaxLength = MaxfilePathLength;


            Button_Open.Click += Button_Open_Click;
        }

        private void Button_Open_Click(object sender, RoutedEventArgs e)
        {
            // Fields are cleared before loading, so if DeserializePreset returns null they stay
            // empty while PresetLoad keeps the previous preset objects.
            TextBox_PresetName.Text = "";
            TextBox_FileName.Text = "";
            ProgressBar_Size.Value = 0;
            PresetLoad(fm.DeserializePreset());

        }
        /// <summary>
        /// Takes an object of either preset model. The type test is exact, so a subclass of either
        /// model falls to the last branch, which clears both presets without refreshing the
        /// display; null leaves everything as it was.
        /// </summary>
        public void PresetLoad(Object prst)
        {

            if (prst != null)
            {
                if (prst.GetType() == typeof(Preset_ADAU1701))
                {
                    Preset_1701 = prst as Preset_ADAU1701;
                    Preset_1452 = null;
                    PresetChanged();
                }
                else if (prst.GetType() == typeof(Preset_ADAU1452))
                {
                    Preset_1452 = prst as Preset_ADAU1452;
                    Preset_1701 = null;
                    PresetChanged();
                }
                else
                {
                    Preset_1452 = null;
                    Preset_1701 = null;
                }
            }
        }
        /// <summary>
        /// Refreshes the size bar, name and path fields and rebuilds Config for whichever preset is
        /// set; Preset_1452 wins if both are.
        /// </summary>
        public void PresetChanged()
        {
            Int32 MaxSize = 0;
            if (Preset_1452 != null)
            {
                //Preset_ADAU1452 MODEL
                MaxSize = 196608;       //192kB = (159kB + 33kB)
                // Sum of the three sections; for example PM 100000 + DM0 60000 + DM1 40000 =
                // 200000 exceeds 196608, so the bar is clamped and turns red.
                PresetSize = Preset_1452.PM.Length + Preset_1452.DM0.Length + Preset_1452.DM1.Length;
            }
            else if (Preset_1701 != null)
            {
                //Preset_ADAU1701 MODEL
                MaxSize = 9216;         //9kB   = (4kB + 5kB)
                PresetSize = Preset_1701.PM.Length + Preset_1701.DM.Length;

            }
            ProgressBar_Size.Maximum = MaxSize;
            // The bar starts green on every refresh and is recoloured only when the size exceeds
            // the limit.
            ProgressBar_Size.Foreground = new SolidColorBrush(Colors.LightGreen);
            if (PresetSize > MaxSize)
            {
                // Clamping keeps the value within the bar's Maximum; from here PresetSize no
                // longer holds the true size.
                PresetSize = MaxSize;
                ProgressBar_Size.Foreground = new SolidColorBrush(Colors.Red);
            }
            ProgressBar_Size.Value = PresetSize;


            String FileShortName = null;
            if (Preset_1452 != null)
            {
                // The preset name is the file name without folder and extension, cut to 12
                // characters; a file named LivingRoomSetupV2 gives LivingRoomSe.
                FileShortName = System.IO.Path.GetFileNameWithoutExtension(Preset_1452.filePath);
                if (FileShortName.Length > MaxNameLength)
                {
                    FileShortName = FileShortName.Substring(0, MaxNameLength);
                }
                Preset_1452.Name = FileShortName;

                // Must follow the Name assignment, since the config block stores the name's length
                // and characters.
                Preset_1452.Config = Preset_1452_ConfigInit();


                // Paths longer than the box show "..." plus their last MaxLength-3 characters, 40
                // in total; a 50-character path yields "..." + Substring(13, 37).
                if (Preset_1452.filePath.Length > TextBox_FileName.MaxLength)
                {
                    TextBox_FileName.Text = "..." + Preset_1452.filePath.Substring(Preset_1452.filePath.Length - (TextBox_FileName.MaxLength - 3), TextBox_FileName.MaxLength - 3);
                }
                else
                {
                    TextBox_FileName.Text = Preset_1452.filePath;
                }
                TextBox_PresetName.Text = Preset_1452.Name;
            }
            else if (Preset_1701 != null)
            {
                // Same naming, config and path steps as the ADAU1452 branch, for the two-section
                // 1701 model.
                FileShortName = System.IO.Path.GetFileNameWithoutExtension(Preset_1701.filePath);
                if (FileShortName.Length > MaxNameLength)
                {
                    FileShortName = FileShortName.Substring(0, MaxNameLength);
                }
                Preset_1701.Name = FileShortName;

                Preset_1701.Config = Preset_1701_ConfigInit();


                if (Preset_1701.filePath.Length > TextBox_FileName.MaxLength)
                {
                    TextBox_FileName.Text = "..." + Preset_1701.filePath.Substring(Preset_1701.filePath.Length - (TextBox_FileName.MaxLength - 3), TextBox_FileName.MaxLength - 3);
                }
                else
                {
                    TextBox_FileName.Text = Preset_1701.filePath;
                }
                TextBox_PresetName.Text = Preset_1701.Name;
            }
        }
        /// <summary>
        /// Builds the ADAU1701 config block: name length byte, name, PM and DM lengths, CRCs of PM
        /// and DM, then 13 parameter blocks for the master and four volumes, four delays and four
        /// switches. Multi-byte numbers are big-endian. The 512-byte buffer is trimmed to the bytes
        /// written; with a 12-character name the fixed part is 1 + 12 + 16 = 29 bytes.
        /// </summary>
        private byte[] Preset_1701_ConfigInit()
        {
            byte[] Preset_Config = new byte[512];
            byte[] ByteParam = new byte[20];// 20 = for enougth, becous the largest size of Param block is lass.
            int i = 0;
            // Name is at most 12 characters here, set by PresetChanged, so the cast to byte keeps
            // the length whole.
            Preset_Config[i] = (byte)Preset_1701.Name.Length;     //<Preset Name size>
            i++;
            // StrToByte gives one byte per character, so Name.Length bytes cover the whole name.
            Array.Copy(StrToByte(Preset_1701.Name), 0, Preset_Config, i, Preset_1701.Name.Length);//<Preset Name>
            i += Preset_1701.Name.Length;

            int param_size = 4;
            Array.Copy(Int32ToByte(Preset_1701.PM.Length), 0, Preset_Config, i, param_size);//<Program size> "PM"
            i += param_size;
            Array.Copy(Int32ToByte(Preset_1701.DM.Length), 0, Preset_Config, i, param_size);//<Data size> "DM"
            i += param_size;

            // The CRC of each section follows the lengths, in the same PM then DM order.
            Array.Copy(CalcCRC(Preset_1701.PM), 0, Preset_Config, i, param_size);//<CRC "PM"
            i += param_size;
            Array.Copy(CalcCRC(Preset_1701.DM), 0, Preset_Config, i, param_size);//<CRC "DM"
            i += param_size;

            //<Settings interface parameters>
            //Volumes
            ByteParam = ParamToByte(Preset_1701.VolumeMaster);
            // Parameter blocks differ in length, so i advances by the returned array's length
            // rather than a fixed size.
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1701.Volume1);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1701.Volume2);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1701.Volume3);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1701.Volume4);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            //Delay
            ByteParam = ParamToByte(Preset_1701.Delay1);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1701.Delay2);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1701.Delay3);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1701.Delay4);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            //Switch
            ByteParam = ParamToByte(Preset_1701.Switch1);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1701.Switch2);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1701.Switch3);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1701.Switch4);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;

            // Trims the unused tail so Config holds exactly the bytes written.
            Array.Resize(ref Preset_Config, i);
            return Preset_Config;
        }
        /// <summary>
        /// Same layout as the ADAU1701 block but with three sections (PM, DM0, DM1), then twelve
        /// 2-byte addresses for mutes, level indicators and read-backs, then 14 parameter blocks
        /// starting with the input switch. With a 12-character name the fixed part is 1 + 12 + 12 +
        /// 12 + 24 = 61 bytes.
        /// </summary>
        private byte[] Preset_1452_ConfigInit()
        {
            byte[] Preset_Config = new byte[512];
            byte[] ByteParam = new byte[20];// 20 = for enougth, becous the largest size of Param block is lass.
            int i = 0;
            Preset_Config[i] = (byte)Preset_1452.Name.Length;     //<Preset Name size>
            i++;
            Array.Copy(StrToByte(Preset_1452.Name), 0, Preset_Config, i, Preset_1452.Name.Length);//<Preset Name>
            i += Preset_1452.Name.Length;

            int param_size = 4;
            Array.Copy(Int32ToByte(Preset_1452.PM.Length), 0, Preset_Config, i, param_size);//<Program size> "PM"
            i += param_size;
            Array.Copy(Int32ToByte(Preset_1452.DM0.Length), 0, Preset_Config, i, param_size);//<Data size> "DM0"
            i += param_size;
            Array.Copy(Int32ToByte(Preset_1452.DM1.Length), 0, Preset_Config, i, param_size);//<Data size> "DM1"
            i += param_size;

            Array.Copy(CalcCRC(Preset_1452.PM), 0, Preset_Config, i, param_size);//<CRC "PM"
            i += param_size;
            Array.Copy(CalcCRC(Preset_1452.DM0), 0, Preset_Config, i, param_size);//<CRC "DM0"
            i += param_size;
            Array.Copy(CalcCRC(Preset_1452.DM1), 0, Preset_Config, i, param_size);//<CRC "DM1"
            i += param_size;

            // Each address keeps only its low 16 bits, high byte first.
            param_size = 2;
            Array.Copy(Int16ToByte(Preset_1452.Mute1), 0, Preset_Config, i, param_size);//<Mute1 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.Mute2), 0, Preset_Config, i, param_size);//<Mute2 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.Mute3), 0, Preset_Config, i, param_size);//<Mute3 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.Mute4), 0, Preset_Config, i, param_size);//<Mute4 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.LevelIndicator1), 0, Preset_Config, i, param_size);//<LevelIndicator1 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.LevelIndicator2), 0, Preset_Config, i, param_size);//<LevelIndicator2 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.LevelIndicator3), 0, Preset_Config, i, param_size);//<LevelIndicator3 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.LevelIndicator4), 0, Preset_Config, i, param_size);//<LevelIndicator4 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.ReadBack1), 0, Preset_Config, i, param_size);//<ReadBack1 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.ReadBack2), 0, Preset_Config, i, param_size);//<ReadBack2 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.ReadBack3), 0, Preset_Config, i, param_size);//<ReadBack3 Parm addr>
            i += param_size;
            Array.Copy(Int16ToByte(Preset_1452.ReadBack4), 0, Preset_Config, i, param_size);//<ReadBack4 Parm addr>
            i += param_size;

            //<Settings interface parameters>
            //Input switch
            ByteParam = ParamToByte(Preset_1452.SwichInput);
            // Only this model has the input switch block, and it comes before the volumes.
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            //Volumes
            ByteParam = ParamToByte(Preset_1452.VolumeMaster);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1452.Volume1);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1452.Volume2);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1452.Volume3);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1452.Volume4);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            //Delay
            ByteParam = ParamToByte(Preset_1452.Delay1);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1452.Delay2);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1452.Delay3);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1452.Delay4);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            //Switch
            ByteParam = ParamToByte(Preset_1452.Switch1);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1452.Switch2);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1452.Switch3);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;
            ByteParam = ParamToByte(Preset_1452.Switch4);
            Array.Copy(ByteParam, 0, Preset_Config, i, ByteParam.Length);
            i += ByteParam.Length;

            Array.Resize(ref Preset_Config, i);
            return Preset_Config;

        }
        /// <summary>
        /// Computes a CRC-32 with polynomial 0x04C11DB7, start value 0xFFFFFFFF, no reflection and
        /// no final XOR, over the input read as little-endian 32-bit words: each word is XORed
        /// whole into the register, then 32 shifts run. It reads four bytes per step, so the input
        /// length must be a multiple of four. The result is returned high byte first; empty input
        /// gives FF FF FF FF.
        /// </summary>
        private byte[] CalcCRC(byte[] inputData)
        {
            UInt32 poly = 0x04C11DB7;   // CRC32 (CRC-32/MPEG-2) polinom
            UInt32 crc = 0xFFFFFFFF;
            UInt32 w = 0;
            for (int i = 0; i < inputData.Length; i += 4)
            {
                // Byte i becomes the least significant, e.g. bytes 01 02 03 04 form 0x04030201.
                w = (UInt32)(inputData[i + 3] << 24 | inputData[i + 2] << 16 | inputData[i + 1] << 8 | inputData[i]);

                crc ^= w;

                for (UInt32 j = 0; j < 32; j++)
                {
                    if ((crc & 0x80000000) != 0)
                    {
                        crc = ((crc << 1) ^ poly);
                    }
                    else
                    {
                        crc = (crc << 1);
                    }
                }
            }
            // The cast only reinterprets the bits, so CRCs above 0x7FFFFFFF still come out as
            // their four bytes.
            return Int32ToByte((Int32)crc);
        }
        /// <summary>
        /// Splits a 32-bit value high byte first, e.g. 9216 (0x00002400) gives 00 00 24 00.
        /// </summary>
        private byte[] Int32ToByte(Int32 data)
        {
            return new byte[]{
            (byte)((data & 0xFF000000) >> 24 ),
            (byte)((data & 0x00FF0000) >> 16 ),
            (byte)((data & 0x0000FF00) >> 8 ),
            (byte)((data & 0x000000FF) )};
        }
        /// <summary>
        /// Keeps only the low 16 bits, high byte first; e.g. 0x12345 gives 23 45.
        /// </summary>
        private byte[] Int16ToByte(Int32 data)
        {
            return new byte[]{
            (byte)((data & 0x0000FF00) >> 8 ),
            (byte)((data & 0x000000FF))};
        }
        /// <summary>
        /// Takes the low 8 bits of each UTF-16 char, so the result has exactly one byte per
        /// character and characters above 255 are cut.
        /// </summary>
        private byte[] StrToByte(String str)
        {

            int i = 0;
            byte[] res = new byte[str.Length];
            foreach (char ch in str)
            {
                res[i] = (byte)ch;
                i++;
            }
            return res;
        }
        /// <summary>
        /// Builds a parameter block: name size byte, that many name bytes, then the 2-byte address.
        /// The copy length comes from Volume_Name_Size, not the string's length, and the block must
        /// fit the 20-byte buffer, so the name size can be at most 17; a 6-character name gives 1 +
        /// 6 + 2 = 9 bytes.
        /// </summary>
        private byte[] ParamToByte(Volume vol)
        {
            byte[] res = new byte[20];// 20 = for enougth, becous the largest size of Param block is lass.
            int j = 0;
            int param_size = 0;
            res[j] = (byte)vol.Volume_Name_Size;
            j++;
            param_size = vol.Volume_Name_Size;
            Array.Copy(StrToByte(vol.Volume_Name), 0, res, j, param_size);
            j += param_size;
            param_size = 2;
            Array.Copy(Int16ToByte(vol.Volume_ADDR), 0, res, j, param_size);
            j += param_size;
            Array.Resize(ref res, j);

            return res;
        }
        /// <summary>
        /// Same block layout as the volume version, for the input switch.
        /// </summary>
        private byte[] ParamToByte(SwitchInput input)
        {
            byte[] res = new byte[20];// 20 = for enougth, becous the largest size of Param block is lass.
            int j = 0;
            int param_size = 0;
            res[j] = (byte)input.SwitchInput_Name_Size;
            j++;
            param_size = input.SwitchInput_Name_Size;
            Array.Copy(StrToByte(input.SwitchInput_Name), 0, res, j, param_size);
            j += param_size;
            param_size = 2;
            Array.Copy(Int16ToByte(input.SwitchInput_ADDR), 0, res, j, param_size);
            j += param_size;
            Array.Resize(ref res, j);

            return res;
        }
        /// <summary>
        /// Same block layout as the volume version, for a switch.
        /// </summary>
        private byte[] ParamToByte(Switch sw)
        {
            byte[] res = new byte[20];// 20 = for enougth, becous the largest size of Param block is lass.
            int j = 0;
            int param_size = 0;
            res[j] = (byte)sw.Switch_Name_Size;
            j++;
            param_size = sw.Switch_Name_Size;
            Array.Copy(StrToByte(sw.Switch_Name), 0, res, j, param_size);
            j += param_size;
            param_size = 2;
            Array.Copy(Int16ToByte(sw.Switch_ADDR), 0, res, j, param_size);
            j += param_size;
            Array.Resize(ref res, j);

            return res;
        }
        /// <summary>
        /// Delay blocks carry one more 2-byte field, Delay_MAX, after the address, so the name size
        /// can be at most 15 within 20 bytes; a 6-character name gives 11 bytes.
        /// </summary>
        private byte[] ParamToByte(Delay del)
        {
            byte[] res = new byte[20];// 20 = for enougth, becous the largest size of Param block is lass.
            int j = 0;
            int param_size = 0;
            res[j] = (byte)del.Delay_Name_Size;
            j++;
            param_size = del.Delay_Name_Size;
            Array.Copy(StrToByte(del.Delay_Name), 0, res, j, param_size);
            j += param_size;
            param_size = 2;
            Array.Copy(Int16ToByte(del.Delay_ADDR), 0, res, j, param_size);
            j += param_size;

            param_size = 2;
            Array.Copy(Int16ToByte(del.Delay_MAX), 0, res, j, param_size);
            j += param_size;

            Array.Resize(ref res, j);

            return res;
        }
    }
}
