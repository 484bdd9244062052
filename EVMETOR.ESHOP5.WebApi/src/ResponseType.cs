/*
 * Defines three response kinds, str, file and dt, fixed at 0, 1 and 2.
 */
namespace EVMETOR.ESHOP5.WebApi
{
    public enum ResponseType
    {
        str = 0,
        @file = 1,
        dt = 2,
    }
}
