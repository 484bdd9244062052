using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员余额按专柜统计表查询DTO
    /// </summary>
    public class RptVipResidualAmountQueryBranchSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 专柜名称
        /// </summary>
        public string branch_name { get; set; }  

        /// <summary>
        /// 剩余总余额
        /// </summary>
        public decimal? residual_amt { get; set; }

    }

}
