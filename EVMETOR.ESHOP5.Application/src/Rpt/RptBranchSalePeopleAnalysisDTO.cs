using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 门店销售 = 单店人效分析表DTO
    /// </summary>
    public class RptBranchSalePeopleAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 人数
        /// </summary>
        public Nullable<int> oper_num { get; set; }
        /// <summary>
        /// 门店面积
        /// </summary>
        public Nullable<decimal> area { get; set; }
        /// <summary>
        /// 销售天数
        /// </summary>
        public Nullable<int> saledays { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public Nullable<decimal> sale_amt { get; set; }
        /// <summary>
        /// 人均销售额
        /// </summary>
        public Nullable<decimal> rjamt { get; set; }
        /// <summary>
        /// 零售平效
        /// </summary>
        public Nullable<decimal> branchamt { get; set; }
    }
}
