/*
 * Serializable container for a named block of bytes and a size.
 */
using System;

namespace Device_Config_Tool
{
    [Serializable]
    public class Update
    {
        public String Name { get; set; }
        public Int32 Size { get; set; }
        public byte[] Data { get; set; }
    }
}
