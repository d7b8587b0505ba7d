/*
 * Serializable project settings: device type, screen texts, four output flags, a preset list, a
 * firmware switch and update text.
 */
using System;

namespace Device_Config_Tool
{
    [Serializable]
    public class Proj
    {
        public DeviceType Type { get; set; }
        public String StartScr_1st { get; set; }
        public String StartScr_2nd { get; set; }
        public String MainScr_1st { get; set; }
        public Boolean OutputXLR1 { get; set; }
        public Boolean OutputXLR2 { get; set; }
        public Boolean OutputXLR3 { get; set; }
        public Boolean OutputXLR4 { get; set; }
        public Int32 Preset_Number { get; set; }
        public String[] Preset { get; set; }
        public Boolean FW_Enable { get; set; }
        public String Update { get; set; }
        public Proj()
        {
            // Ten preset slots start as empty strings, so none is null before use.
            Preset = new String[10];
            for (int i = 0; i < Preset.Length; i++)
            {
                Preset[i] = "";
            }
        }
    }
}
