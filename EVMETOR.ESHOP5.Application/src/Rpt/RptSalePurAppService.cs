/*
 * Builds a per-item sales and purchase report from daily sums, joined with item and supplier data,
 * for the grouped-report base class. GetSqlString assembles the SQL with optional WHERE fragments.
 * For each fragment, GetParams adds the parameter under the same condition test, and it always
 * adds @branch_no and @like_branch_no because the select list uses them. The sum, group-by,
 * order-by and default-sort overrides describe the result to the base class. Query maps one page
 * of the caller's mapping onto row numbers, fetches that range through base.Query, and returns the
 * rows in mapping order mixed with the group rows stored in the mapping.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{

    public class RptSalePurAppService : BaseGroupReportAppService<RptSalePurDTO>
    {

        //系统参数表服务
        private ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// Returns one row per item with its name and supplier. The {0} placeholder receives the
        /// WHERE, GROUP BY and HAVING text built below.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = " ";
            // pos_qty is net of returns plus sends, e.g. pos_qty 10, pos_ret_qty 2 and
            // pos_send_qty 1 give 9. Stock and both prices come from scalar functions fed by the
            // branch parameters.
            sql = @"
            select d.item_no,
                        b.item_name,item_picture=max(b.item_picture),
                        pi_qty=SUM(d.pi_qty),
                        SUM(d.pos_qty-d.pos_ret_qty+d.pos_send_qty) as pos_qty,
                        ISNULL(dbo.fn_get_stock_qty1(@like_branch_no,d.item_no),0) as stock_qty,
                        dbo.fn_get_branch_price(d.item_no,'price',@branch_no) as price,
                        dbo.fn_get_branch_price(d.item_no,'sale_price',@branch_no) as sale_price,s.sup_name,s.sup_tel
                        from t_da_jxc_daysum d,t_bd_item_info b,t_bd_supcust_info s                   
            {0}";

            StringBuilder sb = new StringBuilder();

            // The FROM uses the comma form, so the join conditions live here. The WHERE 1=1 prefix
            // lets every fragment start with AND.
            sb.Append(" AND  d.item_no=b.item_no and b.main_supcust=s.supcust_no  ");
            // Each fragment uses the same test that GetParams uses to add its parameter. If the
            // two ever differ, the SQL references an undeclared variable.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" and  d.branch_no like @branch_no  ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" and b.item_clsno like @item_clsno  ");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sb.Append(" and b.main_supcust like @sup_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" and d.item_no like @item_no ");
            }
            // HAVING keeps only items with a positive net sale quantity, so an item with 3 sold
            // and 3 returned (net 0) is dropped.
            sb.Append(" group by d.item_no,b.item_name,s.sup_name,s.sup_tel having SUM(d.pos_qty-d.pos_ret_qty+d.pos_send_qty)>0");

            // sb always has content at this point, so the WHERE clause is always emitted.
            string where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";             

            var retSql = string.Format(sql, where);

            return retSql;
        }

        protected override string GetSumSqlString()
        {
            var sumSql = string.Empty;
            sumSql = "SUM(pi_qty) AS pi_qty,SUM(pos_qty) AS pos_qty,SUM(stock_qty) AS stock_qty";
            return sumSql;
        }

        /// <summary>
        /// The same three totals as GetSumSqlString, keyed by column name for the base class.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
               {"pi_qty", new SumExpression("SUM(pi_qty)") },
               {"pos_qty", new SumExpression("SUM(pos_qty)") },
               {"stock_qty", new SumExpression("SUM(stock_qty)") }
            };
        }

        /// <summary>
        /// Unlike a date-only string, the dates here are sent as DateTime values, so the end-of-day
        /// time below reaches the comparison.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? v = conditions["beginDate"].ToObject<DateTime?>();
                // Used when the beginDate text does not convert to a date.
                DateTime beginDtime = new DateTime(1900, 01, 01, 0, 0, 0);
                if (v.HasValue)
                {
                    beginDtime = v.Value;
                }
                paramList.Add(new SqlParameter("@beginDate", beginDtime));
            }

            
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? v = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDtime = new DateTime(9999, 01, 01, 0, 0, 0);
                if (v.HasValue)
                {
                    // The query stops at the supplied time only when the end date is today or
                    // later and a time was given.
                    if (DateTime.Compare(v.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDtime = time.Value;
                    }
                    else
                    {
                        // A chosen end date becomes 23:59:59 that day, so "oper_date <= @endDate"
                        // still includes rows dated that day.
                        endDtime = v.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", endDtime));
            }

            //网点
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
                paramList.Add(new SqlParameter("@like_branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                // Both branch parameters are always added because the select list references them;
                // "%%" is used when no branch is given.
                paramList.Add(new SqlParameter("@branch_no","%%"));
                paramList.Add(new SqlParameter("@like_branch_no", "%%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }

        protected override List<string> GetGroupByFields()
        {
            var groupByFields = new List<string>()
            {
                "item_no"
            };
            return groupByFields;
        }

        protected override List<string> GetOrderByFields()
        {
            var list = new List<string>();

            return list;
        }

        protected override string GetDefaultSort()
        {
            string sort = "item_no";
            return sort;
        }

        /// <summary>
        /// Each mapping key is a display position. Each value is either an int row number in the
        /// detail query or a ready group row object.
        /// </summary>
        public override List<RptSalePurDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var ret = new List<RptSalePurDTO>();
            // A null mapping returns an empty list without querying.
            if (mapping == null)
            {
                return ret;
            }

            int? beginPosition = null;
            int? endPosition = null;          
            var kvs = mapping.ToList();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // With pageIndex 2 and pageSize 20, entries 21 to 40 are kept, counted in the
                // mapping's enumeration order.
                kvs = kvs
                .Skip((pageIndex.Value - 1) * pageSize.Value)
                .Take(pageSize.Value)
                .ToList();//ToList立刻执行

                // The range bounds are the first and last int values in page order, not their
                // minimum and maximum.
                beginPosition = kvs.Select(e => e.Value).FirstOrDefault(e => e is int) as int?;
                endPosition = kvs.Select(e => e.Value).LastOrDefault(e => e is int) as int?;
                // A page holding only group rows returns an empty list without querying.
                if (!beginPosition.HasValue || !endPosition.HasValue)
                {
                    return ret;
                }
            }            

            // Without paging both positions stay null, and the whole mapping is walked below.
            var data = base.Query(beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            if (data != null)
            {
                var newData = new List<RptSalePurDTO>();
                foreach (var item in kvs)
                {
                    if (item.Value is int)
                    {
                        // Finds the detail row with this rn and rewrites its rn to the mapping
                        // key, i.e. its display position.
                        var find = data.FirstOrDefault(e => e.rn == (int)item.Value);
                        if (find != null)
                        {
                            find.rn = item.Key;
                        }
                        // If no row matches, null is added at that slot. Removing the found row
                        // shortens later searches.
                        newData.Add(find);
                        data.Remove(find);
                    }
                    else
                    {
                        // Values that are not ints are cast to RptSalePurDTO, and any other type
                        // throws InvalidCastException.
                        newData.Add((RptSalePurDTO)item.Value);//是group by字段
                    }
                }
                ret = newData;
            }
            return ret;
        }
		
    }
}
