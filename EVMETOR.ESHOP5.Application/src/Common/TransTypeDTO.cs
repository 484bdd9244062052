/*
 * Holds an id and a name, with no behavior.
 */
namespace EVMETOR.ESHOP5.Application.Common
{
    public class TransTypeDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
