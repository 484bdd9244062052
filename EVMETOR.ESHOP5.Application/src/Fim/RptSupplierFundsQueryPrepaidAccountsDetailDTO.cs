using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 厂家预付款查询明细--数据展示层
    /// </summary>
    public class RptSupplierFundsQueryPrepaidAccountsDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 厂家编号
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 厂家名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 机构编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary>
        public decimal? sheet_amt_native { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? other_amt { get; set; }


        /// <summary>
        /// 审核日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
    }
}
