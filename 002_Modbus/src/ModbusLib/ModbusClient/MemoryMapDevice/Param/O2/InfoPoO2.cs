/*
 * Describes the four oscillograph triggers as display text, keyed by the trigger ids.
 */
using System.Collections.Generic;

namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.O2
{
    public static class InfoPoO2 {

        /// <summary>
        /// Array order is unit, firing condition, comparison sign; the minimum triggers use ≤, the
        /// maximum ones use ≥.
        /// </summary>
        public static Dictionary<IdPoO2, string[]> mapPo = new Dictionary<IdPoO2, string[]>
        {
            {IdPoO2.PO_MIN_U_OSC,       new string[]{"В","Срабатывает при снижении действующего значения всех линейных или фазных напряжений ниже уставки","≤"} },
            {IdPoO2.PO_MIN_I_OSC,       new string[]{"А","Срабатывает при снижении действующего значения всех подключенных фазных токов ниже уставки","≤"} },
            {IdPoO2.PO_MAX_U_OSC,       new string[]{"В","Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения уставки","≥"} },
            {IdPoO2.PO_MAX_I_OSC,       new string[]{"А","Срабатывает при превышении действующим значением любого из подключенных фазных токов уставки","≥"} },
        };
    }
    
}
