/*
 * Same six members, 0 to 5, as the IrisNinja enum, yet a separate type.
 */
namespace IRIS.ModelView.IrisO2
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
