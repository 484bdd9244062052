/*
 * Supplies the brand-level delivery profit report to BaseReportAppService through three overrides:
 * a list of SUM aggregates, a default sort column, and SQL parameters built from the caller's
 * filter dictionary. GetParams turns optional date entries into an inclusive datetime range. It
 * turns optional branch, item, class and brand codes into trailing-wildcard patterns, and adds
 * each parameter only when its key exists and its trimmed text is non-empty.
 * RptDeliveryProfitBrandDTO holds one report row, and its numeric property names match the
 * aggregate aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptDeliveryProfitBrandAppService : BaseReportAppService<RptDeliveryProfitBrandDTO>
    {
        /// <summary>
        /// Select-list fragment of six SUM aggregates. Each alias equals its source column and a
        /// DTO property name, so a totals row binds to the same mo_* and mi_* fields.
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
        /// Each filter block is independent and runs only if its key exists and the token's trimmed
        /// string is non-empty, so an empty dictionary yields an empty list. The time argument only
        /// matters for an end date that reaches today.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> returnParams = new List<System.Data.SqlClient.SqlParameter>();
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Floor kept if the token converts to a null date.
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
                // Ceiling kept if the token converts to a null date.
                DateTime dtend = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // The full end value is compared with today's midnight. An end date of today
                    // or later, together with a supplied time, takes that time as the upper bound
                    // instead of the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtend = time.Value;
                    }
                    else
                    {
                        // Otherwise the bound moves to the day's last whole second, so midnight of
                        // day D becomes D 23:59:59 and the whole day stays in range.
                        dtend = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@endDate", dtend));
            }

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed code plus % forms a prefix pattern: ' 01 ' becomes '01%', which
                // matches every code starting with 01.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Same trim-and-prefix rule for the item code.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //商品类别编码
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            // The order of entries does not matter, because SqlClient binds parameters by name.
            return returnParams;
        }
    }
    public partial class RptDeliveryProfitBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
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
        /// 退货数量
        /// </summary>
        public decimal? mi_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? mi_amt { get; set; }
    }
}
