/*
 * Six members numbered 0 to 5 in declared order.
 */
namespace IRIS.ModelView.IrisNinja
{
    public enum SostUstIn
    {
        SUI_U1 = 0,
        SUI_U2,
        SUI_I1,
        SUI_I2,
        SUI_COMB1,
        SUI_COMB2,
    }
}
