namespace Configuration;

/// <summary>
/// Packs a signal kind and a number into one 32-bit identifier: kind in the low 16 bits, number in
/// the high 16 bits.
/// </summary>
public class FlHelper
{
    public enum FlSignalType
    {
        BinaryIn = 1,            /*!< (1) Бинарный входной сигнал */
        BinaryOut = 2,           /*!< (2) Бинарный выходной сигнал */
        BinaryInSignal = 3,      /*!< (3) Дискретный входной сигнал */
        BinaryOutSignal = 4,     /*!< (4) Дискретный выходной сигнал */
        BinaryOutPO = 5,         /*!< (5) Дискретный выходной сигнал ПО */
        BinarySystemSignal = 6,  /*!< (6) Дискретный системный сигнал */
        AnalogIn = 7,            /*!< (7) Аналоговый входной сигнал */
        AnalogOut = 8,           /*!< (8) Аналоговый выходной сигнал */
        AnalogInSecondary = 9,   /*!< (9) вторичный входной сигнал */
        AnalogOutSecondary = 10, /*!< (10) Вторичный выходной сигнал */
        TeleInput = 11           /*!< (11) Телеметрия */
    }

    private const uint UID_ID_MASK = 0xFFFF0000;
    private const uint UID_TYPE_MASK = 0xFFFF;

    public static uint GetFlSignalUID(FlSignalType signalType, uint signalId)
    {
        // Bits of signalId above 16 are shifted out. For example, AnalogIn (7) with id 3 gives
        // 0x00030007.
        return (uint)signalType | signalId << 16;
    }

    public static uint GetFlSignalIdByUID(uint UID)
    {
        // Returns the high 16 bits. For example, 0x00030007 gives 3.
        return UID >> 16 & UID_TYPE_MASK;
    }

    public static FlSignalType GetFlSignalTypeByUID(uint UID)
    {
        // The low 16 bits are cast unchecked, so a value outside 1..11 yields an undefined enum
        // member.
        return (FlSignalType)(UID & UID_TYPE_MASK);
    }
}
