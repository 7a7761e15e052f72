/*
 * Load type values a wave slot can declare, read from one byte.
 */
namespace WaveSlotDataLib.Enums
{
    public enum SlotLoadType
    {
        BANK = 0,
        WAVE = 1,
        STREAM = 2
    }
}
