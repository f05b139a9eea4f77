/*
 * Turns a measured float into text with a fixed number of decimals and a kilo or mega prefix.
 * calc_auto_params divides by 1000 or 1,000,000 depending on the magnitude and then picks the
 * decimals from the scaled value. get_meas_params either uses that automatic choice or applies the
 * caller's decimals and a forced scaling that depends on the measurement id. It then formats the
 * value with an "F" format string.
 */
using System;
using IRIS.Model;

namespace IRIS.Utilites
{
    public static class ConverterMeasure
    {
        
        /* Перевод измерений в основные единицы измерения относительно присланного значения */
        public static float calc_auto_params(float val, out int dp, out Dimension k)
        {
            // The magnitude picks the prefix. For example, 2,500,000 becomes 2.5 with K_MEGA,
            // 2,500 becomes 2.5 with K_KILO, and anything under 1000 in absolute value stays
            // K_ONE.
            if (Math.Abs(val) >= 1000 * 1000)
            {
                val = val / (1000 * 1000);
                k = Dimension.K_MEGA;
            }
            else if (Math.Abs(val) >= 1000)
            {
                val = val / 1000;
                k = Dimension.K_KILO;
            }
            else 
            {
                k = Dimension.K_ONE;
            }
            

            // Decimals are chosen from the scaled value: 2.5 gives 3 ("2.500"), 25 gives 2 and 250
            // gives 1. Negative values get one decimal fewer, so -2.5 gives 2, -25 gives 1, and
            // -100 through -999 fall through to 0.
            if (0 <= val && val < 10)
            {
                dp = 3;
            }
            else if ((10 <= val && val < 100) || (-10 < val && val < 0))
            {
                dp = 2;
            }
            else if ( (100 <= val && val < 1000) || (-100 < val && val <= -10) )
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
        /// With isAuto at its default of true, the output depends only on val. When isAuto is
        /// false, ustDp sets the decimals and isMega is checked before isKilo.
        /// </summary>
        public static string get_meas_params(Meas measId, float val,  bool isAuto = true, bool isKilo = false, bool isMega = false, int ustU2n = 0, int ustDp = 0)  
        {
            float showVal = val;
            MeasShowData showData = new MeasShowData();
            switch(measId)
            {
                case Meas.IVA_ID_MEASURE_ia_av:
                case Meas.IVA_ID_MEASURE_ic_av:
                    showData.dp = 3;
                    break;
                case Meas.IVA_ID_MEASURE_uab_av:
                case Meas.IVA_ID_MEASURE_ubc_av:
                    if (ustU2n == 1)
                    {
                        showData.dp = 2;
                    }
                    else
                    {
                        showData.dp = 1;
                    }
                    break;
                case Meas.IVA_ID_MEASURE_3u0_av:
                    showData.dp = 1;
                    break;
                case Meas.IVA_ID_MEASURE_f_av:
                    showData.dp = 2;
                    break;
                case Meas.IVA_ID_MEASURE_cosFi_av:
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
                // Manual mode starts in base units, and only the isMega or isKilo branches below
                // change k.
                showData.dp = ustDp;
                showData.k = Dimension.K_ONE;


                if (isMega)
                {
                    // Only the three voltage ids get a fixed division by 1,000,000. Any other id
                    // is scaled automatically but keeps ustDp, so 2500 with ustDp 1 gives "2.5"
                    // with K_KILO.
                    switch (measId)
                    {
                        case Meas.IVA_ID_MEASURE_uab_av:
                        case Meas.IVA_ID_MEASURE_ubc_av:
                        case Meas.IVA_ID_MEASURE_3u0_av:
                            showData.k = Dimension.K_MEGA;
                            showData.val = showData.val / (1000*1000);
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
                        // These current and voltage ids are divided by 1000 even when small, for
                        // example 11000 with ustDp 2 gives "11.00" with K_KILO. Any other id stays
                        // in base units.
                        case Meas.IVA_ID_MEASURE_ia_av:
                        case Meas.IVA_ID_MEASURE_ib_av:
                        case Meas.IVA_ID_MEASURE_i0_av:
                        case Meas.IVA_ID_MEASURE_ic_av:
                        case Meas.IVA_ID_MEASURE_i1_av:
                        case Meas.IVA_ID_MEASURE_uab_av:
                        case Meas.IVA_ID_MEASURE_ubc_av:
                        case Meas.IVA_ID_MEASURE_3u0_av:
                            showData.k = Dimension.K_KILO;
                            showData.val = showData.val / 1000;
                            break;
                    }
                }

            }
            
            // Fixed-point format rounded to dp decimals, using the current culture's decimal
            // separator.
            string formatDp = "F" + showData.dp.ToString();

            string formatUnit = "";

            if (showData.k == Dimension.K_KILO)
            {
                formatUnit = " к";
            }


            if (showData.k == Dimension.K_MEGA)
            {
                formatUnit = " М";
            }

            // formatUnit already begins with a space, so a kilo result reads "2.500  к" with two
            // spaces, and a base-unit result ends with one trailing space.
            return showData.val.ToString(formatDp) + " " + formatUnit;
        }
    }
}
