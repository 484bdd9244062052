/*
 * Builds the gift certificate usage analysis report. GetSPParams turns the request conditions into
 * parameters for the pr_certificate_use_analysis procedure. Query and CreateReportSum each send
 * that exec in one batch with a select over the ##RptVipGiftCertificateUseAnalysis table. Query
 * wraps the select in CTEs that add a ROW_NUMBER for sorting, the optional filter and a row
 * window, then maps the rows onto RptVipGiftCertificateUseAnalysisDTO. CreateReportSum runs the
 * same select through a count and column sums to fill a ReportSumDTO, and a separate lookup pages
 * through certificate types whose numbers the system generates.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员礼品证使用卡券分析
    /// </summary>
    public class RptVipGiftCertificateUseAnalysisAppService : BaseReportAppService<RptVipGiftCertificateUseAnalysisDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var prams = new List<SqlParameter>();

            // A key whose value trims to empty is treated like a missing key and gets the 1900
            // default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    from = beginDate.Value;
                }
                prams.Add(new SqlParameter("@from", from));
            }
            else
            {
                prams.Add(new SqlParameter("@from", new DateTime(1900, 1, 1, 0, 0, 0)));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime to = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)//如果结束日期为当天，把往前的时间推迟到昨天
                {
                    // When the end date is today or later and a cut-off time was supplied, that
                    // time bounds the range instead of the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        to = time.Value;
                    }
                    else
                    {
                        // Otherwise the end date, taken as midnight, is pushed to 23:59:59 of the
                        // same day so the whole day is included.
                        to = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                prams.Add(new SqlParameter("@to", to));
            }
            else
            {
                prams.Add(new SqlParameter("@to", new DateTime(9999, 1, 1, 0, 0, 0)));
            }

            // Plan number and coupon type are prefix matches: a value of AB becomes AB%, and a
            // missing key becomes %, which matches any value.
            if (conditions.ContainsKey("planNo"))
            {
                prams.Add(new SqlParameter("@vmplan_no", conditions["planNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                prams.Add(new SqlParameter("@vmplan_no", "%"));
            }

            if (conditions.ContainsKey("couponType"))
            {
                prams.Add(new SqlParameter("@gift_type_id", conditions["couponType"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                prams.Add(new SqlParameter("@gift_type_id", "%"));
            }

            // The type flag is passed as given, with no trimming or wildcard; a missing key sends
            // SQL NULL.
            if (conditions.ContainsKey("typeFlag"))
            {
                prams.Add(new SqlParameter("@type_flag", conditions["typeFlag"].ToObject<string>()));
            }
            else
            {
                prams.Add(new SqlParameter("@type_flag", DBNull.Value));
            }

            return prams;
        }

        protected override string GetSPSqlString()
        {
            // The exec uses named arguments, so the parameter list bound with it must supply every
            // @name listed here, as GetSPParams does.
            return "exec pr_certificate_use_analysis @from=@from,@to=@to,@gift_type_id=@gift_type_id,@type_flag=@type_flag,@vmplan_no=@vmplan_no;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            return @"select 
                        gifttype_id as cert_code,
			            gifttype_name as cert_memo,
			            limit_goods,
			            limit_goodstype,
                        case when limit_goods=0 then '通用券' when limit_goodstype='I' then '单品券' when limit_goodstype='C' then '品类券' else '品牌券' end as type_flag,
			            send_num,
			            use_num,
			            case send_num when 0 then 0 else ROUND(use_num/send_num,4) end as use_num_percent,
			            use_amt,
			            sale_amt,
			            case sale_amt when 0 then 0 else ROUND(use_amt/sale_amt,4) end as use_amt_percent,
			            branch_num,
			            send_cust_num,
			            use_cust_num,
			            notuse_vip_num
                    from ##RptVipGiftCertificateUseAnalysis";
        }

        protected override string GetSumSqlString()
        {
            // Aggregate columns appended after COUNT(1) in CreateReportSum. The ratios are
            // recomputed from the summed counts and amounts rather than by summing per-row ratios:
            // rows with 30 of 120 and 10 of 80 give 40 of 200. isnull turns an all-null sum into 0
            // so the case takes the 0 branch.
            return @"sum(send_num) as send_num,
			        sum(use_num) as use_num,
                    case when isnull(sum(send_num),0)=0 then 0 else round(isnull(sum(use_num),0)/isnull(sum(send_num),0),4) end as use_num_percent,
			        sum(use_amt) as use_amt,
			        sum(sale_amt) as sale_amt,
                    case when isnull(sum(sale_amt),0)=0 then 0 else round(isnull(sum(use_amt),0)/isnull(sum(sale_amt),0),4) end as use_amt_percent,
                    sum(branch_num) as branch_num,
			        sum(send_cust_num) as send_cust_num,
			        sum(use_cust_num) as use_cust_num,
			        sum(notuse_vip_num) as notuse_vip_num";
        }

        protected override string GetDefaultSort()
        {
            // Used when the caller gives no sort, or one that fails the pattern check in Query.
            return "cert_code asc";
        }

        /// <summary>
        /// Builds one SQL batch: the exec, then a CTE det over GetSqlString, then ret, which
        /// numbers det's rows in the chosen order after the filter, and finally the rows whose
        /// number falls in the requested window.
        /// </summary>
        public override List<RptVipGiftCertificateUseAnalysisDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var spSqlString = GetSPSqlString();
            // Passes null as the time, so GetSPParams extends an end date of today or later to
            // 23:59:59 instead of a cut-off time.
            var spSqlPrams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var prams = GetParams(conditions, time);
            var defaultSort = GetDefaultSort();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                // The filter text goes through SafeFilter before being spliced after AND inside
                // ret, so it applies before numbering and the window counts only matching rows.
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            var sortTemp = defaultSort;
            // A caller sort is used only if it is made of word characters, whitespace, commas and
            // dots; anything else falls back to the default.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\s,\.]+$"))
            {
                sortTemp = sort;
            }
            // ASC or DESC is added only when the caller passed a sort. Positions are inclusive row
            // numbers starting at 1: beginPosition 21 and endPosition 40 return rows 21 to 40, and
            // a null bound leaves that end open.
            var newSqlString = string.Format("{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                spSqlString,
                sqlString,
                sortTemp,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                );
            // Only the procedure parameters are bound; they serve the exec at the head of the
            // batch.
            var query = Repository.Database.SqlQuery<RptVipGiftCertificateUseAnalysisDTO>(newSqlString, spSqlPrams.ToArray());
            var rows = query.ToList();
            return rows;
        }

        /// <summary>
        /// Runs the same exec and select as Query but with no sorting or paging. It counts the
        /// filtered rows as total, adds the GetSumSqlString columns, and uses the first result row
        /// to fill sum.row.
        /// </summary>
        public override ReportSumDTO<RptVipGiftCertificateUseAnalysisDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sum = new ReportSumDTO<RptVipGiftCertificateUseAnalysisDTO>();

            var spSqlString = GetSPSqlString();
            var spSqlPrams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var sumCulumns = GetSumSqlString();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            var newSqlString = string.Format("{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                spSqlString,
                sqlString,
                !string.IsNullOrEmpty(sumCulumns) ? ("," + sumCulumns) : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""
                );

            // A raw SqlCommand and a DataTable are used because the result holds total plus
            // aggregate columns rather than the DTO shape. SqlDataAdapter.Fill opens the
            // connection if it is closed and closes it again.
            var conn = (Repository.Database.Connection as SqlConnection);
            var cmd = new SqlCommand(newSqlString, conn);
            cmd.Parameters.AddRange(spSqlPrams.ToArray());

            var sumTable = new DataTable();
            var apter = new SqlDataAdapter(cmd);
            apter.Fill(sumTable);
            if (sumTable != null && sumTable.Rows.Count > 0)
            {
                var r = sumTable.Rows[0];
                // total comes from COUNT(1); the row is then handed to SyncPropertyValue together
                // with sum.row, and that row's level is set to 0.
                sum.total = SIConverter.TryInt(r["total"]);
                SyncPropertyValue(sum.row, r);
                sum.row.level = 0;
            }

            // The timestamp is set even when no row came back.
            sum.time = DateTime.Now;
            return sum;
        }

        /// <summary>
        /// 券号由系统生成(gen_type 不为 0，非手工录入)的券种，按券种代码或描述过滤
        /// </summary>
        public List<CouponTypeDTO> GetSystemGeneratesNumberOfCouponTypes(string query, int? pageIndex, int? pageSize, out int total)
        {
            // A type qualifies when at least one t_rm_giftcert_genset row with its cert_code has a
            // gen_type other than "0". Because the test is an Any over the base table, a type with
            // several such rows is still returned once.
            var types = from g in Repository.t_rm_giftcert_baseinfo
                        where Repository.t_rm_giftcert_genset.Any(s => s.cert_code == g.cert_code && s.gen_type != "0")
                        select g;
            // The search text is trimmed and matched as a substring of either the code or the
            // memo.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                string text = query.Trim();
                types = types.Where(g => g.cert_code.Contains(text) || g.memo.Contains(text));
            }
            // total counts every match before paging, so the caller can work out the number of
            // pages.
            total = types.Count();
            var ordered = types.OrderBy(g => g.cert_code).AsQueryable();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex starts at 1: page 3 with size 20 skips 40 rows and takes 20. Paging
                // happens only when both values are given; otherwise every match is returned in
                // code order.
                ordered = ordered.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            // Rows are materialised first, so the cert_type label mapping runs in memory: 0 is
            // cash voucher, 1 is claim voucher, 2 is discount voucher, and anything else is
            // unknown. cert_amt fills both cert_amt and FaceValue.
            return ordered.ToList().Select(g => new CouponTypeDTO
            {
                id = g.cert_code,
                name = g.cert_type.Trim() == "0" ? "代金券" : (g.cert_type.Trim() == "1" ? "领用券" : (g.cert_type.Trim() == "2" ? "折扣券" : "未知券类型")),
                memo = g.memo,
                cert_amt = g.cert_amt,
                FaceValue = g.cert_amt
            }).ToList();
        }
    }


    /// <summary>
    /// 会员礼品证使用卡券分析DTO
    /// </summary>
    public class RptVipGiftCertificateUseAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡券类型
        /// </summary>
        public string cert_code { get; set; }
        /// <summary>
        /// 券名称
        /// </summary>
        public string cert_memo { get; set; }
        /// <summary>
        /// 限购标识
        /// </summary>
        public string limit_goods { get; set; }
        /// <summary>
        /// 限购类型
        /// </summary>
        public string limit_goodstype { get; set; }
        /// <summary>
        /// 券类型
        /// </summary>
        public string type_flag { get; set; }
        /// <summary>
        /// 发行数
        /// </summary>
        public decimal send_num { get; set; }
        /// <summary>
        /// 使用数
        /// </summary>
        public decimal use_num { get; set; }
        /// <summary>
        /// 使用比例(使用数/发行数)
        /// </summary>
        public decimal use_num_percent { get; set; }
        /// <summary>
        /// 使用额
        /// </summary>
        public decimal use_amt { get; set; }
        /// <summary>
        /// 带券销售额
        /// </summary>
        public decimal sale_amt { get; set; }
        /// <summary>
        /// 使用比例(使用额/带券销售额)
        /// </summary>
        public decimal use_amt_percent { get; set; }
        /// <summary>
        /// 使用商场数
        /// </summary>
        public decimal branch_num { get; set; }
        /// <summary>
    	/// 获券会员数
    	/// </summary>
        public decimal send_cust_num { get; set; }
        /// <summary>
    	/// 用券会员数
    	/// </summary>
        public decimal use_cust_num { get; set; }
        /// <summary>
    	/// 未使用券会员数    	
    	/// </summary>
        public decimal notuse_vip_num { get; set; }
    }
}
