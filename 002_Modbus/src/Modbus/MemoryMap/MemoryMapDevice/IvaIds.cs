namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// IRIS-MI measurements: the index of each value in the float arrays of GetAOSPrimary and
        /// GetAOSSecondary. The indices are those the DO and oscillogram screens read (currents 17-20,
        /// voltages 21-27, 3I0 28, P/Q/S/cos 39-42, I2 56, U2 57); the frequency has none there and takes 43.
        /// The oscillogram screen names the same values in its own words (IA1Cur ...).
        /// </summary>
        public enum IdReadSign
        {
            IdMeasure_Ia_sec_av = 17, IA1Cur = 17,
            IdMeasure_Ib_sec_av = 18, IB1Cur = 18,
            IdMeasure_Ib_calc_sec_av = 19,
            IdMeasure_Ic_sec_av = 20, IC1Cur = 20,
            IdMeasure_Uan_sec_av = 21, UA1Cur = 21,
            IdMeasure_Ubn_sec_av = 22, UB1Cur = 22,
            IdMeasure_Ucn_sec_av = 23, UC1Cur = 23,
            IdMeasure_Uab_sec_av = 24, UAB1Cur = 24,
            IdMeasure_Ubc_sec_av = 25, UBC1Cur = 25,
            IdMeasure_Uca_sec_av = 26,
            IdMeasure_3U0_av = 27, U01Cur = 27,
            IdMeasure_3I0_av = 28, I01Cur = 28,
            IdMeasure_P_av = 39, Pin = 39,
            IdMeasure_Q_av = 40, Qin = 40,
            IdMeasure_S_av = 41, Sin = 41,
            IdMeasure_Cos_av = 42, COSFi = 42,
            IdMeasure_Freq_av = 43,
            IdMeasure_I2_av = 56, I21Cur = 56,
            IdMeasure_U2_av = 57, U21Cur = 57,
        }

        /// <summary>
        /// IRIS-MI start elements (PO): the bit of each one in the PO flags settings (66 for DO, 32
        /// for oscillograms) and in GetPO/GetPOOsc. The bits are those the DO screen gives its
        /// elements (Imax 0 ... U2max 7, dImax 8, Pmax 9 ... Smin 14, |COSmin| 15, dI2max 16,
        /// d3I0max 17, dUmax 18); the settings load, the DO screen and the oscillogram screen name
        /// the same bits in their own words.
        /// </summary>
        public enum IdPo
        {
            idI = 0, ІА_1 = 0, ImaxOcs = 0,
            idIa = 1, ІB_2 = 1, IminOsc = 1,
            idIb = 2, І0_3I0 = 2, I0Ocs = 2,
            idIc = 3, U1_3 = 3, UmaxOcs = 3,
            idIn = 4, Ul2_4 = 4, UminOcs = 4,
            idU = 5, U0_3U0 = 5, U0Ocs = 5,
            idUa = 6, I2_4I2 = 6, I2Ocs = 6,
            idUb = 7, U2_5U2 = 7, U2Ocs = 7,
            idF_K_out = 8, Poddv_blokir_po_du = 8, dImaxOcs = 8,
            idUc = 9, Pmax = 9, PMAXOsc = 9,
            idUn = 10, Pmin = 10, PMINOsc = 10,
            idU0 = 11, Qmax = 11, QMAXOsc = 11,
            idF = 12, Qmin = 12, QMINOsc = 12,
            idU2 = 13, Smax = 13, SMAXOsc = 13,
            idP3U = 14, Smin = 14, SMINOsc = 14,
            idK_dem8 = 15, Pocos_for_cosmin = 15, I1max_povt_znach_tok_obr_posl = 15, COSosd = 15,
            idK_dem15 = 16, dI2Ocs = 16,
            idK_dem30 = 17, d3I0Ocs = 17,
            idK_dem60 = 18, I0max_avar = 18, dUOcs = 18,
            // The IRIS-96 view models name the same bits in their words (M4, M5, the settings load).
            PO_PO_IMAX = 0, PO_PO_IMIN, PO_PO_3I0MAX, PO_PO_UMAX, PO_PO_UMIN, PO_PO_3UOMAX, PO_PO_I2MAX, PO_PO_U2MAX,
            PO_PO_DI_IMAX, PO_PO_PMAX, PO_PO_PMIN, PO_PO_QMAX, PO_PO_QMIN, PO_PO_SMAX, PO_PO_SMIN, PO_PO_COSm,
            PO_PO_DI_I2MAX, PO_PO_DI_3I0MAX, PO_PO_Relay7,
            Io_max = 0, Io_min, I0_max, Uo_max, Uo_min, U0_max, I2_max, U2_max,
            P_max = 9, P_min, Q_max, Q_min, S_max, S_min, CosFi_min,
            Ia_b = 0, Ia_m, Ib_b, Ua_b, Ua_m, Ub_b, Ic_b, Uc_b, Ii_b, F_b, F_m, Cosfi_m, Ib_m, Ic_m, Ub_m, Uc_m, Ati,
            Атн, Ат, Расч_ТН,
        }

        /// <summary>An IRIS-MI setting id (the index of IvaUst), as a type of its own.</summary>
        public enum IvaIdUst
        {
        }
    }
}
