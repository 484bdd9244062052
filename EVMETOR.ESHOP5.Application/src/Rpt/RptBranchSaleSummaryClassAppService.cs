/*
 * Supplies the per-branch, per-category sales summary with its SUM list, default sort and SQL
 * parameters, as overrides of BaseReportAppService. GetParams converts the request's condition
 * dictionary into SqlParameter objects. @beginDate and @endDate are always present. The other
 * filters appear only when their condition exists and is not blank, mostly as prefix patterns
 * ending in '%'.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptBranchSaleSummaryClassAppService : BaseReportAppService<RptBranchSaleSummaryClassDTO>
    {
        protected override string GetSumSqlString()
        {
            // The SUM aliases repeat the property names of RptBranchSaleSummaryClassDTO, so the
            // aggregated values bind to the DTO by name.
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt";
        }

        protected override string GetDefaultSort()
        {
            // Default ordering is by branch code, then category code.
            return "branch_no,item_clsno";
        }
       
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();

            //时间，2015-09-01格式
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // A missing or blank beginDate or endDate keeps these far-past and far-future bounds,
            // so that side of the range stays open.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                DateTime? tmpBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpBeginDate.HasValue)
                {
                    beginDate = tmpBeginDate.Value;
                }
            }

            // Added unconditionally, like @endDate below, so both date parameters are always
            // supplied.
            ret.Add(new SqlParameter("@beginDate", beginDate));

            //时间，2015-09-01格式
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? tmpEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpEndDate.HasValue)
                {

                    // When the requested end day is today or later and a time was passed in, that
                    // time becomes the upper bound. If time is null, the else branch applies even
                    // for today.
                    if (DateTime.Compare(tmpEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else 
                    {
                        // Turns a midnight value into 23:59:59 of that day so the last day counts
                        // in full. If the value already has a time part, the hours are added to it
                        // and can spill into the next day.
                        endDate = tmpEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            ret.Add(new SqlParameter("@endDate", endDate));
            //门店代码，如果传空则为查询所有的门店
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrWhiteSpace(conditions["branch_no"].ToObject<string>()))
            {
                // Trimmed and suffixed with '%' so it matches by prefix: "A1" becomes "A1%". A
                // blank value adds no @branch_no.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //品牌，如果传空则为查询所有的品牌
            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrWhiteSpace(conditions["item_brand"].ToObject<string>()))
            {
                ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no")
                && !string.IsNullOrWhiteSpace(conditions["sup_no"].ToObject<string>()))
            {
                string supNo = conditions["sup_no"].ToObject<string>().Trim();
                // 供应商多选暂时只支持选中一个[供应商]或则选中存在相似的供应商
                if (supNo.IndexOf('[') == 0 && supNo.Contains('[') && supNo.Contains(']'))
                {
                    supNo = supNo.Substring(1, supNo.IndexOf(']') - 1);
                    ret.Add(new SqlParameter("@sup_no", supNo));
                }
                else
                {
                    ret.Add(new SqlParameter("@sup_no", supNo + "%"));
                }
            }

            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrWhiteSpace(conditions["item_clsno"].ToObject<string>()))
            {
                // The category filter matches by prefix, so "01" becomes "01%" and also matches
                // every subcategory code that starts with "01". branch_area below follows the same
                // pattern.
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //分公司
            if (conditions.ContainsKey("branch_area")
                && !string.IsNullOrWhiteSpace(conditions["branch_area"].ToObject<string>()))
            {
                ret.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return ret;
        }

        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository repo = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
            string sql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no"
              + " AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> supply = repo.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (supply.Count == 0)
            {
                return false;
            }
            return true;
        }
    }
}
