using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Components;
using EVMETOR.ESHOP5.Domain.BasInfo;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ESHOP5.Domain.Branch;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Item;
using EVMETOR.ESHOP5.Domain.Oper;
using EVMETOR.ESHOP5.Domain.Pos;
using EVMETOR.ESHOP5.Domain.Sheet;
using EVMETOR.ESHOP5.Domain.SupCust;
using EVMETOR.ESHOP5.Domain.BarInfo;
using EVMETOR.ESHOP5.Domain.Sale;
using EVMETOR.ESHOP5.Application.SysRes.DTO;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Category summary report: rows are grouped by customer and goods category. Its filters are
    /// the same as the season report except that season and year are not offered.
    /// </summary>
    public class RptWholesaleItemClsQueryClsSummaryAppService : BaseReportAppService<RptWholesaleItemClsQueryClsSummaryDTO>
    {
        /// <summary>
        /// The aliases must match the nullable decimal properties on the DTO. This list is the same
        /// as the season summary, so changes should be kept in step.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sml_real_qty) AS sml_real_qty,SUM(sml_sub_amt) AS sml_sub_amt,
                     SUM(sub_tax_amt) AS sub_tax_amt,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty,
                     SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt";
        }
        protected override string GetDefaultSort()
        {
            // The default ordering is by goods category number, which matches how rows are
            // grouped.
            return "item_clsno asc";
        }
        /// <summary>
        /// Blank or absent filters add no parameter. Season and year keys are ignored here even if
        /// the client sends them.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();
            //单据日期(开始)
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that is non-blank but converts to null falls back to 1900-01-01, so the
                // lower bound is always set.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginTime = beginDate.Value;
                }
                ret.Add(new SqlParameter("@beginDate", beginTime));
            }
            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // A value that does not convert leaves the 9999-01-01 fallback in place as the
                // upper bound.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // For today or later, the supplied cutoff time replaces the end-of-day bound,
                    // but only when time is not null.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)//查询截止时间为当天
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // Example: 2024-03-05 becomes 2024-03-05 23:59:59, so the whole chosen day
                        // is included.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ret.Add(new SqlParameter("@endDate", endTime));
            }
            //对应分店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes every text filter a prefix match, so category "01" includes
                // its longer sub-codes.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            //供应商类别
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品编号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //地区
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //品牌
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@brand_no", conditions["brand_no"].ToObject<string>().Trim() + "%"));
            }
            //单据性质
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@ddlSheetType", conditions["ddlSheetType"].ToObject<string>().Trim() + "%"));
            }
            return ret;
        }

    }
    /// <summary>
    /// The item_clsno and item_clsname names must match the grouped columns for binding.
    /// </summary>
    public class RptWholesaleItemClsQueryClsSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 供方/客户编号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供方/客户名称
        /// </summary>
        public string sup_name { get; set; }
    /// <summary>
    /// 商品类别
    /// </summary>
    public string item_clsno { get; set; }
    /// <summary>
    /// 商品类别名称
    /// </summary>
    public string item_clsname { get; set; }
        /// <summary>
        /// 小单数量
        /// </summary>
        public decimal? sml_real_qty { get; set; }
        /// <summary>
        /// 小单金额
        /// </summary>
        public decimal? sml_sub_amt { get; set; }
        /// <summary>
        /// 小单税额
        /// </summary>
        public decimal? sub_tax_amt { get; set; }
        /// <summary>
        /// 小单发票额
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
        /// 派单数量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 派单金额
        /// </summary>
        public decimal? send_amt { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }
        /// <summary>
        /// 平均金额
        /// </summary>
        public decimal? avg_amt { get; set; }
    }
}
