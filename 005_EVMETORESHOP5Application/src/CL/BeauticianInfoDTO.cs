using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.CL
{
    public class BeauticianInfoDTO
    {
        public string beautician_no { get; set; }
        public string beautician_name { get; set; }
        public string type_no { get; set; }
        public string type_name { get; set; }
        public string branch_no { get; set; }
        /// <summary>
        /// After ToDto this holds the display text 启用 or 禁用, not the stored code.
        /// </summary>
        public string status { get; set; }
        public string memo { get; set; }  
    }
}
