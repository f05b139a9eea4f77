/*
 * Display records for one measured value, one struct per device family: a float val, an int dp,
 * the family's own dimension enum k, and two flags. Only the type of k differs between them, which
 * ties each value to the matching scale enum. As structs they are copied on assignment, and their
 * default gives 0, false and K_ONE, because every dimension enum numbers K_ONE as 0.
 */
using System;

namespace IRIS.Utilites
{
    public struct MeasShowData
    {
        public float val;
        public int dp;
        public Dimension k;
        public Boolean isAdcHi;
        public bool isNotValid;
    }

    public struct MeasShowDataIris120
    {
        public float val;
        public int dp;
        public DimensionIris120 k;
        public Boolean isAdcHi;
        public bool isNotValid;
    }

    public struct MeasShowDataIrisBase
    {
        public float val;
        public int dp;
        public DimensionIrisBase k;
        public Boolean isAdcHi;
        public bool isNotValid;
    }

    public struct MeasShowDataIrisDin
    {
        public float val;
        public int dp;
        public DimensionIrisDin k;
        public Boolean isAdcHi;
        public bool isNotValid;
    }

    public struct MeasShowDataIrisSopt
    {
        public float val;
        public int dp;
        public DimensionIrisSopt k;
        public Boolean isAdcHi;
        public bool isNotValid;
    }

    public struct MeasShowDataNinja
    {
        public float val;
        public int dp;
        public DimensionNinja k;
        public Boolean isAdcHi;
        public bool isNotValid;
    }
    public struct MeasShowDataO2
    {
        public float val;
        public int dp;
        public DimensionO2 k;
        public Boolean isAdcHi;
        public bool isNotValid;
    }
}
