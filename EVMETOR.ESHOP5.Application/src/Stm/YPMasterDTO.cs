using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品调拨单主表
    /// </summary>
    public class YPMasterDTO: BaseSheetMasterDTO
    {
        /// <summary>
        /// 停用标志
        /// </summary>
        public bool? isStop { get; set; }

        /// <summary>
        /// 要货分店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 要货门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 要货人
        /// </summary>
        public string check_id { get; set; }

        /// <summary>
        /// Display name paired with check_id above.
        /// </summary>
        public string check_name { get; set; }
       
    }
}
