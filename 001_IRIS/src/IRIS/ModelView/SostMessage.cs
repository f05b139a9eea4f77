/*
 * Three outcomes numbered 0 to 2: cancel, ok and repeat, in that order.
 */
namespace IRIS.ModelView
{
    public enum SostMessage
    {
        SM_Cancel,
        SM_Ok,
        SM_Repeat,
    }
}
