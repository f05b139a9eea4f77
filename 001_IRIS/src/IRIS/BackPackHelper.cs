/*
 * Maps a backpack type code to how many digital inputs, digital outputs and analog outputs it
 * carries, and builds diagnostic channel names from a device kind and a channel index. The count
 * methods are separate switch lookups, so one code can add channels of several kinds: type 5 gives
 * 14 DI, 3 DO and 3 AO. For IrisDin, the name builders split the index into a block number and a
 * position within the block, using the per-block constants below. Device kinds a builder does not
 * handle make it throw instead of returning a name.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using IRIS;
using TortaNex;
using OxyPlot;
using OxyPlot.Series;

namespace IRIS
{
    public class BackPackHelper
    {
        /// <summary>
        /// Types 2 and 3 give 8 digital inputs and types 4 and 5 give 14. Any other value,
        /// including 0 or a negative code, gives 0.
        /// </summary>
        public static int GetCountDi(int BackPackType)
        {
            switch (BackPackType)
            {
                case 2:
                case 3:
                    return 8;
                case 4:
                case 5:
                    return 14;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only types 2 and 5 carry digital outputs, 3 each. Types 3 and 4 add inputs without
        /// outputs.
        /// </summary>
        public static int GetCountDo(int BackPackType)
        {
            switch (BackPackType)
            {
                case 2:
                case 5:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Types 3 and 5 give 3 analog outputs and every other code gives 0. Type 2 therefore has
        /// digital outputs but no analog ones.
        /// </summary>
        public static int GetCountAo(int BackPackType)
        {
            switch (BackPackType)
            {
                case 3:
                case 5:
                    return 3;
                default:
                    return 0;
            }
        }

        #region Diagnostic

        /// <summary>
        /// Of these limits, the name builders below read only the four IrisDin per-block counts.
        /// </summary>
        public const int IRIS120_MAX_AOUT_COUNT = 3;
        public const int IRISO_MAX_AOUT_COUNT = 3;
        public const int IRIS120_MAX_DIN_COUNT = 15;
        public const int IRIS120_MAX_DOUT_COUNT = 4;
        public const int IRIS120_INTERNAL_DIN_COUNT = 1;

        public const int ISOPT_MAX_AOUT_COUNT = 3;
        public const int ISOPT_MAX_DIN_COUNT = 15;
        public const int ISOPT_MAX_DOUT_COUNT = 4;
        public const int ISOPT_INTERNAL_DIN_COUNT = 1;

        public const int IRISDIN_DOUT_COUNT_IN_ONE_BLOCK = 4;
        public const int IRISDIN_DIN_COUNT_IN_ONE_BLOCK = 8;
        public const int IRISDIN_MAX_EXT_BACKPACK_COUNT = 2;
        public const int IRISDIN_MAX_AIAO_BACKPACK_COUNT = 2;
        public const int IRISDIN_MAX_EXT_DIN_COUNT = 16;
        public const int IRISDIN_MAX_EXT_DOUT_COUNT = 8;

        public const int IRISDIN_MAX_DIN_COUNT = 200;
        public const int IRISDIN_MAX_DOUT_COUNT = 100;

        public const int IRISDIN_AIN_COUNT_IN_ONE_BLOCK = 4;
        public const int IRISDIN_AOUT_COUNT_IN_ONE_BLOCK = 4;
        public const int IRISDIN_MAX_AIN_COUNT = 8;
        public const int IRISDIN_MAX_AOUT_COUNT = 8;
        public const int IRISDIN_MAX_AOUT_IND_MEAS = 16;


        /// <summary>
        /// For Iris120 and IrisSopt, index 0 gives plain "DI" and any other index is appended as it
        /// is, so 3 gives "DI3". For IrisDin the index is split into blocks of 8: index 10 gives
        /// block 10/8+1 = 2 and position 10%8+1 = 3, so "DIDO2_DI3".
        /// </summary>
        public static string GetDiBaseName(DevicesIris devType, uint idx)
        {
            string name = "";
            switch (devType)
            {
                case DevicesIris.Iris120:
                case DevicesIris.IrisSopt:
                    name = "DI" + ((idx > 0) ? idx.ToString() : "");
                    break;

                case DevicesIris.IrisDin:
                    name = "DIDO" + ((idx / IRISDIN_DIN_COUNT_IN_ONE_BLOCK) + 1).ToString() +
                               "_DI" + ((idx % IRISDIN_DIN_COUNT_IN_ONE_BLOCK) + 1).ToString();
                    break;
                default:
                    throw new Exception("Not supported!");

            }
            return name;
        }

        /// <summary>
        /// Uses the same scheme as the input names, but IrisDin blocks hold 4 outputs. Index 5
        /// gives 5/4+1 = 2 and 5%4+1 = 2, so "DIDO2_DO2", while input index 5 would still fall in
        /// DIDO1.
        /// </summary>
        public static string GetDoBaseName(DevicesIris devType, uint idx)
        {
            string name = "";
            switch (devType)
            {
                case DevicesIris.Iris120:
                case DevicesIris.IrisSopt:
                    name = "DO" + ((idx > 0) ? idx.ToString() : "");
                    break;

                case DevicesIris.IrisDin:
                    name = "DIDO" + ((idx / IRISDIN_DOUT_COUNT_IN_ONE_BLOCK) + 1).ToString() +
                               "_DO" + ((idx % IRISDIN_DOUT_COUNT_IN_ONE_BLOCK) + 1).ToString();
                    break;
                default:
                    throw new Exception("Not supported!");

            }
            return name;
        }

        /// <summary>
        /// The initial "AI" name is only kept for IrisDin, where it is overwritten. Blocks hold 4
        /// inputs, so index 6 gives "AIAO2_AI3".
        /// </summary>
        public static string GetAiBaseName(DevicesIris devType, uint idx)
        {
            string name = "AI" + idx.ToString();
            if (devType == DevicesIris.IrisDin)
            {
                name = "AIAO" + ((idx / IRISDIN_AIN_COUNT_IN_ONE_BLOCK) + 1).ToString() +
                            "_AI" + ((idx % IRISDIN_AIN_COUNT_IN_ONE_BLOCK) + 1).ToString();
            }
            else
                throw new Exception("Not supported!");

            return name;
        }

        /// <summary>
        /// Any device other than IrisDin throws. Index 3 stays in the first block of 4, so it gives
        /// "AIAO1_AO4".
        /// </summary>
        public static string GetAoBaseName(DevicesIris devType, uint idx)
        {
            string name = "AO" + idx.ToString();
            if (devType == DevicesIris.IrisDin)
            {
                name = "AIAO" + ((idx / IRISDIN_AOUT_COUNT_IN_ONE_BLOCK) + 1).ToString() +
                            "_AO" + ((idx % IRISDIN_AOUT_COUNT_IN_ONE_BLOCK) + 1).ToString();
            }
            else
                throw new Exception("Not supported!");

            return name;
        }
        #endregion Diagnostic
    }
}
