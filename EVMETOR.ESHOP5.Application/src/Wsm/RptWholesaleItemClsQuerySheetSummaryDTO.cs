using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 销售单综合查询(单据汇总)的数据传输对象
    /// </summary>
    public class RptWholesaleItemClsQuerySheetSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 店组织
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 单据号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 操作日期(创建日期)
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 操作员(创建人)
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员(创建人)
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_manname { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 小计数量
        /// </summary>
        public decimal? sml_real_qty { get; set; }

        /// <summary>
        /// 小计金额
        /// </summary>
        public decimal? sml_sub_amt { get; set; }

        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? sub_tax_amt { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_amt { get; set; }

        /// <summary>
        /// 客户编号
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string supcust_name { get; set; }

        /// <summary>
        /// Memo
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 收款单
        /// </summary>
        public string paid_sheetno { get; set; }

        /// <summary>
        /// 收款方式
        /// </summary>
        public string pay_way { get; set; }
    }
}
