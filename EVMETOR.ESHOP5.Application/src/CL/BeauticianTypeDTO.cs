/*
 * Carries a beautician type's number, name and memo between the service and its callers.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.CL
{
    public class BeauticianTypeDTO
    {
        public string type_no { get; set; }
        public string type_name { get; set; }
        public string memo { get; set; }  
    }
}
