namespace IRIS.Demo2
{
}
