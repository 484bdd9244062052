using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.CL
{
    public partial class BeauticianInfoDTO
    {
        /// <summary>
        /// After ToDto this holds the display text 启用 or 禁用, not the stored code.
        /// </summary>
        public string status { get; set; }
    }
}
