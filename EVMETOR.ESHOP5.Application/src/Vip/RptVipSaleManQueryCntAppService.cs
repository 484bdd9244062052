/*
 * Builds a SQL Server query that counts salesman flow rows per salesman and per calendar day, plus
 * the parameters for it. GetSqlString adds a WHERE clause for each filled-in filter, and GetParams
 * adds the matching parameter under the same test. The two must change together, or the query will
 * name a parameter that was never supplied. GetSumSqlString and GetDefaultSort provide the total
 * column and the default order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleManQueryCntAppService : BaseReportAppService<RptVipSaleManQueryCntDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptVipSaleManQueryCntAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each flow row counts once through sum(1). The oper_date column is cut to its first
            // 10 characters of style 120 (yyyy-mm-dd), so all flows of one salesman on one day
            // group into a single row.
            string sqlSTR = @"
					select sm.sale_id, sm.sale_name, convert(varchar(10),rvm.oper_date,120) as oper_date , sum(1) as vip_cnt 
					from t_rm_saleman as sm 
					inner join t_rm_vip_saleman_flow as rvm on sm.sale_id = rvm.sale_id 
					where 1=1 {0}
					group by sm.sale_id, sm.sale_name, convert(varchar(10),rvm.oper_date,120)
				";
            StringBuilder whereSqlSTR = new StringBuilder();
            // A filter counts only when its key exists and its text is non-empty after trimming. A
            // blank value adds no clause, and GetParams then adds no parameter either.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND rvm.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND rvm.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereSqlSTR.Append(" AND (sm.sale_id LIKE @sale_man)");
            }
            // Only operators other than 1001 can be narrowed to a single salesman with sale_flag.
            // For 1001 the flag adds no clause, even though GetParams still supplies @sale_id.
            if (currentOperId != "1001")//超级管理员
            {
                //独立管理看总部
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereSqlSTR.Append(" and( sm.sale_id = @sale_id ) ");
                }
            }
            // The leading space keeps the first AND apart from "1=1" when the clauses are put into
            // the {0} slot.
            string strWhereSql = whereSqlSTR.Length > 0 ? string.Format(" {0}", whereSqlSTR.ToString()) : "";
            string sql = string.Format(sqlSTR, strWhereSql);
            return sql;
        }

        /// <summary>
        /// The alias vip_cnt matches the column name produced by GetSqlString, so the total is the
        /// sum of the per-day counts.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(vip_cnt) AS vip_cnt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If beginDate does not convert to a date, the lower bound falls back to
                // 1900-01-01, so the clause keeps every row.
                DateTime? dtFrom = conditions["beginDate"].ToObject<DateTime?>();
                DateTime fromDate = new DateTime(1900, 1, 1, 0, 0, 0);// 开始日期
                if (dtFrom != null)
                {
                    fromDate = (DateTime)dtFrom;
                }
                param.Add(new SqlParameter("@beginDate", fromDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtTo = conditions["endDate"].ToObject<DateTime?>();

                DateTime toDate = new DateTime(9999, 1, 1, 0, 0, 0);                    //结束日期
                if (dtTo != null)
                {
                    // When the end day is today or later and a time snapshot is given, that exact
                    // time becomes the bound. Otherwise the bound is the last second of the end
                    // day: a past day D becomes D 23:59:59.
                    if (DateTime.Compare((DateTime)dtTo, DateTime.Now.Date) >= 0 && time != null)
                    {
                        toDate = (DateTime)time;
                    }
                    else
                    {
                        toDate = ((DateTime)dtTo).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", toDate));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match, so "01" matches sale_id 01, 012, 013
                // and so on.
                param.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing or null sale_id becomes an empty string, so the equality clause
                // matches only a salesman whose id is empty.
                param.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : ""));
            }

            return param;
        }

        /// <summary>
        /// The value is the day text, so descending order lists the newest day first, because
        /// yyyy-mm-dd text sorts in date order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date desc";
        }
    }
}
