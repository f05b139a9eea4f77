/*
 * Builds display text for triggers, keyed by trigger id. The initializer adds the voltage and
 * current triggers and the command-control entry. The static constructor then adds one entry per
 * discrete input.
 */
using System.Collections.Generic;

namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja
{
    public static class InfoPo {

        /// <summary>
        /// Array order is unit, description, comparison sign; non-measuring entries leave the unit
        /// and sign empty.
        /// </summary>
        public static Dictionary<IdPoNinja, string[]> mapPo = new Dictionary<IdPoNinja, string[]>
        {
            {IdPoNinja.PO_MIN_U_OSC,       new string[]{"В","Срабатывает при снижении действующего значения всех линейных или фазных напряжений ниже уставки","≤"} },
            {IdPoNinja.PO_MIN_I_OSC,       new string[]{"А","Срабатывает при снижении действующего значения всех подключенных фазных токов ниже уставки","≤"} },
            {IdPoNinja.PO_MAX_U_OSC,       new string[]{"В","Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения уставки","≥"} },
            {IdPoNinja.PO_MAX_I_OSC,       new string[]{"А","Срабатывает при превышении действующим значением любого из подключенных фазных токов уставки","≥"} },
            {IdPoNinja.PO_REAL_COUNT,       new string[]{"","Разрешить управление выходом по команде (протоколы связи)","" } },


        };

        /// <summary>
        /// The inputs DI1..DI8 follow the triggers (DoModel: DI n takes entry 5 + n - 1).
        /// </summary>
        static InfoPo()
        {
            // The indexer adds or replaces an entry rather than throwing on an existing key. The
            // field initializer has already run, so its entries exist first. For example, i = 7
            // gives key 12 and the text "DI8".
            for (int i = 0; i < 8; i++)
                mapPo[(IdPoNinja)(5 + i)] = new string[] { "", "Срабатывает при появлении сигнала на дискретном входе DI" + (i + 1), "" };
        }
    }
    
}
