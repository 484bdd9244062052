using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptRoutingStockQueryDOAppService : BaseReportAppService<RptRoutingStockQueryDODTO>
    {

        protected override string GetSumSqlString()
        {
            string sumSqlStr = @" sum(real_qty) as real_qty,sum(real_amt) as real_amt,
                      sum(order_qty) as order_qty,sum(order_amt) as order_amt,
                      sum(routing_do_qty) as routing_do_qty,sum(routing_do_amt) as routing_do_amt
                   ";

            return sumSqlStr;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);

                if (_beginDate != null)
                {
                    beginDate = _beginDate.Value;
                }

                lst.Add(new SqlParameter("@beginDate", beginDate));

            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (_endDate.HasValue)
                {
                    if (DateTime.Compare(_endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue) //包含今天，使用最新的日期
                        endDate = time.Value;
                    else
                        endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }


                lst.Add(new SqlParameter("@endDate", endDate));

            }



            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }


            return lst;
        }

        protected override string GetDefaultSort()
        {
            return "sheet_no asc,branch_no asc,item_no asc,item_barcode asc";
        }

        public override List<RptRoutingStockQueryDODTO> Query(int? beginPosition,
            int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {


            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> lst = GetParams(conditions, time);

            if (lst == null || lst.Count == 0)
            {
                lst = new List<SqlParameter>();
            }

            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = conditions["filter"].ToObject<string>();
            }

            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\s,\.\[\]]+$"))
            {
                sort = null;
            }

            string sortField = defaultSort;
            if (!string.IsNullOrEmpty(sort))
            {
                sortField = sort;
            }

            string sql = string.Format(@"set ARITHABORT ON;  {0}, ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                sqlStr, sortField, !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "",
                !string.IsNullOrEmpty(filter) ? string.Format(@"AND {0}", filter) : "", beginPosition != null ? string.Format(@" AND rn >= {0}", beginPosition.Value) : "",
                endPosition != null ? string.Format(@" AND rn <= {0}", endPosition.Value) : "");

            var q = Repository.QueryReadUncommitted<RptRoutingStockQueryDODTO>(sql, lst.ToArray());

            DtbHanddler(q, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);


            return q;
        }


        public override ReportSumDTO<RptRoutingStockQueryDODTO> CreateReportSum(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptRoutingStockQueryDODTO> e = new ReportSumDTO<RptRoutingStockQueryDODTO>();
            DataTable dtb = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dtb != null && dtb.Rows.Count > 0)
            {
                DataRow dr = dtb.Rows[0];
                e.total = dr["total"].TryInt();
                SyncPropertyValue(e.row, dr);
                e.row.level = 0;
            }

            e.time = DateTime.Now;

            return e;
        }

        protected DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSqlStr = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = conditions["filter"].ToObject<string>();
            }
            List<SqlParameter> lst = GetParams(conditions, null);


            if (lst == null || lst.Count == 0)
            {
                lst = new List<SqlParameter>();
            }

            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string sql = string.Format(@"set ARITHABORT ON; {0} SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ",
                sqlStr, !string.IsNullOrEmpty(sumSqlStr) ? "," + sumSqlStr : "",
                !string.IsNullOrEmpty(filter) ? string.Format(@"AND {0}", filter) : "");


            DataTable dtb = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, lst.ToArray());

            return dtb;
        }



    }
}
