using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 冲抵方式数据传输类
    /// </summary>
    public class DeductTypeDTO
    {
        /// <summary>
        /// 付款方式ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string name { get; set; }
    }
}
