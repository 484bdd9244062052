/*
 * Supplies the branch-by-item report with its SUM select list, a two-column default sort and its
 * SQL parameter list, all handed to the shared report base class. GetParams always emits a date
 * window. It adds an optional prefix filter for each non-blank condition among branch, brand,
 * supplier, item class, branch group and item. RptTransferProfitItemAppService nests this class's
 * row SQL and builds the same parameter names, so changes to names or date rules here have to be
 * mirrored there.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 门店商品让利服务层
    /// </summary>
    public partial class RptTransferProfitBranchItemAppService : BaseReportAppService<RptTransferProfitBranchItemDTO>
    {
        /// <summary>
        /// 获得应拼接的sum的查询字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals the four numeric columns only; text columns such as item_name, item_clsname
            // and item_brandname get no total.
            return "SUM(sale_qty) AS sale_qty,SUM(source_amt) AS source_amt,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }
        /// <summary>
        /// 获得默认的排序字段，当查询参数未传入排序字段时调用
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Orders by branch first and item second, so each branch's items come together in
            // item-number order.
            return "branch_no,item_no";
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
            // Wide default bounds keep the date window open on any side that the request leaves
            // missing or blank. Both date parameters are always added, so the SQL can rely on
            // them.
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
                    // Uses the caller's time as the upper bound when the end date is today or
                    // later and time was given. Otherwise the end date runs to 23:59:59 of its own
                    // day.
                    if (System.DateTime.Compare(end.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {//当结束日期大于系统日期时，使用当前时间作为查询条件
                        endDate = time.Value;
                    }
                    else
                    {
                        // For example, an end date D earlier than today gives D 23:59:59, so the
                        // whole of D falls inside the window.
                        endDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            list.Add(new SqlParameter("@adt_to", endDate));

            //分店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Filters match by prefix: the trimmed value with % appended, so "A1" matches any
                // branch_no starting with A1. A condition that is absent or blank adds no
                // parameter at all.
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

    /// <summary>
    /// 门店商品让利数据模型
    /// </summary>
    public class RptTransferProfitBranchItemDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? source_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public string item_clsname { get; set; }
        public string item_brandname { get; set; }
    }
}
