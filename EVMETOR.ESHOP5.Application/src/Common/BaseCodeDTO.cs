/*
 * Minimal pair of id and name strings, both null until set.
 */
namespace EVMETOR.ESHOP5.Application.Common
{
    public class BaseCodeDTO
    {
        public string id { set; get; }
        public string name { set; get; }
    }
}
