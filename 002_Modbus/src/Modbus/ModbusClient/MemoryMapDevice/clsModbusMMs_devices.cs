/*
 * Plain data holders for ADC channel calibration and readings. Garmonica pairs two floats, and
 * RangeCalibrSetting holds a LeftGran boundary with KoefK and KoefB. AdcChanelsSettings and
 * AdcChanelsData each carry a 20-slot Garmonica array beside their scalar fields. No type here has
 * behavior beyond constructors that copy arguments into properties.
 */
namespace Modbus.ModbusClient.MemoryMapDevice
{
    public class Garmonica
    {
        public float curVal { get; set; }
        public float ugol { get; set; }

        public Garmonica()
        {
        }
        public Garmonica(float curVal, float ugol)
        {
            this.curVal = curVal;
            this.ugol = ugol;
        }
    }
    public class RangeCalibrSetting
    {
        public RangeCalibrSetting()
        {
        }
        public RangeCalibrSetting(float leftGran, float koefK, float koefB)
        {
            LeftGran = leftGran;
            KoefK = koefK;
            KoefB = koefB;
        }

        public float LeftGran { get; set; }
        public float KoefK { get; set; }
        public float KoefB { get; set; }
    }

    public class AdcChanelsSettings
    {
        public float OffsetAdc { get; set; }
        public float Ku1 { get; set; }

        public float OffsetAdcT { get; set; }
        public float KuT { get; set; }

        public float Ku2_20 { get; set; }

        /// <summary>
        /// Allocated with 20 slots, all null; nothing in this class fills them.
        /// </summary>
        public Garmonica[] garmonicas = new Garmonica[20];

        public RangeCalibrSetting[] Ranges;

        /// <summary>
        /// Ranges gets CountRanges entries, each a new RangeCalibrSetting with zero fields; a
        /// CountRanges of 0 gives an empty array.
        /// </summary>
        public AdcChanelsSettings(int CountRanges = 20)
        {
            Ranges = new RangeCalibrSetting[CountRanges];
            OffsetAdc = 0;
            Ku1 = 0;
            Ku2_20 = 0;
            for (int i = 0; i < Ranges.Length; i++)
            {
                Ranges[i] = new RangeCalibrSetting();
            }
        }
        /// <summary>
        /// Unlike the other constructor, the Ranges entries stay null here, and OffsetAdcT and KuT
        /// keep their default of 0.
        /// </summary>
        public AdcChanelsSettings(float offsetAdc, float ku1, float ku2_20, int CountRanges = 20)
        {
            Ranges = new RangeCalibrSetting[CountRanges];
            OffsetAdc = offsetAdc;
            Ku1 = ku1;
            Ku2_20 = ku2_20;
        }
    }

    public class AdcChanelsData
    {
        public float constVal { get; set; }
        public float AdcMinVal { get; set; }
        public float AdcMaxVal { get; set; }

        public Garmonica[] garmonicas = new Garmonica[20];

        public AdcChanelsData()
        {
        }
        public AdcChanelsData(float constVal, Garmonica[] garmonicas, float adcMinVal, float adcMaxVal)
        {
            this.constVal = constVal;
            // Stores the caller's array reference in place of the 20-slot default, so later
            // changes the caller makes to that array show through here.
            this.garmonicas = garmonicas;
            AdcMinVal = adcMinVal;
            AdcMaxVal = adcMaxVal;
        }
    }
}
