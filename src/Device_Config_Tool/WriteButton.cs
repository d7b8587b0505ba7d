/*
 * Enumerates three values, numbered 0, 1 and 2 in declaration order.
 */
namespace Device_Config_Tool
{
    public enum WriteButton
    {
        BUTT_SETTING,
        BUTT_UPDATE,
        BUTT_ALL
    }
}
