/*
 * Describes the four oscillograph triggers, keyed by trigger id, as display text.
 */
using System.Collections.Generic;

namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.IrisBase
{
    public static class InfoPo {

        /// <summary>
        /// Each array holds the unit (volts or amperes), a description of when the trigger fires,
        /// and the comparison sign: ≤ for the minimum triggers, ≥ for the maximum ones.
        /// </summary>
        public static Dictionary<IdPoIrisBase_2, string[]> mapPo = new Dictionary<IdPoIrisBase_2, string[]>
        {
            {IdPoIrisBase_2.PO_MIN_U_OSC,       new string[]{"В","Срабатывает при снижении действующего значения всех линейных или фазных напряжений ниже уставки","≤"} },
            {IdPoIrisBase_2.PO_MIN_I_OSC,       new string[]{"А","Срабатывает при снижении действующего значения всех подключенных фазных токов ниже уставки","≤"} },
            {IdPoIrisBase_2.PO_MAX_U_OSC,       new string[]{"В","Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения уставки","≥"} },
            {IdPoIrisBase_2.PO_MAX_I_OSC,       new string[]{"А","Срабатывает при превышении действующим значением любого из подключенных фазных токов уставки","≥"} },
        };
    }
}
