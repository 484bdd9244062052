/*
 * Builds the summary query for active member cards opened within a date range. For each member it
 * shows the first, second, third and last consumption dates held in the repurchase-plan row, plus
 * the branch name where each of those sales took place. Parameter building and filters match the
 * detail report: GetParams and GetSqlString check the same condition keys in the same way, so each
 * LIKE or span clause has its SqlParameter. Only the selected columns differ; each of the four
 * dates drives one correlated branch lookup.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipConsumeQuerySummaryAppService : BaseReportAppService<RptVipConsumeQuerySummaryDTO>
    {
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // These fallbacks cover a missing or blank bound, so both date parameters are always
            // present and an open range spans 1900 to 9999.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begTimeTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (begTimeTemp.HasValue)
                {
                    beginDate = begTimeTemp.Value;
                }
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTimeTemp = conditions["endDate"].ToObject<DateTime?>();
                if (endTimeTemp.HasValue)
                {
                    // An end day on or after today becomes the caller's time when one is given.
                    // Every other end day, including today when no time is given, is extended to
                    // 23:59:59 so the full day is included.
                    if (endTimeTemp.Value.CompareTo(DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTimeTemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@beginDate", beginDate));
            paramList.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branchNo") && !string.IsNullOrEmpty(conditions["branchNo"].ToObject<string>().Trim()))
            {
                // The appended % turns each text filter into a prefix match after trimming; saleId
                // "A1" also matches "A12".
                paramList.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrEmpty(conditions["saleId"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cardType") && !string.IsNullOrEmpty(conditions["cardType"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_type", conditions["cardType"].ToObject<string>().Trim() + "%"));
            }
            // The span value goes through ToObject<int>, so text that is not a number throws here.
            if (conditions.ContainsKey("span") && !string.IsNullOrWhiteSpace(conditions["span"].ToObject<string>()))
            {
                paramList.Add(new SqlParameter("@span", conditions["span"].ToObject<int>()));
            }
            return paramList;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlStr = new StringBuilder();
            // Each branch_* column takes the first sale flow for this card at exactly that date,
            // keeps the first four characters of its branch_no, and looks up that code in
            // t_bd_branch_info; a flow branch 010105 resolves through 0101. The column is '' when
            // its date is null and null when no flow or branch row matches. Left joins keep
            // members with no repurchase row, and their four dates come back null. Only status '0'
            // cards whose end day, compared as yyyymmdd text, is today or later pass.
            sqlStr.Append(@"SELECT
	                        v.card_id,
	                        t.[type_name] as card_type,
	                        dbo.fn_getName_Tel_Show('0',v.vip_name) as vip_name,
	                        v.card_no,
	                        v.oper_date,
                            b.branch_name,
	                        v.sale_id,
	                        s.sale_name,
	                        f.saledate_one,
	                        case when f.saledate_one is null then '' else 
                                (select branch_name from t_bd_branch_info where branch_no=(select top 1 left(branch_no,4) from t_rm_saleflow where card_id=v.card_id and oper_date=f.saledate_one)) end as branch_one,
	                        f.saledate_two,
	                        case when f.saledate_two is null then '' else 
                                (select branch_name from t_bd_branch_info where branch_no=(select top 1 left(branch_no,4) from t_rm_saleflow where card_id=v.card_id and oper_date=f.saledate_two)) end as branch_two,
	                        f.saledate_three,
	                        case when f.saledate_three is null then '' else 
                                (select branch_name from t_bd_branch_info where branch_no=(select top 1 left(branch_no,4) from t_rm_saleflow where card_id=v.card_id and oper_date=f.saledate_three)) end as branch_three,
	                        f.saledate_last,
	                        case when f.saledate_last is null then '' else 
		                        (select branch_name from t_bd_branch_info where branch_no=(select top 1 left(branch_no,4) from t_rm_saleflow where card_id=v.card_id and oper_date=f.saledate_last)) end as branch_last
                        FROM t_rm_vip_info v with(nolock)
                        left join t_vip_repurchase_plan_flow f with(nolock) on v.card_id = f.card_id
                        left join t_rm_vip_type t with(nolock) on v.card_type = t.[type_id]
                        left join t_rm_saleman s with(nolock) on s.sale_id = v.sale_id
                        left join t_bd_branch_info b  with(nolock) on v.branch_no=b.branch_no
                        WHERE ( v.card_status = '0' ) AND 
                            ( convert(char(10),v.vip_end_date,112) >= convert(char(10),getdate(),112)) AND 
	                        ( v.oper_date Between @beginDate and @endDate)");
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrEmpty(conditions["branchNo"].ToObject<string>().Trim()))
            {
                sqlStr.Append(" AND (v.branch_no like @branch_no) ");
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrEmpty(conditions["saleId"].ToObject<string>().Trim()))
            {
                sqlStr.Append(" AND (v.sale_id like @sale_id) ");
            }
            if (conditions.ContainsKey("cardType") && !string.IsNullOrEmpty(conditions["cardType"].ToObject<string>().Trim()))
            {
                sqlStr.Append(" AND (v.card_type like @card_type) ");
            }
            if (conditions.ContainsKey("span") && !string.IsNullOrWhiteSpace(conditions["span"].ToObject<string>()))
            {
                // AND binds tighter than OR, so a member with no last sale is measured by days
                // since opening and any other member by days since the last sale. For span 30, a
                // card opened 40 days ago with no sale stays in, and one with a sale 10 days ago
                // drops out.
                sqlStr.Append(" AND (f.saledate_last is null and DATEDIFF(day,v.oper_date,getdate()) >= @span or DATEDIFF(day,f.saledate_last,getdate()) >= @span) ");
            }
            return sqlStr.ToString();
        }

        protected override string GetSumSqlString()
        {
            // There is no totals query for this report.
            return string.Empty;
        }
        protected override string GetDefaultSort()
        {
            // This must name a column in the SELECT list; card_id is selected first.
            return "card_id";
        }
    }
}
