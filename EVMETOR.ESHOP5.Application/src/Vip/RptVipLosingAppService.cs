/*
 * Builds the SQL for a report of cards with status '0', showing the date of each card's latest
 * payment and optionally keeping only cards with no payment for a given number of days.
 * GetSqlString writes the query into one StringBuilder in three stages. First comes an inner
 * subquery over t_rm_vip_info with its filters and scoping. Then a closing paren, followed by a
 * LEFT JOIN to the latest t_rm_payflow date per card. Last is the optional days filter as the
 * outer WHERE. GetParams must supply every @name the text uses, and the sum and sort helpers name
 * output aliases.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    #region DTO
    /// <summary>
    /// One result row, named after the outer SELECT's aliases. card_type holds
    /// t_rm_vip_type.type_name, and last_consum is null for a card with no payment rows.
    /// </summary>
    public class RptVipLosingDTO : BaseReportDTO
    {
         

        /// <summary>
        /// 办理门店名称
        /// </summary>	
        public String branch_name { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>	
        public String card_type { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>	
        public String card_id { get; set; }
        /// <summary>
        /// 代码
        /// </summary>	
        public String card_no { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>	
        public String vip_name { get; set; }
        /// <summary>
        /// 入会日期
        /// </summary>	
        [JsonConverter(typeof(EvmetorDateTimeConverter))]	
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>	
        public Decimal? consum_amt { get; set; }
        /// <summary>
        /// 消减积分
        /// </summary>	
        public Decimal? dec_num { get; set; }
        /// <summary>
        /// 现有积分
        /// </summary>	
        public Decimal? now_acc_num { get; set; }
        /// <summary>
        /// 累计积分
        /// </summary>	
        public Decimal? acc_num { get; set; }
        /// <summary>
        /// 最后消费日期
        /// </summary>	
        [JsonConverter(typeof(EvmetorDateTimeConverter))]	
        public DateTime? last_consum { get; set; }
        /// <summary>
        /// 生日
        /// </summary>	
        [JsonConverter(typeof(EvmetorDateTimeConverter))]	
        public DateTime? birthday { get; set; }
        /// <summary>
        /// 性别
        /// </summary>	
        public String vip_sex { get; set; }
        /// <summary>
        /// 地址
        /// </summary>	
        public String vip_add { get; set; }
        /// <summary>
        /// 电话
        /// </summary>	
        public String vip_tel { get; set; }
    
        /// <summary>
        /// 电子邮件
        /// </summary>	
        public String vip_email { get; set; }
    
        /// <summary>
        /// 手机
        /// </summary>	
        public String mobile { get; set; }
    }
    #endregion
    /// <summary>
    /// Scoping here is written straight into the subquery's WHERE, and granted branches are mostly
    /// compared with the first four characters of a.branch_no.
    /// </summary>
    public class RptVipLosingAppService : BaseReportAppService<RptVipLosingDTO>
    {
        private Domain.Vip.Contract.IVipSettingService _sysVipSet;
         public RptVipLosingAppService()
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }
       
        /// <summary>
        /// Every fragment appended before the closing ") a" starts with AND and extends the inner
        /// WHERE a.card_status = '0'. That order is required: text appended after the paren falls
        /// outside the subquery, where only the outer aliases a and b exist.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {

            #region sql语句
            StringBuilder sbSql = new StringBuilder();
            // Both inner joins are LEFT, so a card with no matching branch or type row is still
            // listed with a null name. Totals are ISNULL(...,0), so a card with no amounts
            // contributes 0 to the sums.
            sbSql.Append(@"SELECT a.card_id, a.card_no, dbo.fn_getName_Tel_Show('0',a.vip_name ) as vip_name, a.oper_date, a.birthday, a.vip_sex, a.vip_add, dbo.fn_getName_Tel_Show('1',a.vip_tel ) as vip_tel,a.vip_email,
                    dbo.fn_getName_Tel_Show('1',a.mobile ) as mobile,
a.branch_name, a.card_type, a.consum_amt, a.dec_num, a.now_acc_num, a.acc_num,
b.last_consum
FROM (
  SELECT a.card_id, a.card_no, a.vip_name, a.oper_date, a.birthday, a.vip_sex, a.vip_add, a.vip_tel, a.vip_email, a.mobile,
  b.branch_name, c.type_name AS card_type,
  ISNULL(a.consum_amt, 0) AS consum_amt, ISNULL(a.dec_num, 0) AS dec_num,
  ISNULL(a.now_acc_num, 0) AS now_acc_num, ISNULL(a.acc_num, 0) AS acc_num
  FROM t_rm_vip_info a WITH(NOLOCK)
  LEFT JOIN t_bd_branch_info b WITH(NOLOCK) ON a.branch_no = b.branch_no
  LEFT JOIN t_rm_vip_type c WITH(NOLOCK) ON a.card_type = c.type_id
  WHERE a.card_status = '0'
");
            #endregion
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbSql.Append("AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbSql.Append("AND a.oper_date <= @endDate ");
            }
            // A prefix LIKE on the card's own branch_no; GetParams appends the '%'.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSql.Append("AND a.branch_no LIKE @branch_no ");//将条件赋值到SQL中
            }
            // For operators other than "1001", scoping tries sale_flag first, then a card-type
            // list from the settings service, then branch rules chosen by login branch and trade
            // type.
            if (currentOperId != "1001")
            {
                //获取权限
                string grantBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbSql.Append("AND a.sale_id = @sale_id ");
                }
                else
                {
                    string use_card_type = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(use_card_type))
                            sbSql.AppendFormat("AND a.card_type IN ({0}) ", use_card_type);
                        else if (!string.IsNullOrEmpty(grantBranchStr))
                            sbSql.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", grantBranchStr);
                        else
                            sbSql.Append("AND 1 = 2 ");
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(use_card_type))
                            sbSql.AppendFormat("AND a.card_type IN ({0}) ", use_card_type);
                        else if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly must be present on this path because it is indexed
                            // directly. grantBranchStr sits inside IN (...) here, so it may hold
                            // several comma-separated codes.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//非存在会员
                            {
                                sbSql.AppendFormat(@"AND (b.isviponly = '0'
OR LEFT(a.branch_no, 4) IN (
  SELECT branch_no FROM t_bd_branch_info
  WHERE branch_header IN ({0})
  OR (trade_type = '1' AND branch_no IN ({0})) )
)", grantBranchStr);
                            }
                            else//存在会员
                            {
                                sbSql.AppendFormat(@"AND LEFT(a.branch_no, 4) IN (
SELECT branch_no FROM t_bd_branch_info
WHERE branch_header IN ({0})
OR (trade_type = '1' AND branch_no IN ({0})) )", grantBranchStr);
                            }
                        }
                        else
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//非存在会员
                            {
                                sbSql.Append("AND b.isviponly = '0' ");
                            }
                            else//存在会员
                            {
                                sbSql.AppendFormat("AND b.isviponly = '1' AND a.branch_no IN ({0}) ", grantBranchStr);
                            }
                        }
                    }
                }
                //条件为 自营门店  或则 会务人员  且设置不包含其他门店会员数据
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // This restriction is ANDed on top of whatever was added above, including in
                    // the sale_flag and card-type cases. When setting vip_otherbranch_qty reads
                    // "0" or IsVipOnly is "1", cards must belong to granted branches, or, for a
                    // header branch, to the branches under them. An empty grant list gives AND 1 =
                    // 2. IsVipOnly is read only when the setting is not "0".
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" ||
                        conditions["IsVipOnly"].ToObject<string>().Trim() == "1")//存在会员
                    {
                        if (!string.IsNullOrEmpty(grantBranchStr))
                        {
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sbSql.AppendFormat(@"AND LEFT(a.branch_no, 4) IN (
SELECT branch_no FROM t_bd_branch_info
WHERE branch_header IN ({0})
OR (trade_type = '1' AND branch_no IN ({0})) )", grantBranchStr);
                            }
                            else
                            {
                                sbSql.AppendFormat("AND LEFT(a.branch_no, 4) IN ({0}) ", grantBranchStr);
                            }
                        }
                        else
                        {
                            sbSql.Append("AND 1 = 2 ");
                        }
                    }
                }
            }
            #region sql语句1
            // Closes the subquery, then attaches the latest payment date per card. Cards without
            // payments keep last_consum null through the LEFT JOIN.
            sbSql.Append(@") a
LEFT JOIN (
  SELECT card_id, MAX(oper_date) AS last_consum
  FROM t_rm_payflow WITH(NOLOCK)
  WHERE ISNULL(card_id, '') <> ''
  GROUP BY card_id
) b ON a.card_id = b.card_id
");
            #endregion
            // Only a positive whole number adds the outer WHERE, and tempDays is an int, so only
            // digits enter the text. Example: days 30 keeps cards whose last payment is at least
            // 30 days before now, plus cards with no payment at all. A value of 0 or less adds
            // nothing.
            if (conditions.ContainsKey("days") && !string.IsNullOrEmpty(conditions["days"].ToObject<string>().Trim()))
            {
                if (conditions["days"].ToObject<int?>().HasValue)
                {
                        var days = conditions["days"].ToString();
                        int tempDays = 0;
                        int.TryParse(days, out tempDays);
                        if (tempDays > 0)
                        {
                            sbSql.AppendFormat("WHERE b.last_consum <= DATEADD(day, -{0}, GETDATE()) OR b.last_consum IS NULL ", tempDays);
                        }
                }
            }
            return sbSql.ToString();
        }

        /// <summary>
        /// Totals only consum_amt and now_acc_num, by their output aliases.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(consum_amt) AS consum_amt,SUM(now_acc_num) AS now_acc_num ";
        }

        /// <summary>
        /// Only the date, branch and sale_id values are parameters, since days is written into the
        /// text. endDate becomes time when the end day is today or later and time is given,
        /// otherwise 23:59:59 of that day.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listSqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                var beginTime = new DateTime(1900, 1, 1, 0, 0, 0);//当time为null时,设置默认最小时间
                if (dt.HasValue)
                {
                    beginTime = dt.Value;
                }
                //开始时间
                listSqlParams.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["endDate"].ToObject<DateTime?>();
                var endTime = new DateTime(9999, 1, 1, 0, 0, 0);//当time为null时,设置默认最大时间
                if (dt.HasValue)
                {

                    //查询日期为当天的，取当前时间
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                //结束时间
                listSqlParams.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                listSqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // When sale_id is absent, @sale_id is '' and matches only cards whose sale_id is an
            // empty string.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                listSqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return listSqlParams;
        }

        /// <summary>
        /// Sorts by output aliases of the outer SELECT.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id asc,vip_name asc";
        }
    }
}
