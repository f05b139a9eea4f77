/*
 * Three colors numbered 0 to 2; with no access modifier the enum is internal.
 */
namespace IRIS.ModelView.IrisNinja
{
    enum ColorIndication
    {
        CI_YELLOW =0,
        CI_GREEN,
        CI_RED
    }
}
