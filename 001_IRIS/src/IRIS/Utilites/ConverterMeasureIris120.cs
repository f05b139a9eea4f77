/*
 * Five device-specific formatters that turn a measured float into display text with fixed decimals
 * and a unit prefix. The Iris120 and IrisBase classes follow ConverterMeasure's kilo and mega
 * rules with their own enum types. The IrisSopt class keeps only automatic or plain manual
 * formatting. The Ninja and O2 classes replace mega with milli: values under 1 are multiplied by
 * 1000 unless the measurement id is one that is kept out of milli. In each class, get_meas_params
 * takes its scaling and decimals either from its own calc_auto_params or from ustDp and the flags,
 * and then appends the prefix.
 */
using System;
using IRIS.Model;

namespace IRIS.Utilites
{
    /// <summary>
    /// Iris120 variant whose steps match ConverterMeasure, using the MeasIris120, DimensionIris120
    /// and MeasShowDataIris120 types.
    /// </summary>
    public static class ConverterMeasureIris120
    {
        /* Перевод измерений в основные единицы измерения относительно присланного значения */
        public static float calc_auto_params(float val, out int dp, out DimensionIris120 k)
        {
            // The absolute value picks the prefix, so -1,200,000 becomes -1.2 with K_MEGA while
            // -999 stays at K_ONE.
            if (Math.Abs(val) >= 1000 * 1000) 
            {
                val = val / (1000 * 1000);
                k = DimensionIris120.K_MEGA;
            }
            else if (Math.Abs(val) >= 1000)
            {
                val = val / 1000;
                k = DimensionIris120.K_KILO;
            }
            else
            {
                k = DimensionIris120.K_ONE;
            }


            // Decimals from the scaled value: from 0 up to under 10 gives 3; from 10 up to under
            // 100, or between -10 and 0, gives 2; from 100 up to under 1000, or from -10 down to
            // just above -100, gives 1; anything else gives 0. For example, -1.2 gives "-1.20".
            if (0 <= val && val < 10)
            {
                dp = 3;
            }
            else if ((10 <= val && val < 100) || (-10 < val && val < 0))
            {
                dp = 2;
            }
            else if ((100 <= val && val < 1000) || (-100 < val && val <= -10))
            {
                dp = 1;
            }
            else
            {
                dp = 0;
            }

            return val;
        }

        /// <summary>
        /// In automatic mode the id has no effect on the result. In manual mode the id decides
        /// which values isMega or isKilo rescale.
        /// </summary>
        public static string get_meas_params(MeasIris120 measId, float val,  bool isAuto = true, bool isKilo = false, bool isMega = false, int ustU2n = 0, int ustDp = 0)  
        {
            float showVal = val;
            MeasShowDataIris120 showData = new MeasShowDataIris120();
            switch(measId)
            {
                case MeasIris120.IRIS120_ID_MEASURE_ia_av:
                case MeasIris120.IRIS120_ID_MEASURE_ic_av:
                    showData.dp = 3;
                    break;
                case MeasIris120.IRIS120_ID_MEASURE_uab_av:
                case MeasIris120.IRIS120_ID_MEASURE_ubc_av:
                    if (ustU2n == 1)
                    {
                        showData.dp = 2;
                    }
                    else
                    {
                        showData.dp = 1;
                    }
                    break;
                case MeasIris120.IRIS120_ID_MEASURE_3u0_av:
                    showData.dp = 1;
                    break;
                case MeasIris120.IRIS120_ID_MEASURE_f_av:
                    showData.dp = 2;
                    break;
                case MeasIris120.IRIS120_ID_MEASURE_cosFi_av:
                    showData.dp = 3;
                    break;
            }
            
            if (isAuto)
            {
                /* Автоматическое определение */
                showData.val = calc_auto_params(showVal, out showData.dp, out showData.k);
            }
            else
            {
                /* Точность и размерность задается. Но если размерность относится к току -> ток в основных единицах, напряжение -> в кВ */
                showData.val = showVal;
                // Manual mode uses the caller's decimals and base units unless a flag below
                // rescales the value.
                showData.dp = ustDp;
                showData.k = DimensionIris120.K_ONE;


                if (isMega)
                {
                    // With isMega, the three voltage ids are divided by 1,000,000. Other ids fall
                    // back to automatic scaling, which may give base, kilo or mega, but keep
                    // ustDp; for example 400 stays 400 with K_ONE.
                    switch (measId)
                    {
                        case MeasIris120.IRIS120_ID_MEASURE_uab_av:
                        case MeasIris120.IRIS120_ID_MEASURE_ubc_av:
                        case MeasIris120.IRIS120_ID_MEASURE_3u0_av:
                            showData.k = DimensionIris120.K_MEGA;
                            showData.val = showData.val / (1000 * 1000);
                            break;
                        default:
                            showData.val = calc_auto_params(showVal, out showData.dp, out showData.k);
                            showData.dp = ustDp;    // Принудительно выставляем пользовательское количество знаков после запятой
                            break;
                    }

                }
                else if (isKilo)
                {
                    /* Если в кВ */
                    switch (measId)
                    {
                        // With isKilo, small readings also shrink, so 230 with ustDp 3 gives
                        // "0.230" with K_KILO. Ids not listed here keep their raw value.
                        case MeasIris120.IRIS120_ID_MEASURE_ia_av:
                        case MeasIris120.IRIS120_ID_MEASURE_ib_av:
                        case MeasIris120.IRIS120_ID_MEASURE_i0_av:
                        case MeasIris120.IRIS120_ID_MEASURE_ic_av:
                        case MeasIris120.IRIS120_ID_MEASURE_i1_av:
                        case MeasIris120.IRIS120_ID_MEASURE_uab_av:
                        case MeasIris120.IRIS120_ID_MEASURE_ubc_av:
                        case MeasIris120.IRIS120_ID_MEASURE_3u0_av:
                            showData.k = DimensionIris120.K_KILO;
                            showData.val = showData.val / 1000;
                            break;
                    }
                }

            }
            
            // The output is formatted with the current thread's culture.
            string formatDp  = "F" + showData.dp.ToString();

            string formatUnit = "";

            if (showData.k == DimensionIris120.K_KILO)
            {
                formatUnit = " к";
            }


            if (showData.k == DimensionIris120.K_MEGA)
            {
                formatUnit = " М";
            }

            // The number, a space and the prefix (which begins with its own space) are joined, so
            // kilo and mega results have two spaces before the letter.
            return showData.val.ToString(formatDp) + " " + formatUnit;
        }
    }


    /// <summary>
    /// IrisBase variant whose steps match the Iris120 formatter, using the MeasIrisBase,
    /// DimensionIrisBase and MeasShowDataIrisBase types.
    /// </summary>
    public static class ConverterMeasureIrisBase
    {
        /* Перевод измерений в основные единицы измерения относительно присланного значения */
        public static float calc_auto_params(float val, out int dp, out DimensionIrisBase k)
        {
            // For example, 3,300,000 becomes 3.3 with K_MEGA and 6,300 becomes 6.3 with K_KILO.
            if (Math.Abs(val) >= 1000 * 1000)
            {
                val = val / (1000 * 1000);
                k = DimensionIrisBase.K_MEGA;
            }
            else if (Math.Abs(val) >= 1000)
            {
                val = val / 1000;
                k = DimensionIrisBase.K_KILO;
            }
            else
            {
                k = DimensionIrisBase.K_ONE;
            }


            // Same decimal table as the other formatters, so 6.3 shows as "6.300" and 63 as
            // "63.00".
            if (0 <= val && val < 10)
            {
                dp = 3;
            }
            else if ((10 <= val && val < 100) || (-10 < val && val < 0))
            {
                dp = 2;
            }
            else if ((100 <= val && val < 1000) || (-100 < val && val <= -10))
            {
                dp = 1;
            }
            else
            {
                dp = 0;
            }

            return val;
        }

        public static string get_meas_params(MeasIrisBase measId, float val, bool isAuto = true, bool isKilo = false, bool isMega = false, int ustU2n = 0, int ustDp = 0)
        {
            float showVal = val;
            MeasShowDataIrisBase showData = new MeasShowDataIrisBase();
            switch (measId)
            {
                case MeasIrisBase.IRIS_BASE_ID_MEASURE_ia_av:
                case MeasIrisBase.IRIS_BASE_ID_MEASURE_ic_av:
                    showData.dp = 3;
                    break;
                case MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av:
                case MeasIrisBase.IRIS_BASE_ID_MEASURE_ubc_av:
                    if (ustU2n == 1)
                    {
                        showData.dp = 2;
                    }
                    else
                    {
                        showData.dp = 1;
                    }
                    break;
                case MeasIrisBase.IRIS_BASE_ID_MEASURE_3u0_av:
                    showData.dp = 1;
                    break;
                case MeasIrisBase.IRIS_BASE_ID_MEASURE_f_av:
                    showData.dp = 2;
                    break;
                case MeasIrisBase.IRIS_BASE_ID_MEASURE_cosFi_av:
                    showData.dp = 3;
                    break;
            }

            // Automatic mode ignores the flags, and its decimals come only from calc_auto_params.
            if (isAuto)
            {
                /* Автоматическое определение */
                showData.val = calc_auto_params(showVal, out showData.dp, out showData.k);
            }
            else
            {
                /* Точность и размерность задается. Но если размерность относится к току -> ток в основных единицах, напряжение -> в кВ */
                showData.val = showVal;
                showData.dp = ustDp;
                showData.k = DimensionIrisBase.K_ONE;


                if (isMega)
                {
                    // Voltages are forced to mega, while any other id is scaled automatically and
                    // then given ustDp decimals.
                    switch (measId)
                    {
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av:
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_ubc_av:
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_3u0_av:
                            showData.k = DimensionIrisBase.K_MEGA;
                            showData.val = showData.val / (1000 * 1000);
                            break;
                        default:
                            showData.val = calc_auto_params(showVal, out showData.dp, out showData.k);
                            showData.dp = ustDp;    // Принудительно выставляем пользовательское количество знаков после запятой
                            break;
                    }

                }
                else if (isKilo)
                {
                    /* Если в кВ */
                    switch (measId)
                    {
                        // Forced kilo divides the listed ids by 1000, and other ids pass through
                        // in base units.
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_ia_av:
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_ib_av:
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_i0_av:
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_ic_av:
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_i1_av:
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_uab_av:
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_ubc_av:
                        case MeasIrisBase.IRIS_BASE_ID_MEASURE_3u0_av:
                            showData.k = DimensionIrisBase.K_KILO;
                            showData.val = showData.val / 1000;
                            break;
                    }
                }

            }

            string formatDp = "F" + showData.dp.ToString();

            string formatUnit = "";

            if (showData.k == DimensionIrisBase.K_KILO)
            {
                formatUnit = " к";
            }


            if (showData.k == DimensionIrisBase.K_MEGA)
            {
                formatUnit = " М";
            }

            // Kilo or mega results carry two spaces before the prefix, and base-unit results end
            // with a trailing space.
            return showData.val.ToString(formatDp) + " " + formatUnit;
        }
    }

    /// <summary>
    /// IrisSopt variant with only automatic or plain manual formatting: there are no id-specific
    /// decimals and no forced kilo or mega.
    /// </summary>
    public static class ConverterMeasureIrisSopt
    {
        /* Перевод измерений в основные единицы измерения относительно присланного значения */
        public static float calc_auto_params(float val, out int dp, out DimensionIrisSopt k)
        {
            if (Math.Abs(val) >= 1000 * 1000)
            {
                val = val / (1000 * 1000);
                k = DimensionIrisSopt.K_MEGA;
            }
            else if (Math.Abs(val) >= 1000)
            {
                val = val / 1000;
                k = DimensionIrisSopt.K_KILO;
            }
            else
            {
                k = DimensionIrisSopt.K_ONE;
            }


            if (0 <= val && val < 10)
            {
                dp = 3;
            }
            else if ((10 <= val && val < 100) || (-10 < val && val < 0))
            {
                dp = 2;
            }
            else if ((100 <= val && val < 1000) || (-100 < val && val <= -10))
            {
                dp = 1;
            }
            else
            {
                dp = 0;
            }

            return val;
        }

        public static string get_meas_params(MeasIrisSopt measId, float val, bool isAuto = true, bool isKilo = false, bool isMega = false, int ustU2n = 0, int ustDp = 0)
        {
            float showVal = val;
            MeasShowDataIrisSopt showData = new MeasShowDataIrisSopt();

            // The result depends only on val, isAuto and ustDp. For example, manual mode with 1500
            // and ustDp 0 gives "1500 " in base units, while automatic mode gives "1.500  к".
            if (isAuto)
            {
                /* Автоматическое определение */
                showData.val = calc_auto_params(showVal, out showData.dp, out showData.k);
            }
            else
            {
                /* Точность и размерность задается */
                showData.val = showVal;
                showData.dp = ustDp;
                showData.k = DimensionIrisSopt.K_ONE;
            }

            string formatDp = "F" + showData.dp.ToString();

            string formatUnit = "";

            // Only K_KILO and K_MEGA from calc_auto_params add a prefix letter.
            if (showData.k == DimensionIrisSopt.K_KILO)
            {
                formatUnit = " к";
            }


            if (showData.k == DimensionIrisSopt.K_MEGA)
            {
                formatUnit = " М";
            }

            return showData.val.ToString(formatDp) + " " + formatUnit;
        }
    }

    /// <summary>
    /// Ninja variant whose prefixes run from milli to kilo instead of kilo to mega.
    /// </summary>
    public static class ConverterMeasureNinja
    {
        public static string get_meas_params(MeasNinja measId, float val, bool isAuto = true, bool isKilo = false, bool isMili = false, int ustU2n = 0, int ustDp = 0)
        {
            float showVal = val;
            MeasShowDataNinja showData = new MeasShowDataNinja();

            bool isNotMili = false;
            // i2 and u2 set isNotMili, which keeps automatic mode from ever showing them in milli.
            // Every other id, including i1, may drop to milli.
            switch (measId)
            {
                case MeasNinja.NINJA_ID_MEASURE_i2:
                case MeasNinja.NINJA_ID_MEASURE_u2:
                    /* Типы, не кратные м */
                    isNotMili = true;
                    break;
                case MeasNinja.NINJA_ID_MEASURE_i1:
                default:
                    /* Типы, кратные м */
                    break;
            }

            // For example, 0.05 for i1 becomes 50 with K_MILI and 2 decimals, giving "50.00  м".
            // The same 0.05 for u2 stays in base units as "0.050 ".
            if (isAuto)
            {
                /* Автоматическое определение */
                showData.val = calc_auto_params(showVal, out showData.dp, out showData.k, isNotMili);
            }
            else
            {
                /* Точность и размерность задается */
                showData.val = showVal;
                showData.dp = ustDp;
                showData.k = DimensionNinja.K_ONE;


                // isMili is checked before isKilo and multiplies by 1000 for any id, including i2
                // and u2, so 0.2 with ustDp 1 gives "200.0  м".
                if (isMili)
                {
                    /* Принудительное присвоение в мили */
                    showData.k = DimensionNinja.K_MILI;
                    showData.val *= 1000;
                }
                else if (isKilo)
                {
                    /* Принудительное присвоение в кило */
                    showData.k = DimensionNinja.K_KILO;
                    showData.val /= 1000;
                }
            }

            string formatDp = "F" + showData.dp.ToString();

            string formatUnit = "";

            // Only kilo and milli add a prefix; K_ONE leaves formatUnit empty.
            if (showData.k == DimensionNinja.K_KILO)
            {
                formatUnit = " к";
            }


            if (showData.k == DimensionNinja.K_MILI)
            {
                formatUnit = " м";
            }

            return showData.val.ToString(formatDp) + " " + formatUnit;
        }


        /* Перевод измерений в основные единицы измерения относительно присланного значения */
        public static float calc_auto_params(float val, out int dp, out DimensionNinja k, bool isNotMili = false)
        {
            // Kilo is checked first, so only absolute values under 1 can reach milli. For example,
            // -0.004 becomes -4 with K_MILI and then gets 2 decimals. Zero also takes this branch
            // and shows as "0.000  м".
            if (Math.Abs(val) >= 1000)
            {
                val = val / 1000;
                k = DimensionNinja.K_KILO;
            }
            else if (Math.Abs(val) < 1 && isNotMili == false)
            {
                val = val * 1000;
                k = DimensionNinja.K_MILI;
            }
            else
            {
                k = DimensionNinja.K_ONE;
            }


            // Decimals follow the same table as the other formatters, applied after the milli or
            // kilo scaling.
            if (0 <= val && val < 10)
            {
                dp = 3;
            }
            else if ((10 <= val && val < 100) || (-10 < val && val < 0))
            {
                dp = 2;
            }
            else if ((100 <= val && val < 1000) || (-100 < val && val <= -10))
            {
                dp = 1;
            }
            else
            {
                dp = 0;
            }

            return val;
        }
    }
    /// <summary>
    /// O2 variant that behaves like ConverterMeasureNinja, using the MeasO2, DimensionO2 and
    /// MeasShowDataO2 types.
    /// </summary>
    public static class ConverterMeasureO2
    {
        public static string get_meas_params(MeasO2 measId, float val, bool isAuto = true, bool isKilo = false, bool isMili = false, int ustU2n = 0, int ustDp = 0)
        {
            float showVal = val;
            MeasShowDataO2 showData = new MeasShowDataO2();

            bool isNotMili = false;
            switch (measId)
            {
                // i2 and u2 are kept out of milli in automatic mode, and every other id may use
                // it.
                case MeasO2.IRISO2_ID_MEASURE_i2:
                case MeasO2.IRISO2_ID_MEASURE_u2:
                    /* Типы, не кратные м */
                    isNotMili = true;
                    break;
                case MeasO2.IRISO2_ID_MEASURE_i1:
                default:
                    /* Типы, кратные м */
                    break;
            }

            // For example, 0.5 for i1 gives "500.0  м", while 0.5 for i2 gives "0.500 ".
            if (isAuto)
            {
                /* Автоматическое определение */
                showData.val = calc_auto_params(showVal, out showData.dp, out showData.k, isNotMili);
            }
            else
            {
                /* Точность и размерность задается */
                showData.val = showVal;
                showData.dp = ustDp;
                showData.k = DimensionO2.K_ONE;


                // Forced milli takes priority over forced kilo, and neither depends on the id.
                if (isMili)
                {
                    /* Принудительное присвоение в мили */
                    showData.k = DimensionO2.K_MILI;
                    showData.val *= 1000;
                }
                else if (isKilo)
                {
                    /* Принудительное присвоение в кило */
                    showData.k = DimensionO2.K_KILO;
                    showData.val /= 1000;
                }
            }

            string formatDp = "F" + showData.dp.ToString();

            string formatUnit = "";

            if (showData.k == DimensionO2.K_KILO)
            {
                formatUnit = " к";
            }


            if (showData.k == DimensionO2.K_MILI)
            {
                formatUnit = " м";
            }

            return showData.val.ToString(formatDp) + " " + formatUnit;
        }


        /* Перевод измерений в основные единицы измерения относительно присланного значения */
        public static float calc_auto_params(float val, out int dp, out DimensionO2 k, bool isNotMili = false)
        {
            // For example, 2500 becomes 2.5 with K_KILO, and 0.75 becomes 750 with K_MILI unless
            // isNotMili is set.
            if (Math.Abs(val) >= 1000)
            {
                val = val / 1000;
                k = DimensionO2.K_KILO;
            }
            else if (Math.Abs(val) < 1 && isNotMili == false)
            {
                val = val * 1000;
                k = DimensionO2.K_MILI;
            }
            else
            {
                k = DimensionO2.K_ONE;
            }


            if (0 <= val && val < 10)
            {
                dp = 3;
            }
            else if ((10 <= val && val < 100) || (-10 < val && val < 0))
            {
                dp = 2;
            }
            else if ((100 <= val && val < 1000) || (-100 < val && val <= -10))
            {
                dp = 1;
            }
            else
            {
                dp = 0;
            }

            return val;
        }
    }
}
