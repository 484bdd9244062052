/*
 * Supplies the per-brand report with its SUM select list, an item_brand default sort and the SQL
 * parameter list for the shared report base class. GetParams always sets @adt_from and @adt_to and
 * adds a prefix filter for each non-blank condition. Its date and filter rules match those of the
 * other transfer-profit services shown alongside it.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 按品牌看让利服务层
    /// </summary>
    public partial class RptTransferProfitBrandAppService : BaseReportAppService<RptTransferProfitBrandDTO>
    {
        /// <summary>
        /// 获得应拼接的sum的查询字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Sums the four numeric columns under their own names; no text column is totalled.
            return "SUM(sale_qty) AS sale_qty,SUM(source_amt) AS source_amt,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }
        /// <summary>
        /// 获得默认的排序字段，当查询参数未传入排序字段时调用
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }
        /// <summary>
        /// 获得SQLParameter参数集
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            //结账开始时间
            System.DateTime beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
            // The defaults span from year 1900 to year 9999, so a missing or blank date condition
            // does not narrow the window; both date parameters are added regardless.
            System.DateTime endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);
            //开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var begin = conditions["beginDate"].ToObject<System.DateTime?>();
                if (begin != null)
                {
                    beginDate = begin.Value;
                }
            }
            list.Add(new SqlParameter("@adt_from", beginDate));


            //结束时间
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                System.DateTime? end = conditions["endDate"].ToObject<System.DateTime?>();
                if (end != null)
                {
                    // An end date of today or later switches the upper bound to the supplied time,
                    // cutting the window at that moment. With time null, the end of the given day
                    // is used instead.
                    if (System.DateTime.Compare(end.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {//当结束日期大于系统日期时，使用当前时间作为查询条件
                        endDate = time.Value;
                    }
                    else
                    {
                        // For a date-only end value, adding 23 h 59 min 59 s makes the bound cover
                        // that whole day.
                        endDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            list.Add(new SqlParameter("@adt_to", endDate));

            //分店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % gives a prefix match, so "01" also matches "010" and
                // "0123". Nothing is added for an absent or blank key.
                list.Add(new SqlParameter("@as_branch_no", (conditions["branch_no"].ToObject<string>().Trim() + "%")));
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_brand", (conditions["item_brand"].ToObject<string>().Trim() + "%")));
            }
            //供应商编号
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_sup_no", (conditions["sup_no"].ToObject<string>().Trim() + "%")));
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_cls", (conditions["item_clsno"].ToObject<string>().Trim() + "%")));
            }
            //门店分组
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // branch_area from the request becomes @as_branch_clsno. The request key and
                // parameter name also differ for item_clsno, so both pairings must be kept when
                // renaming.
                list.Add(new SqlParameter("@as_branch_clsno", (conditions["branch_area"].ToObject<string>().Trim() + "%")));
            }
            //商品编号
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_no", (conditions["item_no"].ToObject<string>().Trim() + "%")));
            }

            return list;
        }
    }

}
