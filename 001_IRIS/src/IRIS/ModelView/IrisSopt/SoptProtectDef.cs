/*
 * Static table of the six protection signals. For each one it holds two display names, a bit index
 * and a view index, two tooltip texts, the setting numbers UstId and UstIdHyst, and the comparison
 * sign and unit text. The entries follow the same order as ProtectList in
 * M3_SettingsModelView_IrisSopt. IdxBit and IdxView both equal each entry's position in the array,
 * so the array index and these fields stay interchangeable only while that order is kept.
 */
using IRIS.Model;
using Modbus.MemoryMap;
using System;

namespace IRIS.ModelView.IrisSopt
{
        /// <summary>
        /// Plain data holder with public fields and no constructor logic; the table below fills
        /// each instance through an object initializer.
        /// </summary>
        public class SoptProtectDef
        {

            /// <summary>
            /// Several Name values contain \n, which splits them over two lines wherever the text
            /// is rendered as-is.
            /// </summary>
            public string Name, NamePo;
            /// <summary>
            /// Both run from 0 to 5 across the six entries.
            /// </summary>
            public Int32 IdxBit, IdxView;
            public string TipProtect, TipPo;
            /// <summary>
            /// Each pair is two consecutive setting numbers, equal to the second and third register
            /// of the matching SoptProtect group, e.g. 225 and 226 for the second entry.
            /// </summary>
            public Int32 UstId, UstIdHyst;

            /// <summary>
            /// Sign is ≤ for the second and third entries and ≥ for the rest. Dimension is "%" for
            /// the fourth entry and "В" for all others.
            /// </summary>
            public string Sign, Dimension;

            /// <summary>
            /// Public, static and mutable. All readers share one array, so changing an element's
            /// fields changes it everywhere it is read.
            /// </summary>
            public static SoptProtectDef[] SoptProtectsList = {

                    new SoptProtectDef(){
                        Name            =   "Высокое U",
                        NamePo          =   "ПО Uмакс",
                        IdxBit          =   0,
                        IdxView         =   0,
                        TipProtect      =   "Сигнал срабатывания защиты максимального напряжения аккумуляторной батареи",
                        TipPo           =   "ПО защиты от повышенного напряжения аккумуляторной батареи",
                        UstId           =   220,   UstIdHyst = 221,
                        Sign            =   "≥",
                        Dimension       =   "В"
                    },
                    new SoptProtectDef(){
                        Name            =   "Низкое U",
                        NamePo          =   "ПО Uмин",
                        IdxBit          =   1,
                        IdxView         =   1,
                        TipProtect      =   "Сигнал срабатывания защиты минимального напряжения аккумуляторной батареи",
                        TipPo           =   "ПО защиты минимального напряжения аккумуляторной батареи",
                        UstId           =   225,   UstIdHyst = 226,
                        Sign            =   "≤",
                        Dimension       =   "В"
                    },
                    new SoptProtectDef(){
                        Name            =   "Глубокий\nразряд",
                        NamePo          =   "ПО Uразряд",
                        IdxBit          =   2,
                        IdxView         =   2,
                        TipProtect      =   "Сигнал срабатывания защиты от глубокого разряда аккумуляторной батареи",
                        TipPo           =   "ПО защиты глубокого разряда аккумуляторной батареи",
                        UstId           =   230,   UstIdHyst = 231,
                        Sign            =   "≤",
                        Dimension       =   "В"
                    },
                    new SoptProtectDef(){
                        Name            =   "Высокие\nпульсации",
                        NamePo          =   "ПО КпU",
                        IdxBit          =   3,
                        IdxView         =   3,
                        TipProtect      =   "Сигнал срабатывания защиты повышенного уровня пульсации напряжения аккумуляторной батареи",
                        TipPo           =   "ПО контроля пульсации напряжения аккумуляторной батареи",
                        UstId           =   235,   UstIdHyst = 236,
                        Sign            =   "≥",
                        Dimension       =   "%"
                    },
                    new SoptProtectDef(){
                        Name            =   "Несимметрия\nАБ",
                        NamePo          =   "ПО ∆U",
                        IdxBit          =   4,
                        IdxView         =   4,
                        TipProtect      =   "Сигнал срабатывания контроля симметрии напряжения аккумуляторной батареи",
                        TipPo           =   "ПО защиты симметрии аккумуляторной батареи",
                        UstId           =   240,   UstIdHyst = 241,
                        Sign            =   "≥",
                        Dimension       =   "В"
                    },
                    new SoptProtectDef(){
                        Name            =   "Перекос\nполюсов",
                        NamePo          =   "ПО ∆Ug",
                        IdxBit          =   5,
                        IdxView         =   5,
                        TipProtect      =   "Сигнал срабатывания контроля перекоса полюсов напряжения относительно земли",
                        TipPo           =   "ПО защиты перекоса полюсов относительно земли",
                        UstId           =   245,   UstIdHyst = 246,
                        Sign            =   "≥",
                        Dimension       =   "В"
                    },
            };
        }
    }
