using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class PurOrderStatusSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 分店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// 进货数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 采购总额
        /// </summary>
        public decimal? pi_total_amt { get; set; }
        /// <summary>
        /// 差额
        /// </summary>
        public decimal? diff_amt { get; set; }

        /// <summary>
        /// 交货日期（计划收货日期）
        /// </summary>
        public DateTime? pay_date { get; set; }
        /// <summary>
        /// 订单制单人
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 订单制单人
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 订单制单日期
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 订单复审人员
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 订单复审人员
        /// </summary>
        public string confirm_name { get; set; }
        /// <summary>
        /// 订单复审日期
        /// </summary>
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 订单期限
        /// </summary>
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 终止人员ID
        /// </summary>
        public string stop_id { get; set; }
        /// <summary>
        /// 终止人员
        /// </summary>
        public string stop_name { get; set; }
        /// <summary>
        /// 终止日期
        /// </summary>
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 进货单号
        /// </summary>
        public string pi_sheet_no { get; set; }
        /// <summary>
        /// 进货店
        /// </summary>
        public string pi_branch_no { get; set; }
        /// <summary>
        /// 进货店名称
        /// </summary>
        public string pi_branch_name { get; set; }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pi_amt { get; set; }
        /// <summary>
        /// 进货数量
        /// </summary>
        public decimal? pi_qty { get; set; }
        /// <summary>
        /// 进货复审人员
        /// </summary>
        public string pi_confirm_name { get; set; }
        /// <summary>
        /// 采购补单进货时间
        /// </summary>
        public DateTime? pi_work_date { get; set; }
        /// <summary>
        /// 状态类型（一级汇总、二级汇总）
        /// </summary>
        public string status_type { get; set; }
    }
}
