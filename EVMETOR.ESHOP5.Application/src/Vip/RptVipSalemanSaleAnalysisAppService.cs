/*
 * Produces a sales analysis per branch and salesperson by running a stored procedure and reading
 * its output table in the same SQL batch. GetSPParams always supplies the date range and LIKE
 * patterns for the procedure. GetSqlString picks the select, with or without profit figures, based
 * on the operator's price rights. Query and CreateReportSum each build one batch: the exec call,
 * then a CTE over the output table, then a paged, sorted row list or a count with totals.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSalemanSaleAnalysisAppService : BaseReportAppService<RptVipSalemanSaleAnalysisDTO>
    {
        /// <summary>
        /// Both date parameters are always sent: 1900-01-01 and 9999-01-01 when a bound is missing
        /// or does not convert. An end day of today or later with a time snapshot uses that time.
        /// Any other end day D becomes D 23:59:59.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            DateTime fromDate = new DateTime(1900, 1, 1, 0, 0, 0);                    // 开始时间
            DateTime toDate = new DateTime(9999, 1, 1, 0, 0, 0); ;                    //结束时间
            //时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtFrom = conditions["beginDate"].ToObject<DateTime?>();
                if (dtFrom != null)
                {
                    fromDate = (DateTime)dtFrom;
                }
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtTo = conditions["endDate"].ToObject<DateTime?>();
                if (dtTo != null)
                {
                    if (DateTime.Compare((DateTime)dtTo, DateTime.Now.Date) >= 0 && time != null)
                    {
                        toDate = (DateTime)time;
                    }
                    else
                    {
                        toDate = ((DateTime)dtTo).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            param.Add(new SqlParameter("@from", fromDate));
            param.Add(new SqlParameter("@to", toDate));
            //销售员编号
            if (conditions.ContainsKey("saleId"))
            {
                param.Add(new SqlParameter("@sale_man_list", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                param.Add(new SqlParameter("@sale_man_list", "%"));
            }
            if (conditions.ContainsKey("branchNo"))
            {
                param.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                param.Add(new SqlParameter("@branch_no", "%"));
            }
            return param;
        }

        protected override string GetSPSqlString()
        {
            // Named arguments bind each procedure argument to the parameter of the same name from
            // GetSPParams.
            return "exec pr_salesman_sales_analysis @from=@from,@to=@to,@branch_no=@branch_no,@sale_man_list=@sale_man_list;";
        }
        /// <summary>
        /// Reads the global temporary table ##RptVipSalemanSaleAnalysis. Query and CreateReportSum
        /// run this select in the same batch, right after the procedure call.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlSTR = string.Empty;
            OperGrantService operServ = new OperGrantService();
            List<PriceGrantType> priceRights = operServ.GetPriceRights(currentOperId);
            // Operators with price right B or E see the real profit_amt and profit_rate. All
            // others get 0.00 in both columns, so the column set, and the DTO mapping, stay the
            // same.
            if (priceRights.Contains(PriceGrantType.B) || priceRights.Contains(PriceGrantType.E))
            {
                sqlSTR = @"select 	
		                branch_no,	
		                branch_name	,
		                sale_id,
		                sale_name,
		                in_sale_day,
		                sale_amt,
		                day_sale_amt,
		                cust_num,
		                item_num,
		                vip_num,
		                profit_amt,
		                ret_amt,
		                sale_branch_rate,
		                ret_rate,
		                cust_price,
		                cust_item_avg,
		                profit_rate	 
	                from ##RptVipSalemanSaleAnalysis";
            }
            else
            {
                sqlSTR = @"select 	
		                branch_no,	
		                branch_name	,
		                sale_id,
		                sale_name,
		                in_sale_day,
		                sale_amt,
		                day_sale_amt,
		                cust_num,
		                item_num,
		                vip_num,
		                0.00 as profit_amt,
		                ret_amt,
		                sale_branch_rate,
		                ret_rate,
		                cust_price,
		                cust_item_avg,
		                0.00 as profit_rate	 
	                from ##RptVipSalemanSaleAnalysis";
            }

            return sqlSTR;
        }
        public override List<RptVipSalemanSaleAnalysisDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string tempSql = GetSPSqlString();
            // The time argument is passed as null, so an end day of today or later becomes that
            // day at 23:59:59 instead of the snapshot time.
            List<SqlParameter> param = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            //检查SQL语句
            if (string.IsNullOrEmpty(tempSql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);           // sql查询语句
            string filter = string.Empty;                                                                                           // 筛选条件
            string defaultSort = GetDefaultSort();                                                                                  // 默认排序规则
            var cond = GetParams(conditions, time);
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            //动态排序
            string strSort = defaultSort;
            // A caller's sort is used only if it holds just word characters, whitespace, commas
            // and dots. Anything else falls back to branch_no.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\s,\.]+$"))
            {
                strSort = sort;
            }
            //开始条数
            //结束条数
            string content = string.Format(@"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                tempSql,
                sql,
                strSort,
                string.IsNullOrEmpty(sort) ? "" : (asc == true ? "ASC" : "DESC"),
                string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter),
                beginPosition == null ? "" : string.Format(" AND rn >= {0}", beginPosition.Value),
                endPosition == null ? "" : string.Format(" AND rn <= {0}", endPosition.Value)
            );
            // Only the procedure parameters are bound. The CTE part of the batch uses no
            // parameters.
            var retSql = Repository.Database.SqlQuery<RptVipSalemanSaleAnalysisDTO>(content, param.ToArray());
            List<RptVipSalemanSaleAnalysisDTO> ret = retSql.ToList<RptVipSalemanSaleAnalysisDTO>();
            return ret;
        }

        /// <summary>
        /// Runs the same procedure-plus-CTE batch as Query, but selects one row with the row count
        /// and the aggregates from GetSumSqlString after the filter is applied. The row is read
        /// through ADO.NET into a DataTable.
        /// </summary>
        public override ReportSumDTO<RptVipSalemanSaleAnalysisDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptVipSalemanSaleAnalysisDTO> sumDto = new ReportSumDTO<RptVipSalemanSaleAnalysisDTO>();//返回值

            string tempSql = GetSPSqlString();
            List<SqlParameter> param = GetSPParams(conditions, null, currentOperId, currentBranchNo,isAreaLogin, currentAreaNo);
            //检查SQL语句
            if (string.IsNullOrEmpty(tempSql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);           // sql查询语句
            string sumSql = GetSumSqlString();                                                                                    // sum查询语句
            string filter = string.Empty;                                                                                           // 筛选条件
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string content = string.Format(@"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                tempSql,
                sql,
                string.IsNullOrEmpty(sumSql) ? "" : "," + sumSql,
                string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter)
            );
            //返回结果
            var sqlComm = new SqlCommand(content, Repository.Database.Connection as SqlConnection);
            sqlComm.Parameters.AddRange(param.ToArray());
            DataTable result = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter(sqlComm);
            // SqlDataAdapter.Fill opens the connection if it is closed and returns it to its
            // earlier state afterwards.
            adapter.Fill(result);
            // Only the first row is read. With no rows, total and the row values keep their
            // defaults, but time is still set.
            if (result != null && result.Rows.Count > 0)
            {
                DataRow drResult = result.Rows[0];
                sumDto.total = SIConverter.TryInt(drResult["total"]);
                SyncPropertyValue(sumDto.row, drResult);
                // The summary row is marked level 0.
                sumDto.row.level = 0;
            }

            sumDto.time = DateTime.Now;

            return sumDto;
        }

        protected override string GetSumSqlString()
        {
            // Counts and amounts are summed, but the rates and per-customer figures are plain
            // averages over the rows, not weighted. Two rows with ret_rate 0.1 and 0.3 give 0.2
            // whatever their sale_amt.
            return @"SUM(in_sale_day) AS in_sale_day,SUM(sale_amt) AS sale_amt,SUM(day_sale_amt) AS day_sale_amt,SUM(cust_num) AS cust_num,SUM(item_num) AS item_num,SUM(vip_num) AS vip_num,SUM(profit_amt) AS profit_amt,SUM(ret_amt) AS ret_amt,AVG(sale_branch_rate) AS sale_branch_rate
            ,AVG(ret_rate) AS ret_rate,AVG(cust_price) AS cust_price,AVG(cust_item_avg) AS cust_item_avg,AVG(profit_rate) AS profit_rate ";
        }

        protected override string GetDefaultSort()
        {
            // Used when the caller's sort is empty or fails the sort check in Query.
            return "branch_no";
        }
    }
}
