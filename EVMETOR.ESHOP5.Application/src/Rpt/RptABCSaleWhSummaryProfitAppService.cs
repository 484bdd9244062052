/*
 * Runs the warehouse-level ABC profit analysis by calling sp_RptABCSaleWhSummary with the
 * sort-type argument '4', and tells the report base class how to total, sort and filter the rows.
 * GetSPSqlString names the procedure parameters that GetSPParams binds. GetSumSqlString,
 * GetDefaultSort and GetParams give the totals, the default order and the optional filters. Apart
 * from that literal and its DTO types, the code matches the amount service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.DCM;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Application.Core;
using JALVINO.Mall.Service;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售物料毛利ABC
    /// </summary>
    public class RptABCSaleWhSummaryProfitAppService : BaseReportAppService<RptABCSaleWhSummaryProfitDTO>
    {
        /// <summary>
        /// 返回SQL 
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Sums quantity, sales amount and profit amount, each aliased to the DTO property of
            // the same name.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }
        /// <summary>
        /// 排序规则
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows sort by branch, then abc_type ascending, then sale_amt descending, which is the
            // same order the amount service uses.
            return "branch_no, abc_type asc, sale_amt desc";
        }
        /// <summary>
        /// 调用存储过程
        /// </summary>
        /// <returns></returns>
        protected override string GetSPSqlString()
        {
            // Every @ placeholder needs a SqlParameter of the same name from GetSPParams. The
            // seventh argument is fixed at '4' rather than bound.
            return "exec sp_RptABCSaleWhSummary" +
                //分公司编码
                 " @branch_no," +
                //开始日期
                " @beginDate," +
                //结束日期
                " @endDate," +
                //物料类别
                " @item_clsno," +
                //品牌编码
                " @item_brand," +
                //毛利统计数据权限
                " @DataGrantBranch," +
                //排序类型
                 " '4'," +
                //操作员
                " @oper_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // Filters are optional: a key that is absent, or whose value trims to empty, adds
            // nothing. Any other value is trimmed and given a trailing % so it matches codes that
            // start with it; for example, class "0102" yields "0102%".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo,bool isAreaLogin,string currentAreaNo)
        {
            var paras = new List<SqlParameter>();
            // GetGrantBranch always runs, but its result reaches @DataGrantBranch only when the
            // operator is not "1001" and the branch is not "0000". Otherwise the parameter is an
            // empty string.
            string dataGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // All seven parameters are always supplied, without trimming. Absent prefix filters
            // default to "%", a missing beginDate to 1970-01-01 and a missing endDate to the
            // formatted DateTime.MaxValue. An empty conditions dictionary therefore queries every
            // branch, class and brand over the whole date range.
            paras.Add(new SqlParameter("@branch_no", conditions.Keys.Contains("branch_no") ? conditions["branch_no"].ToObject<string>() + "%" : "%"));
            paras.Add(new SqlParameter("@beginDate", conditions.Keys.Contains("beginDate") ? conditions["beginDate"].ToObject<string>() : "1970-01-01"));
            paras.Add(new SqlParameter("@endDate", conditions.Keys.Contains("endDate") ? conditions["endDate"].ToObject<string>() : DateTime.MaxValue.ToString("yyyy-MM-dd")));
            paras.Add(new SqlParameter("@item_clsno", conditions.Keys.Contains("item_clsno") ? conditions["item_clsno"].ToObject<string>() + "%" : "%"));
            paras.Add(new SqlParameter("@item_brand", conditions.Keys.Contains("item_brand") ? conditions["item_brand"].ToObject<string>() + "%" : "%"));
            paras.Add(new SqlParameter("@DataGrantBranch", currentOperId != "1001" && currentBranchNo != "0000" ? dataGrantBranch : ""));
            paras.Add(new SqlParameter("@oper_id", currentOperId));
            return paras;
        }
    }
    /// <summary>
    /// 销售按物料ABC（利润）分类汇总表
    /// </summary>
    public class RptABCSaleSummaryProfitDTO : BaseReportDTO
    {
        public string item_no { set; get; }
        public string item_name { set; get; }
        public string unit_no { set; get; }
        public string item_size { set; get; }
        public decimal? sale_qty { set; get; }
        public decimal? sale_amt { set; get; }
        public decimal? profit_amt { set; get; }
        public decimal? amt_rate { set; get; }
        public decimal? all_amt_rate { set; get; }
        public string abc_type { set; get; }
    }
    /// <summary>
    /// 销售按物料ABC（利润）分类(按仓库)
    /// </summary>
    public class RptABCSaleWhSummaryProfitDTO : RptABCSaleSummaryProfitDTO
    {
        /// <summary>
        /// Extends the item row with warehouse code, warehouse name and two price fields, and is
        /// the row type the service is declared with.
        /// </summary>
        public string wh_no { set; get; }
        public string wh_name { set; get; }
        public decimal? price { set; get; }
        public decimal? sale_price { set; get; }
    }
}
