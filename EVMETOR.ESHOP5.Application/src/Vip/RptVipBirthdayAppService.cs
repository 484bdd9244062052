/*
 * Builds the SQL for a birthday report of VIP members whose card_status is '0'. Members can be
 * matched by calendar month, by a single month-day, or by a window of days starting today, and
 * members flagged '1' in bth_flag (lunar) are handled separately from solar ones. GetSqlString
 * assembles the SELECT and a WHERE clause from the conditions dictionary and from the operator's
 * branch and card-type scope. GetParams supplies the @branch_no, @card_type and @sale_id
 * placeholders that clause may contain, so the two methods must test the same conditions.
 * GetSumSqlString and GetDefaultSort use the SELECT's aliases, and RptVipBirthdayDTO has
 * properties with the same names.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 生日提醒表 应用层实现
    /// </summary>
    public class RptVipBirthdayAppService : BaseReportAppService<RptVipBirthdayDTO>
    {
        /// <summary>
        /// Settings service that supplies the card-type list for the operator's scope in
        /// GetSqlString; it is created directly in the constructor.
        /// </summary>
        IVipSettingService _sysVipSet;
        public RptVipBirthdayAppService()
        {
             _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }
        #region override
        /// <summary>
        /// Dates and numbers from the conditions are formatted straight into the SQL text, while
        /// card_type, branch_no and sale_id reach it only through parameters that GetParams builds.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            const string sql = @"
SELECT  ( CASE ISNULL(a.bth_flag, '0')
            WHEN '0' THEN '公历'
            WHEN '1' THEN '农历'
            ELSE ''
          END ) AS bth_flagname ,
        a.card_id ,
        a.card_no ,
        dbo.fn_get_card_type_name(a.card_type) AS card_type ,
         dbo.fn_getName_Tel_Show('0',a.vip_name ) as vip_name,
        a.vip_sex ,
        a.vip_add ,
        a.live_place ,
        a.vip_zip ,
        dbo.fn_getName_Tel_Show('1',a.vip_tel ) as vip_tel,
        a.vip_email ,
        a.vip_tax ,
        a.card_status ,
        a.oper_id ,
        a.oper_date ,
        a.vip_start_date ,
        a.vip_end_date ,
        a.birthday ,
        dbo.fn_getName_Tel_Show('1',a.mobile ) as mobile,
        a.memo ,
        a.branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        ISNULL(a.acc_num,0) - ISNULL(a.dec_num,0)  AS now_acc_num ,
        ISNULL(a.acc_num, 0) AS acc_num ,
        ISNULL(a.dec_num, 0) AS dec_num
FROM    t_rm_vip_info a
        LEFT JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
{0}";
            // This fragment is always appended, so every later fragment starts with AND and the
            // builder is never empty when the WHERE clause is formed.
            StringBuilder whereBuilder = new StringBuilder();
            whereBuilder.Append("AND a.card_status = '0'");
            #region 生日日期的类型
            // A missing or blank dateType, or a value other than month, day or diffToday, adds no
            // birthday filter, so every active card in scope is listed.
            if (conditions.ContainsKey("dateType") && !string.IsNullOrEmpty(conditions["dateType"].ToObject<string>().Trim()))
            {
                var dateType = conditions["dateType"].ToObject<string>().Trim();
                switch (dateType)
                {
                    case "month":
                        if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
                        {
                            // The month must be 1 to 12, or the DateTime constructors below throw.
                            int month = conditions["month"].ToObject<int>();
                            var today = DateTime.Now;
                            DateTime firstMonth = new DateTime(today.Year, month, 1);
                            DateTime lastMonth = new DateTime(today.Year, month, DateTime.DaysInMonth(today.Year, month));

                            // cc and cc1 are the lunar dates of the first and last day of the
                            // chosen Gregorian month in the current year, so lunar members are
                            // matched on the lunar span that month covers.
                            ChineseCalendar cc = new ChineseCalendar(firstMonth);
                            ChineseCalendar cc1 = new ChineseCalendar(lastMonth);

                            var cy = cc.ChineseYear;
                            var cm = cc.ChineseMonth;
                            int s = 0;
                            // A start on day 29 or 30 of lunar month 2 is clamped to 29 when the
                            // lunar year number passes the Gregorian leap-year test, and to 28
                            // otherwise, so the string formed below remains a valid February date
                            // for SQL Server. Any other lunar day passes through unchanged.
                            if (cy % 400 == 0 || (cy % 4 == 0 && cy % 100 != 0))
                            {
                                if (cc.ChineseMonth == 2 && cc.ChineseDay >= 29)
                                {
                                    s = 29;
                                }
                                else
                                {
                                    s = cc.ChineseDay;
                                }
                            }
                            else
                            {
                                if (cc.ChineseMonth == 2 && cc.ChineseDay >= 29)
                                {
                                    s = 28;
                                }
                                else
                                {
                                    s = cc.ChineseDay;
                                }
                            }
                            // The same clamp is applied to the end of the span; e is later
                            // formatted with 23:59:59, so the whole last day is included.
                            var ey = cc1.ChineseYear;
                            var em = cc1.ChineseMonth;
                            int e=0;
                            //是否是闰年
                            if (ey % 400 == 0 || (ey % 4 == 0 && ey % 100 != 0))
                            {
                                if (cc1.ChineseMonth == 2 && cc1.ChineseDay >= 29)
                                {
                                    e = 29;
                                }
                                else
                                {
                                    e = cc1.ChineseDay;
                                }
                            }
                            else
                            {
                                if (cc1.ChineseMonth == 2 && cc1.ChineseDay >= 29)
                                {
                                    e = 28;
                                }
                                else
                                {
                                    e = cc1.ChineseDay;
                                }
                            }

                            // Solar members match on the Gregorian month alone. Lunar members have
                            // their birthday shifted into the lunar year of the range start and of
                            // the range end, then compared with the lunar start at midnight and the
                            // lunar end at 23:59:59. The stored lunar birthday is treated as a date
                            // with lunar month and day numbers.
                            whereBuilder.AppendFormat(@" AND ((DATEPART(MONTH,a.birthday)={0} AND ISNULL(a.bth_flag,'0')='0')
                                                        OR (((DATEADD(YEAR,DATEDIFF(YEAR,a.birthday,'{1}'),a.birthday) >= '{1}' AND DATEADD(YEAR,DATEDIFF(YEAR,a.birthday,'{1}'),a.birthday) <= '{2}')
                                                        OR (DATEADD(YEAR,DATEDIFF(YEAR,a.birthday,'{2}'),a.birthday) >= '{1}' AND DATEADD(YEAR,DATEDIFF(YEAR,a.birthday,'{2}'),a.birthday) <= '{2}')) AND ISNULL(a.bth_flag,'0')='1'))", month, string.Format("{0}-{1}-{2} 00:00:00.000", cy, cm, s), string.Format("{0}-{1}-{2} 23:59:59.000", ey, em, e));
                        }
                        break;
                    case "day":
                        if (conditions.ContainsKey("day") && !string.IsNullOrEmpty(conditions["day"].ToObject<string>().Trim()))
                        {
                            // These defaults (January 1) stay in force unless the value splits on
                            // '-' into exactly two parts.
                            int day = 1;
                            int month = 1;
                            #region 分割mm-dd
                            string monthAndDay = conditions["day"].ToObject<string>().Trim();
                            // Example: "3-15" gives month 3 and day 15, while "0315" yields one
                            // part and keeps the defaults. Each part goes through
                            // SIConverter.TryInt with 1 as its second argument.
                            var s = monthAndDay.Split('-');
                            if (s.Length == 2)
                            {
                                month = SIConverter.TryInt(s[0], 1);
                                day = SIConverter.TryInt(s[1], 1);
                            }
                            #endregion
                            var today = DateTime.Now;
                            // A pair that is not a real date in the current year, such as 2-30,
                            // makes this constructor throw.
                            DateTime begin = new DateTime(today.Year, month, day);
                            // Solar members must be born on this month and day. Lunar members must
                            // have a stored month and day equal to the lunar date that this
                            // Gregorian day falls on this year.
                            ChineseCalendar cc = new ChineseCalendar(begin);

                            whereBuilder.AppendFormat(@" AND ((DATEPART(MONTH,a.birthday)={0} AND DATEPART(DAY,a.birthday)={1} AND ISNULL(a.bth_flag,'0')='0') 
                                                        OR ( DATEPART(MONTH, a.birthday)={2} AND DATEPART(DAY,a.birthday)={3} AND ISNULL(a.bth_flag,'0')='1'))", month, day, cc.ChineseMonth, cc.ChineseDay);
                        }
                        break;
                    case "diffToday":
                        // When dayRange is missing or blank, no filter is added for this case.
                        int dayRange = 0;
                        if (conditions.ContainsKey("dayRange") && !string.IsNullOrEmpty(conditions["dayRange"].ToObject<string>().Trim()))
                        {
                            dayRange = conditions["dayRange"].ToObject<int>();
                            #region 跨年的情况
                            var today = DateTime.Now;
                            DateTime todayYMD = new DateTime(today.Year, today.Month, today.Day);
                            // sss and eee are "MM-dd" strings.
                            // right(convert(char(10),birthday,121),5) reduces each birthday to the
                            // same form, so string BETWEEN compares month and day in order.
                            String sss = todayYMD.ToString("MM-dd");

                            var dayAfter = today.AddDays(dayRange);
                            String eee = dayAfter.ToString("MM-dd");

                            ChineseCalendar todayC = new ChineseCalendar(today);
                            ChineseCalendar dayAfterC = new ChineseCalendar(today.AddDays(dayRange));
                            // The lunar bounds are zero-padded "MM-dd" strings built from the
                            // lunar month and day of today and of today plus dayRange, so string
                            // order follows month-day order.
                            string todayStr = todayC.ChineseMonth.ToString("00") + "-" + todayC.ChineseDay.ToString("00");
                            string dayAfterStr = dayAfterC.ChineseMonth.ToString("00") + "-" + dayAfterC.ChineseDay.ToString("00");
                            // If the window crosses the year end, the start string sorts after the
                            // end, the plain BETWEEN matches nothing, and the second branch splits
                            // the test into start..12-31 and 01-01..end. Example: today 12-28 with
                            // dayRange 7 gives '12-28' and '01-04', matching 12-28 to 12-31 and
                            // 01-01 to 01-04. The split needs dayRange above 0, so a range of 0
                            // matches only today's month-day.
                            whereBuilder.AppendFormat(@" and (
                          (
                           (
                            (right(convert(char(10),a.birthday,121),5) between '{0}' and '{1}') or 
                             (( '{0}' >= '{1}' and {4}>0 ) and 
                              (
                               (right(convert(char(10),a.birthday,121),5) between '{0}' and '12-31') or
                               (right(convert(char(10),a.birthday,121),5) between '01-01' and '{1}')
                              )
                             )
                            ) AND isnull(a.bth_flag,'0')='0' 
                          ) OR
                          (
                           (
                            (right(convert(char(10),a.birthday,121),5) between '{2}' and '{3}') or 
                             (
                              ('{2}' >= '{3}' and {4}>0 ) and 
                               (
                                (right(convert(char(10),a.birthday,121),5) between '{2}' and '12-31') or
                                (right(convert(char(10),a.birthday,121),5) between '01-01' and '{3}')
                               )
                              )
                             ) AND isnull(a.bth_flag,'0')='1' 
                            )
                          ) ", sss, eee, todayStr, dayAfterStr, dayRange);
                            #endregion
                        }
                        break;
                }
            }
            #endregion
            #region 卡类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // GetParams sets the parameter to the trimmed value plus "%", so card_type is
                // matched by prefix; branch_no below is matched the same way.
                whereBuilder.Append(" AND a.card_type LIKE @card_type");
            }
            #endregion
            #region 发卡机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.branch_no LIKE @branch_no");
            }
            #endregion

            // Operator id "1001" skips all of the scope rules below; any other operator is
            // narrowed by them.
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,false);
                // With sale_flag true, rows are limited to the @sale_id that GetParams adds, and
                // the card-type and branch rules are skipped.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereBuilder.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    // cardTypes is placed directly inside IN(...), so it must already be in SQL
                    // list form. When it is non-empty, it takes precedence over branch-based
                    // scoping in both branches below.
                    var cardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // On branch "0000" with an area login, the card-type list is tried first, then
                    // the four-character branch prefixes in grantBranch; if both are empty, "1=2"
                    // returns no rows. Branch "0000" without an area login adds no restriction.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            whereBuilder.Append(" and a.card_type in (" + cardTypes + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranch))
                        {
                            whereBuilder.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            whereBuilder.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            whereBuilder.Append(" and a.card_type in (" + cardTypes + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly is read without ContainsKey, so this path needs that
                            // condition or the dictionary throws KeyNotFoundException. The value
                            // "0" also admits branches whose isviponly is '0'. Otherwise only
                            // branches whose branch_header is grantBranch, or the grantBranch
                            // branch itself with trade_type '1', qualify; grantBranch is inserted
                            // as a single value after "=".
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                whereBuilder.Append(" AND ( b.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                            }
                            else
                            {
                                whereBuilder.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                        }
                        else
                        {
                            // This also needs IsVipOnly. The value "0" keeps rows whose branch has
                            // isviponly '0' with no branch-list check; any other value requires
                            // isviponly '1' and a branch_no in grantBranch.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                whereBuilder.Append(" AND b.isviponly='0'");

                            }
                            else
                            {
                                whereBuilder.Append(" AND b.isviponly='1'");
                                whereBuilder.Append(" AND a.branch_no IN(" + grantBranch + ")");
                            }
                        }
                    }
                }
            }
            // Because of the card-status fragment, this always yields " WHERE 1=1 AND ...", which
            // replaces {0} after the LEFT JOIN.
            string where = whereBuilder.Length > 0 ? String.Format(" WHERE 1=1 {0}",whereBuilder.ToString()) : "";
            var sqlString = string.Format(sql, where);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // Per row, now_acc_num is acc_num minus dec_num with NULLs read as 0, so its total
            // equals the acc_num total minus the dec_num total.
            return @"SUM(acc_num) AS acc_num,SUM(dec_num) AS dec_num,SUM(now_acc_num) AS now_acc_num";
        }

        /// <summary>
        /// The time argument is not read; each parameter is added under the same test that makes
        /// GetSqlString emit its placeholder.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // @sale_id is added whenever sale_flag is true, including for operator "1001",
                // whose SQL has no such placeholder. A missing key or a null value becomes an
                // empty string.
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                paras.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }
            return paras;
        }

        protected override string GetDefaultSort()
        {
            // card_id and vip_name break ties between members with the same birthday.
            return @"birthday asc,card_id asc,vip_name asc";
        }

        #endregion
    }

    /// <summary>
    /// Row of the birthday report, with property names equal to the query's column aliases. The
    /// three amounts are nullable, but the query returns 0 in place of NULL.
    /// </summary>
    public class RptVipBirthdayDTO : BaseReportDTO
    {
        public string bth_flagname { get; set; }

        public string card_id { get; set; }

        public string card_no { get; set; }

        public string card_type { get; set; }

        public string branch_name { get; set; }

        public string vip_name { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday { get; set; }

        public string vip_sex { get; set; }

        public string vip_add { get; set; }

        public string vip_zip { get; set; }

        public string vip_tel { get; set; }

        public string vip_email { get; set; }

        public string mobile { get; set; }

        public string memo { get; set; }

        public decimal? acc_num { get; set; }

        public decimal? dec_num { get; set; }

        public decimal? now_acc_num { get; set; }
    }
}
