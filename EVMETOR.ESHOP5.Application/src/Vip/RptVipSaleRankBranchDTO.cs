using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员销售排行(按门店)
    /// </summary>
    public class RptVipSaleRankBranchDTO : BaseReportDTO
    {
        #region 列属性
        /// <summary>
        /// 卡种名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        ///门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        #endregion        
    }
}
