/*
 * Same three colors, 0 to 2, as the IrisNinja enum, but a distinct internal type.
 */
namespace IRIS.ModelView.IrisO2
{
    enum ColorIndication
    {
        CI_YELLOW =0,
        CI_GREEN,
        CI_RED
    }
}
