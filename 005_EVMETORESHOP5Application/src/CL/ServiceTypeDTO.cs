using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.CL
{
    public class ServiceTypeDTO
    {
        /// <summary>
        /// Key of the service type, used by Find and for sorting.
        /// </summary>
        public string type_no { get; set; }
        public string type_name { get; set; }
        public string memo { get; set; }  
    }
}
