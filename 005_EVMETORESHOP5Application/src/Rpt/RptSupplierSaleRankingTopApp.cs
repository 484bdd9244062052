using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core.Contract;
using EVMETOR.ESHOP5.Domain.Core.Implement;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierSaleRankingTopAppService : BaseReportAppService<RptSupplierSaleRankingTopDTO>
    {
        public override List<RptSupplierSaleRankingTopDTO> Query(
            int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,string currentAreaNo,DateTime? time)
        {
            string sqlText = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> ll = GetParams(conditions,time);
            string defaultOrder = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = conditions["filter"].ToObject<string>();

            if (string.IsNullOrEmpty(sqlText))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\s,\.\[\]]+$"))
                sort = null;
            string fixedSort = defaultOrder;
            if (conditions.ContainsKey("sorttype") && conditions["sorttype"].ToObject<string>() == "0")
                fixedSort = "sale_qty desc ";
            else if (conditions.ContainsKey("sorttype") && conditions["sorttype"].ToObject<string>() == "1")
                fixedSort = "sale_amt desc ";
            else
                fixedSort = "avg_profitamt desc ";
            if (!string.IsNullOrEmpty(sort))
                fixedSort = sort;
            string sqlTextFixed = string.Format(
@"WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5}",
sqlText, fixedSort,
string.IsNullOrEmpty(sort) ? "" : asc ? "ASC" : "DESC",
string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter),
beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
);
            var ret1 = Repository.Database.SqlQuery<RptSupplierSaleRankingTopDTO>(sqlTextFixed, ll.ToArray());
            var ret = ret1.ToList();
            DtbHanddler(ret,conditions,currentOperId,currentBranchNo,currentBranchTradeType,isAreaLogin,currentAreaNo);
            return ret;
        }
        public override void DtbHanddler(List<RptSupplierSaleRankingTopDTO> ret, Dictionary<string, JToken> conditions
            , string currentOperId, string currentBranchNo
            , string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            if (ret != null && ret.Count > 0)
            {
                var dt = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                int qty = 0;
                decimal amt = 0;
                if (dt != null && dt.Rows.Count > 0)
                {
                    var dr = dt.Rows[0];
                    qty = SIConverter.TryInt(dr["sale_qty"]);
                    amt = SIConverter.TryDec(dr["sale_amt"]);
                }
                foreach (var rec in ret)
                {
                    rec.qty_rate = qty != 0 ? rec.sale_qty / qty : 0;
                    rec.sale_amt_rate = amt != 0 ? rec.sale_amt / amt : 0;
                }
            }
        }

        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) as avg_rate";
        }

        protected override string GetDefaultSort()
        {
            return "";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> ll = new List<SqlParameter>();

            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? fixedbeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (fixedbeginDate.HasValue)
                    beginDate = fixedbeginDate.Value;
            }
            ll.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? fixedEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (fixedEndDate.HasValue)
                {
                    if (DateTime.Compare(fixedEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endDate = time.Value;
                    else
                        endDate = fixedEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            ll.Add(new SqlParameter("@endDate", endDate));


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));

            return ll;
        }
    }
    public class RptSupplierSaleRankingTopDTO : BaseReportDTO
    {
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string sale_wayname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? avg_profitamt { get; set; }
        public decimal? avg_rate { get; set; }
        public decimal? qty_rate { get; set; }
        public decimal? sale_amt_rate { get; set; }
    }
}
