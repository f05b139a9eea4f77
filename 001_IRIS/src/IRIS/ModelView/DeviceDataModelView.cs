/*
 * Empty internal class derived from Notifier; it declares no members of its own.
 */
using IRIS.Model;





namespace IRIS.ModelView
{
    class DeviceDataModelView: Notifier
    {


    }
}
