/*
 * Supplies the item-level delivery profit report to BaseReportAppService: summed delivery and
 * return columns, branch_no as the default sort, and SQL parameters built from optional filter
 * conditions. GetParams turns beginDate and endDate into an inclusive datetime range; when the end
 * date reaches today and a time is supplied, it caps the range at that time. Branch, item, class
 * and brand codes become trimmed prefix patterns. RptDeliveryProfitItemDTO carries one row per
 * branch and item, with descriptive item, class, brand, supplier and attribute fields alongside
 * the summed amounts.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptDeliveryProfitItemAppService : BaseReportAppService<RptDeliveryProfitItemDTO>
    {
        /// <summary>
        /// Aggregate fragment with aliases equal to the column names, so a totals row fills the
        /// same mo_* and mi_* DTO properties as a detail row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_costamt) AS mo_costamt,SUM(mo_amt) AS mo_amt,
                     SUM(mo_costprofit) AS mo_costprofit,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// Checks each condition key separately. A missing key, or text that is empty after
        /// trimming, adds nothing, so the returned list may be empty.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> returnParams = new List<System.Data.SqlClient.SqlParameter>();
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback floor, reached only if the token converts to a null date.
                DateTime dtbegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    dtbegin = beginDate.Value;
                }

                returnParams.Add(new System.Data.SqlClient.SqlParameter("@beginDate", dtbegin));
            }

            //终止日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback ceiling, reached only if the token converts to a null date.
                DateTime dtend = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // The comparison is against today's midnight, so any end date from today
                    // onward uses the supplied time as its bound when one is given.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtend = time.Value;
                    }
                    else
                    {
                        // Adding 23:59:59 keeps the whole end day inclusive; midnight of day D
                        // becomes D 23:59:59.
                        dtend = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@endDate", dtend));
            }

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed branch code gets a trailing %, so '01' becomes '01%' and covers
                // every branch code starting with 01.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item code follows the same prefix rule, so a partial code matches every item
                // that starts with it.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //商品类别编码
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class code prefix also covers longer codes that begin with it.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand code prefix is built the same way.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return returnParams;
        }
    }
    /// <summary>
    /// One item-level row. mo_costrate is not among the summed columns, and pro_code1 to pro_code6
    /// are plain string attributes carried per row.
    /// </summary>
    public class RptDeliveryProfitItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 货品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 货品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 货品子编码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 品类编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 品类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 配送数量
        /// </summary>
        public decimal? mo_qty { get; set; }
        /// <summary>
        /// 配送成本金额
        /// </summary>
        public decimal? mo_costamt { get; set; }
        /// <summary>
        /// 配送零售金额
        /// </summary>
        public decimal? mo_amt { get; set; }
        /// <summary>
        /// 配送成本毛利
        /// </summary>
        public decimal? mo_costprofit { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? mo_costrate { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? mi_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? mi_amt { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string main_supcust { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 季节
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 年份
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 款式
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string pro_code6 { get; set; }
    }
}
