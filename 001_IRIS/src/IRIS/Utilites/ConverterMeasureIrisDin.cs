/*
 * Turns a raw measurement into display text. calc_auto_params picks a decimal multiplier and a
 * digit count from the value's size. get_meas_params either uses that automatic choice or applies
 * the caller's fixed decimals and kilo/mega scaling for selected measurement ids. It then formats
 * the value with an "F" format string and appends the multiplier letter.
 */
using System;

namespace IRIS.Utilites
{
    public static class ConverterMeasureIrisDin
    {

        /// <summary>
        /// Scales by magnitude first: |val| ≥ 1e6 divides by 1e6, and ≥ 1e3 divides by 1e3. It then
        /// picks decimals from the scaled value so the text keeps about four significant digits.
        /// For example, 2500 becomes 2.5 with K_KILO and dp 3, and 123456 becomes 123.456 with dp
        /// 1.
        /// </summary>
        public static float calc_auto_params(float val, out int dp, out DimensionIrisDin k)
        {
            if (Math.Abs(val) >= 1000000)
            {
                val = val / 1000000;
                k = DimensionIrisDin.K_MEGA;
            }
            else
            {
                if (Math.Abs(val) >= 1000)
                {
                    val = val / 1000;
                    k = DimensionIrisDin.K_KILO;
                }
                else k = DimensionIrisDin.K_ONE;
            }
            // Negative ranges are shifted by one: -5 gets 2 decimals, -50 gets 1, and -500 (or
            // anything ≤ -100 after scaling) falls to 0.
            if (0 <= val && val < 10)
            {
                dp = 3;
            }
            else if (10 <= val && val < 100 || -10 < val && val < 0)
            {
                dp = 2;
            }
            else if (100 <= val && val < 1000 || -100 < val && val <= -10)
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
        /// With isAuto, magnitude and decimals come from calc_auto_params. Otherwise ustDp sets the
        /// decimals and the isMega/isKilo flags decide the multiplier, with isMega taking
        /// precedence over isKilo.
        /// </summary>
        public static string get_meas_params(MeasIrisDin measId, float val, bool isAuto = true, bool isKilo = false, bool isMega = false,
             int ustU2n = 0, int ustDp = 3)
        {
            float val_ = val;
            MeasShowDataIrisDin meas = new MeasShowDataIrisDin();
            switch (measId)
            {
                case MeasIrisDin.IRISDIN_ID_MEASURE_ia_av:
                case MeasIrisDin.IRISDIN_ID_MEASURE_ic_av:
                    meas.dp = 3;
                    break;
                case MeasIrisDin.IRISDIN_ID_MEASURE_uab_av:
                case MeasIrisDin.IRISDIN_ID_MEASURE_ubc_av:
                    if (ustU2n == 1)
                        meas.dp = 2;
                    else
                        meas.dp = 1;
                    break;
                case MeasIrisDin.IRISDIN_ID_MEASURE_3u0_av:
                    meas.dp = 1;
                    break;
                case MeasIrisDin.IRISDIN_ID_MEASURE_f_av:
                    meas.dp = 2;
                    break;
                case MeasIrisDin.IRISDIN_ID_MEASURE_cosFi_av:
                    meas.dp = 3;
                    break;
            }
            if (isAuto)
            {
                meas.val = calc_auto_params(val_, out meas.dp, out meas.k);
            }
            else
            {
                meas.val = val_;
                meas.dp = ustDp;
                meas.k = DimensionIrisDin.K_ONE;
                if (isMega)
                {
                    // Only the three current ids are divided by 1e6. Other ids under isMega are
                    // auto-scaled but keep the caller's ustDp decimals.
                    if (measId == MeasIrisDin.IRISDIN_ID_MEASURE_ia_av || measId == MeasIrisDin.IRISDIN_ID_MEASURE_ib_av ||
                        measId == MeasIrisDin.IRISDIN_ID_MEASURE_ic_av)
                    {
                        meas.k = DimensionIrisDin.K_MEGA;
                        meas.val = meas.val / 1000000;
                    }
                    else
                    {
                        meas.val = calc_auto_params(val_, out meas.dp, out meas.k);
                        meas.dp = ustDp;
                    }
                }
                else if (isKilo)
                {
                    // Under isKilo, the listed power and current ids are divided by 1000. Any
                    // other id stays unscaled with K_ONE.
                    if (measId == MeasIrisDin.IRISDIN_ID_MEASURE_Pa_av || measId == MeasIrisDin.IRISDIN_ID_MEASURE_Pr_av ||
                        measId == MeasIrisDin.IRISDIN_ID_MEASURE_Qa_av || measId == MeasIrisDin.IRISDIN_ID_MEASURE_Qr_av ||
                        measId == MeasIrisDin.IRISDIN_ID_MEASURE_Sa_av ||
                        measId == MeasIrisDin.IRISDIN_ID_MEASURE_ia_av || measId == MeasIrisDin.IRISDIN_ID_MEASURE_ib_av
                        || measId == MeasIrisDin.IRISDIN_ID_MEASURE_ic_av
                        )
                    {
                        meas.k = DimensionIrisDin.K_KILO;
                        meas.val = meas.val / 1000;
                    }
                }

            }
            string dpstr = "F" + meas.dp.ToString();
            string kstr = "";
            if (meas.k == DimensionIrisDin.K_KILO)
                kstr = " к";
            if (meas.k == DimensionIrisDin.K_MEGA)
                kstr = " М";

            // A space is always appended before the prefix, so 2.5 with dp 3 and K_KILO gives
            // "2.500  к", and K_ONE leaves a trailing space. The decimal separator follows the
            // current culture.
            return meas.val.ToString(dpstr) + " " + kstr;

        }

    }
}
