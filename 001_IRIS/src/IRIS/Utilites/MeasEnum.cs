/*
 * Measurement index enums, one per device family, where each member's value is its position
 * counting from 0. Meas, MeasIris120 and MeasIrisBase share one 28-entry layout from 0 to 27.
 * MeasIrisDin drops the i0 and i1 entries and adds five at the end, for 31 in all. MeasNinja and
 * MeasO2 hold the same five entries in the same order, and MeasIrisSopt ends with a COUNT member.
 * Inserting or reordering a member shifts every later value.
 */
namespace IRIS.Utilites
{
    //*************************************
    // Измерения
    public enum Meas
    {
        /// <summary>
        /// There are eight entries, 0 to 7, so the p block that follows starts at 8.
        /// </summary>
        IVA_ID_MEASURE_ia_av = 0,
        IVA_ID_MEASURE_ib_av,
        IVA_ID_MEASURE_ic_av,
        IVA_ID_MEASURE_i0_av,
        IVA_ID_MEASURE_i1_av,
        IVA_ID_MEASURE_3u0_av,
        IVA_ID_MEASURE_uab_av,
        IVA_ID_MEASURE_ubc_av,

        IVA_ID_MEASURE_p,
        IVA_ID_MEASURE_q,
        IVA_ID_MEASURE_s,
        IVA_ID_MEASURE_p_av,
        IVA_ID_MEASURE_q_av,
        IVA_ID_MEASURE_s_av,
        // Расчетные поля -  Скалярные значения
        IVA_ID_MEASURE_Ia_av,
        /// <summary>
        /// With Ia_av at 14 this member is 15, and the block runs up to Ubc_av at 18.
        /// </summary>
        IVA_ID_MEASURE_Ic_av,
        IVA_ID_MEASURE_3U0_av,
        IVA_ID_MEASURE_Uab_av,
        IVA_ID_MEASURE_Ubc_av,
        // Расчетные поля -  Среднеквадратичные значения
        IVA_ID_MEASURE_f_av,
        /// <summary>
        /// Since f_av above is 19, P is 20, and cosFi_av closes the enum at 27.
        /// </summary>
        IVA_ID_MEASURE_P,
        IVA_ID_MEASURE_Q,
        IVA_ID_MEASURE_S,
        IVA_ID_MEASURE_cosFi,
        IVA_ID_MEASURE_P_av,
        IVA_ID_MEASURE_Q_av,
        IVA_ID_MEASURE_S_av,
        IVA_ID_MEASURE_cosFi_av,
    }
    /// <summary>
    /// Five entries, 0 to 4, numbered like MeasO2, yet a separate type that needs a cast to
    /// convert.
    /// </summary>
    public enum MeasNinja
    {
        NINJA_ID_MEASURE_i1 = 0,
        NINJA_ID_MEASURE_i2,
        NINJA_ID_MEASURE_u1,
        NINJA_ID_MEASURE_u2,
        NINJA_ID_MEASURE_f,
    }
    public enum MeasO2
    {
        IRISO2_ID_MEASURE_i1 = 0,
        IRISO2_ID_MEASURE_i2,
        IRISO2_ID_MEASURE_u1,
        IRISO2_ID_MEASURE_u2,
        IRISO2_ID_MEASURE_f,
    }

    /// <summary>
    /// Same member order and indices as Meas, 0 to 27.
    /// </summary>
    public enum MeasIris120
    {
        IRIS120_ID_MEASURE_ia_av = 0,
        IRIS120_ID_MEASURE_ib_av,
        IRIS120_ID_MEASURE_ic_av,
        IRIS120_ID_MEASURE_i0_av,
        IRIS120_ID_MEASURE_i1_av,
        IRIS120_ID_MEASURE_3u0_av,
        IRIS120_ID_MEASURE_uab_av,
        IRIS120_ID_MEASURE_ubc_av,

        IRIS120_ID_MEASURE_p,
        IRIS120_ID_MEASURE_q,
        IRIS120_ID_MEASURE_s,
        IRIS120_ID_MEASURE_p_av,
        IRIS120_ID_MEASURE_q_av,
        IRIS120_ID_MEASURE_s_av,
        // Расчетные поля -  Скалярные значения
        IRIS120_ID_MEASURE_Ia_av,
        IRIS120_ID_MEASURE_Ic_av,
        IRIS120_ID_MEASURE_3U0_av,
        IRIS120_ID_MEASURE_Uab_av,
        IRIS120_ID_MEASURE_Ubc_av,
        // Расчетные поля -  Среднеквадратичные значения
        IRIS120_ID_MEASURE_f_av,
        IRIS120_ID_MEASURE_P,
        IRIS120_ID_MEASURE_Q,
        IRIS120_ID_MEASURE_S,
        IRIS120_ID_MEASURE_cosFi,
        IRIS120_ID_MEASURE_P_av,
        IRIS120_ID_MEASURE_Q_av,
        IRIS120_ID_MEASURE_S_av,
        IRIS120_ID_MEASURE_cosFi_av,
    }

    /// <summary>
    /// This has the same layout as Meas, so IRIS_BASE_ID_MEASURE_P and IVA_ID_MEASURE_P are both
    /// 20.
    /// </summary>
    public enum MeasIrisBase
    {
        IRIS_BASE_ID_MEASURE_ia_av = 0,
        IRIS_BASE_ID_MEASURE_ib_av,
        IRIS_BASE_ID_MEASURE_ic_av,
        IRIS_BASE_ID_MEASURE_i0_av,
        IRIS_BASE_ID_MEASURE_i1_av,
        IRIS_BASE_ID_MEASURE_3u0_av,
        IRIS_BASE_ID_MEASURE_uab_av,
        IRIS_BASE_ID_MEASURE_ubc_av,

        IRIS_BASE_ID_MEASURE_p,
        IRIS_BASE_ID_MEASURE_q,
        IRIS_BASE_ID_MEASURE_s,
        IRIS_BASE_ID_MEASURE_p_av,
        IRIS_BASE_ID_MEASURE_q_av,
        IRIS_BASE_ID_MEASURE_s_av,
        // Расчетные поля -  Скалярные значения
        IRIS_BASE_ID_MEASURE_Ia_av,
        IRIS_BASE_ID_MEASURE_Ic_av,
        IRIS_BASE_ID_MEASURE_3U0_av,
        IRIS_BASE_ID_MEASURE_Uab_av,
        IRIS_BASE_ID_MEASURE_Ubc_av,
        // Расчетные поля -  Среднеквадратичные значения
        IRIS_BASE_ID_MEASURE_f_av,
        IRIS_BASE_ID_MEASURE_P,
        IRIS_BASE_ID_MEASURE_Q,
        IRIS_BASE_ID_MEASURE_S,
        IRIS_BASE_ID_MEASURE_cosFi,
        IRIS_BASE_ID_MEASURE_P_av,
        IRIS_BASE_ID_MEASURE_Q_av,
        IRIS_BASE_ID_MEASURE_S_av,
        IRIS_BASE_ID_MEASURE_cosFi_av,
    }

    /// <summary>
    /// Without i0 and i1, every shared name from 3u0_av on sits 2 below its Meas value: 3u0_av is 3
    /// instead of 5, p is 6 instead of 8, and cosFi_av is 25 instead of 27.
    /// </summary>
    public enum MeasIrisDin
    {
        IRISDIN_ID_MEASURE_ia_av = 0,
        IRISDIN_ID_MEASURE_ib_av,
        IRISDIN_ID_MEASURE_ic_av,
        IRISDIN_ID_MEASURE_3u0_av,
        IRISDIN_ID_MEASURE_uab_av,
        IRISDIN_ID_MEASURE_ubc_av,

        IRISDIN_ID_MEASURE_p,
        IRISDIN_ID_MEASURE_q,
        IRISDIN_ID_MEASURE_s,
        IRISDIN_ID_MEASURE_p_av,
        IRISDIN_ID_MEASURE_q_av,
        IRISDIN_ID_MEASURE_s_av,
        // Расчетные поля -  Скалярные значения
        IRISDIN_ID_MEASURE_Ia_av,
        IRISDIN_ID_MEASURE_Ic_av,
        IRISDIN_ID_MEASURE_3U0_av,
        IRISDIN_ID_MEASURE_Uab_av,
        IRISDIN_ID_MEASURE_Ubc_av,
        // Расчетные поля -  Среднеквадратичные значения
        IRISDIN_ID_MEASURE_f_av,
        IRISDIN_ID_MEASURE_P,
        IRISDIN_ID_MEASURE_Q,
        IRISDIN_ID_MEASURE_S,
        IRISDIN_ID_MEASURE_cosFi,
        IRISDIN_ID_MEASURE_P_av,
        IRISDIN_ID_MEASURE_Q_av,
        IRISDIN_ID_MEASURE_S_av,
        IRISDIN_ID_MEASURE_cosFi_av,
        /// <summary>
        /// The five entries found only in this enum take the values 26 to 30.
        /// </summary>
        IRISDIN_ID_MEASURE_Pa_av,
        IRISDIN_ID_MEASURE_Pr_av,
        IRISDIN_ID_MEASURE_Qa_av,
        IRISDIN_ID_MEASURE_Qr_av,
        IRISDIN_ID_MEASURE_Sa_av,
    }

    /// <summary>
    /// Fourteen measures, numbered 0 to 13.
    /// </summary>
    public enum MeasIrisSopt
    {
        ISOPT_ID_MEASURE_ud1_av = 0,
        ISOPT_ID_MEASURE_ud2_av,
        ISOPT_ID_MEASURE_ud3_av,
        ISOPT_ID_MEASURE_U1_av,
        ISOPT_ID_MEASURE_U2_av,
        ISOPT_ID_MEASURE_Ug0_av,
        ISOPT_ID_MEASURE_Uab_av,
        ISOPT_ID_MEASURE_U1g_av,
        ISOPT_ID_MEASURE_U2g_av,
        ISOPT_ID_MEASURE_Uabasym_av,
        ISOPT_ID_MEASURE_Uabskew_av,
        ISOPT_ID_MEASURE_kpUab_av,
        ISOPT_ID_MEASURE_Uabasym_abs_av,
        ISOPT_ID_MEASURE_Uabskew_abs_av,
        /// <summary>
        /// Equals 14, the number of entries declared before it.
        /// </summary>
        ISOPT_ID_MEASURE_COUNT,
    }
}
