/*
 * Holds the settings of one preset per device kind as plain public fields with no behaviour. Each
 * preset has raw byte arrays for its configuration and memory images, plus address records for its
 * volume, delay and switch controls. Every address field starts at 0xffff and every name size at 0
 * until other code fills them in. Each record object is created along with its preset, so those
 * references are not null, while the byte arrays stay null until something assigns them.
 */
namespace Device_Config_Tool
{
    /* ***************************************************************************************** */
    public class Preset_ADAU1452
    {
        public string filePath;
        public string Name;

        /// <summary>
        /// These arrays are null until assigned, and nothing here ties their lengths together.
        /// </summary>
        public byte[] Config;
        public byte[] PM;
        public byte[] DM0;
        public byte[] DM1;

        /// <summary>
        /// The four mute, level indicator and read-back slots are bare int addresses rather than
        /// records, so unlike volumes, delays and switches they carry no name.
        /// </summary>
        public int Mute1 = 0xffff;
        public int Mute2 = 0xffff;
        public int Mute3 = 0xffff;
        public int Mute4 = 0xffff;

        public int LevelIndicator1 = 0xffff;
        public int LevelIndicator2 = 0xffff;
        public int LevelIndicator3 = 0xffff;
        public int LevelIndicator4 = 0xffff;

        public int ReadBack1 = 0xffff;
        public int ReadBack2 = 0xffff;
        public int ReadBack3 = 0xffff;
        public int ReadBack4 = 0xffff;

        /// <summary>
        /// Only the 1452 preset has a switch input, and the field is spelled SwichInput, which any
        /// code or serialized data that refers to it must match.
        /// </summary>
        public SwitchInput SwichInput = new SwitchInput();

        public Volume VolumeMaster = new Volume();
        public Volume Volume1 = new Volume();
        public Volume Volume2 = new Volume();
        public Volume Volume3 = new Volume();
        public Volume Volume4 = new Volume();

        public Delay Delay1 = new Delay();
        public Delay Delay2 = new Delay();
        public Delay Delay3 = new Delay();
        public Delay Delay4 = new Delay();

        public Switch Switch1 = new Switch();
        public Switch Switch2 = new Switch();
        public Switch Switch3 = new Switch();
        public Switch Switch4 = new Switch();

    }

    /// <summary>
    /// Same layout as Preset_ADAU1452 except for a single DM array in place of DM0 and DM1, and no
    /// mute, level indicator, read-back or switch input fields.
    /// </summary>
    public class Preset_ADAU1701
    {
        public string filePath;
        public string Name;

        public byte[] Config;
        public byte[] PM;
        public byte[] DM;

        public Volume VolumeMaster = new Volume();
        public Volume Volume1 = new Volume();
        public Volume Volume2 = new Volume();
        public Volume Volume3 = new Volume();
        public Volume Volume4 = new Volume();

        public Delay Delay1 = new Delay();
        public Delay Delay2 = new Delay();
        public Delay Delay3 = new Delay();
        public Delay Delay4 = new Delay();

        public Switch Switch1 = new Switch();
        public Switch Switch2 = new Switch();
        public Switch Switch3 = new Switch();
        public Switch Switch4 = new Switch();

    }
    /* ***************************************************************************************** */
    public class Volume
    {
        /// <summary>
        /// Name size and name are separate fields, so assigning Volume_Name does not update
        /// Volume_Name_Size, and the same holds for the other records.
        /// </summary>
        public int Volume_Name_Size = 0;
        public string Volume_Name = "Volume";
        public int Volume_ADDR = 0xffff;
    }
    public class SwitchInput
    {
        public int SwitchInput_Name_Size = 0;
        public string SwitchInput_Name = "SwitchInput";
        public int SwitchInput_ADDR = 0xffff;
    }
    public class Delay
    {
        public int Delay_Name_Size = 0;
        public string Delay_Name = "Delay";
        public int Delay_ADDR = 0xffff;
        /// <summary>
        /// Delay_MAX starts at 0 and is the only field beyond name, name size and address in any of
        /// these records.
        /// </summary>
        public int Delay_MAX = 0;
    }
    public class Switch
    {
        public int Switch_Name_Size = 0;
        public string Switch_Name = "Switch";
        public int Switch_ADDR = 0xffff;
    }

}
