/*
 * Holds up to ten vectors for a polar plot as parallel arrays of lengths and angles.
 */
namespace IRIS.Model
{
    public class PolarPlotModel
    {
        public const int VECTOR_COUNT = 10;

        public float[] dataLength = new float[VECTOR_COUNT];
        public float[] dataAngle = new float[VECTOR_COUNT];

        public PolarPlotModel()
        {
        }

        /// <summary>
        /// Reads dataPhase as length, angle pairs into slots from 0 upward, so six values fill
        /// three vectors. An odd last value is ignored, and input beyond ten pairs is dropped.
        /// Unfilled slots, and null input, leave earlier values in place.
        /// </summary>
        public void SetVectors(float[] dataPhase)
        {
            int i;
            int v = 0;
            if (dataPhase != null)
            {
                for (i = 0; i < dataPhase.Length - 1; i += 2)
                {
                    dataLength[v] = dataPhase[i];
                    dataAngle[v] = dataPhase[i + 1];
                    if (v < VECTOR_COUNT - 1)
                    {
                        v++;
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }
    }
}
