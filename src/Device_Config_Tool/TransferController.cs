/*
 * Holds one transfer's header values and data buffer; the constructor sets type, field, id and
 * data, and starts the fragment counters and Size at zero.
 */
namespace Device_Config_Tool
{
    public class TransferController
    {
        public byte Transfer_Type;
        public byte Transfer_Field;
        public byte Transfer_ID;
        public int Fragment;
        public int More_Fragment;
        public int Size;
        public byte[] Transfer_Data;

        public TransferController(byte type, byte field, byte id, byte[] data)
        {
            this.Transfer_Type = type;
            this.Transfer_Field = field;
            this.Transfer_ID = id;
            this.Fragment = 0;
            this.More_Fragment = 0;
            this.Size = 0;
            // Keeps the caller's array reference; no copy is made.
            this.Transfer_Data = data;
        }
    }
}
