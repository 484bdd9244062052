/*
 * Builds the SQL for a per-card points report. Each card row from t_rm_vip_info carries its stored
 * totals, a current balance, and three totals summed from t_rm_vip_acclist by entry description,
 * and is returned as RptScoreQueryDTO. GetSqlString turns the request conditions and the caller's
 * operator, branch and area into WHERE clauses and fills them into a query template. GetParams
 * supplies the values for the @ names those clauses use, so both methods must test each condition
 * the same way. GetSumSqlString and GetDefaultSort give the columns to total and the row order.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Fills the query hooks of BaseReportAppService for the current-points report, with rows
    /// shaped as RptScoreQueryDTO.
    /// </summary>
    public class RptScoreQueryAppService : BaseReportAppService<RptScoreQueryDTO>
    {
        /// <summary>
        /// Supplies the card-type list that limits which cards an operator other than "1001" sees.
        /// It is set once in the constructor and read only in GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptScoreQueryAppService() 
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }
       

        /// <summary>
        /// Returns the full SELECT text. conditions holds the request filters as JSON tokens, and
        /// the remaining arguments describe the logged-in operator and decide which cards they may
        /// see. A text condition that is missing, or blank after trimming, adds no clause.
        /// </summary>
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The template has four string.Format placeholders. {0}, {1} and {2} take the WHERE
            // clauses of the three per-card sums, and {3} takes the outer WHERE. The sums are LEFT
            // joined and wrapped in ISNULL, so a card with no matching entries still appears with
            // 0. Any literal brace added to this SQL must be doubled, or string.Format will fail.
            // now_acc_num is acc_num minus dec_num, with each NULL counted as 0.
            string sqlstring = @"
 SELECT a.card_id ,
        a.card_no ,
        a.card_type ,
        ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
        a.branch_no ,
        b.branch_name ,
        dbo.fn_getName_Tel_Show('0',a.vip_name) as vip_name ,
        a.vip_sex ,
        a.vip_add ,
        a.vip_zip ,
        dbo.fn_getName_Tel_Show('1',a.vip_tel ) as vip_tel,
        a.card_status ,
        a.vip_start_date ,
        a.vip_end_date ,
        consum_amt = ISNULL(a.consum_amt, 0) ,
        acc_num = ISNULL(a.acc_num, 0) ,
        dec_num = ISNULL(a.dec_num, 0) ,
        now_acc_num = ISNULL(a.acc_num, 0) - ISNULL(a.dec_num, 0) ,
        ISNULL(c.accXFJF, 0) AS accXFJF ,
        ISNULL(d.accJFJL, 0) AS accJFJL ,
        ISNULL(q.accQDJF, 0) AS accQDJF,
        dbo.fn_getName_Tel_Show('1',a.mobile) as mobile
 FROM   t_rm_vip_info a
        LEFT JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
        LEFT OUTER JOIN ( SELECT    a.card_id ,
                                    SUM(a.acc_num) AS accXFJF
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
                          {0}
                          GROUP BY  a.card_id
                        ) c ON a.card_id = c.card_id
        LEFT OUTER JOIN ( SELECT    a.card_id ,
                                    SUM(a.acc_num) AS accJFJL
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
                          {1}
                          GROUP BY  a.card_id
                        ) d ON a.card_id = d.card_id
        LEFT OUTER JOIN ( SELECT    a.card_id ,
                                    SUM(a.acc_num) AS accQDJF
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
                          {2}
                          GROUP BY  a.card_id
                        ) AS q ON a.card_id = q.card_id
{3}";

            // There are four clause builders: one for each sum, plus sbn for the outer query. The
            // sums alias t_rm_vip_acclist as a and the joined card table as b. The outer query
            // uses a for the card and b for the branch, so the same filter is written with
            // different aliases below.
            StringBuilder sb_accXFJF = new StringBuilder();
            StringBuilder sb_accJFJL = new StringBuilder();
            StringBuilder sbQDSQ = new StringBuilder();
            StringBuilder sbn = new StringBuilder();

            // Each sum starts with its fixed oper_des match, which the DTO comments name
            // consumption points, points reward and sign-in points. The sign-in sum accepts two
            // descriptions. Because these three builders are never empty, each sum always gets a
            // WHERE.
            sb_accXFJF.Append("AND a.oper_des = '会员消费积分'");
            sb_accJFJL.Append("AND a.oper_des = '积分奖励'");
            sbQDSQ.Append("AND (a.oper_des = '签到赠送积分' or a.oper_des = '签到有礼')");
            // Card number, branch and card id narrow both the summed entries and the listed cards.
            // Every LIKE receives a value ending in % from GetParams, so it matches by prefix:
            // branch_no "01" becomes "01%" and matches "0102".
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sb_accXFJF.Append(" AND b.card_no LIKE @card_no");
                sb_accJFJL.Append(" AND b.card_no LIKE @card_no");
                sbQDSQ.Append(" AND b.card_no LIKE @card_no");
                sbn.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb_accXFJF.Append(" AND b.branch_no LIKE @branch_no");
                sb_accJFJL.Append(" AND b.branch_no LIKE @branch_no");
                sbQDSQ.Append(" AND b.branch_no LIKE @branch_no");
                sbn.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sb_accXFJF.Append(" AND b.card_id LIKE @card_id");
                sb_accJFJL.Append(" AND b.card_id LIKE @card_id");
                sbQDSQ.Append(" AND b.card_id LIKE @card_id");
                sbn.Append(" AND a.card_id LIKE @card_id");
            }
            // Card type, mobile, status, sales person and referrer filter only the outer query,
            // which already decides which cards appear.
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND a.card_type LIKE @card_type");
            }
            // Score bounds are inclusive and test the stored acc_num minus dec_num. A bound is
            // added only when its text is non-empty and converts to a non-null decimal. GetParams
            // repeats the same test, so the @ name always has a value.
            if (conditions.ContainsKey("scoreNum1") &&!string.IsNullOrEmpty(conditions["scoreNum1"].ToObject<string>()))
            {
                decimal? scoreNum1 = conditions["scoreNum1"].ToObject<decimal?>();
                if (scoreNum1 != null)
                {
                    sbn.Append(" AND (acc_num - dec_num) >= @scoreNum1");
                }
            }
            if (conditions.ContainsKey("scoreNum2") && !string.IsNullOrEmpty(conditions["scoreNum2"].ToObject<string>()))
            {
                decimal? scoreNum2 = conditions["scoreNum2"].ToObject<decimal?>();
                if (scoreNum2 != null)
                {
                    sbn.Append(" AND (acc_num - dec_num) <= @scoreNum2");
                }
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND a.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND  a.card_status like @card_status");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND a.sale_id LIKE @sale_man");
            }
            // The referrer must match exactly, since its parameter gets no %.
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                sbn.Append(" AND a.referrer_id = @referrer_no");
            }
            // Operator id "1001" skips all scoping below and sees every card. Any other operator
            // is limited either to their own sales or by card type or branch.
            if (currentOperId != "1001")
            {
                // GetGrantBranch comes from the base class. Its result is placed inside IN(...)
                // lists and compared with branch_header and branch_no below, so it must already be
                // valid SQL text for those positions.
                string strGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // With sale_flag set, only cards whose sale_id equals @sale_id are listed, and no
                // card-type or branch scoping is added. GetParams adds @sale_id whenever sale_flag
                // is true.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbn.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    // In both branches below, a non-empty card-type list takes priority over
                    // branch scoping and is inserted as an IN list.
                    string vipTypesInGrant = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo); //返回适用会员卡类型
                    // For an area login at branch "0000", the filter uses card types if given,
                    // otherwise branches whose first four characters are in the grant list,
                    // otherwise " AND 1=2", which returns no rows. Branch "0000" without an area
                    // login gets no scoping at all.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(vipTypesInGrant))
                        {
                            sbn.Append(" and a.card_type in (" + vipTypesInGrant + ") ");
                        }
                        else if (!string.IsNullOrEmpty(strGrantBranch))
                        {
                            sbn.Append(" AND left(b.branch_no,4) IN(" + strGrantBranch + ")");
                        }
                        else
                        {
                            sbn.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipTypesInGrant))
                        {
                            sbn.Append(" and a.card_type in (" + vipTypesInGrant + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // For trade type "1", IsVipOnly "0" also admits cards from any branch
                            // whose isviponly is '0'. Otherwise the filter keeps only cards whose
                            // first four branch characters name a branch headed by the grant
                            // branch, or the grant branch itself with trade type '1'. conditions
                            // must contain IsVipOnly here, because it is read without a key check.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbn.Append(" AND ( b.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strGrantBranch + " or (trade_type = '1' and branch_no =" + strGrantBranch + ") ) )");

                            }
                            else
                            { //虚拟总店只能查看自己发的卡
                                sbn.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strGrantBranch + " or (trade_type = '1' and branch_no =" + strGrantBranch + ") )");
                            }
                        }
                        else
                        {
                            // For other branches, IsVipOnly "0" lists cards from branches flagged
                            // isviponly '0'. Any other value lists only cards from isviponly '1'
                            // branches that are also in the grant list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbn.Append(" AND b.isviponly='0'");
                            }
                            else
                            {
                                sbn.Append(" AND b.isviponly='1'");
                                sbn.Append(" AND a.branch_no IN(" + strGrantBranch + ")");
                            }
                        }
                    }
                }

            }

            // Each non-empty builder becomes " WHERE 1=1" followed by its clauses, which all start
            // with AND. An empty outer builder leaves the outer query unfiltered.
            string strwhereAccXFJF = sb_accXFJF.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb_accXFJF.ToString()) : "";
            string strwhereAccJFJL = sb_accJFJL.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb_accJFJL.ToString()) : "";
            string strwhereQDSQ = sbQDSQ.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbQDSQ.ToString()) : "";
            string strwhereMaster = sbn.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbn.ToString()) : "";

            // The argument order must follow the placeholder numbers in the template.
            string totalSql = string.Format(sqlstring, strwhereAccXFJF, strwhereAccJFJL, strwhereQDSQ, strwhereMaster);
            return totalSql;
        }

        /// <summary>
        /// Totals the report's numeric columns. Every alias must name a column produced by
        /// GetSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(acc_num) AS acc_num,SUM(accXFJF) AS accXFJF,SUM(accJFJL) AS accJFJL,
                     SUM(accQDJF) AS accQDJF,SUM(dec_num) AS dec_num,SUM(now_acc_num) AS now_acc_num,SUM(consum_amt) AS consum_amt";
        }

        /// <summary>
        /// Builds values for the @ names GetSqlString may emit, under the same conditions. time is
        /// not read here.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // Text values are trimmed and get a trailing %, which gives the prefix matches used by
            // the LIKE clauses.
            if (conditions.ContainsKey("branch_no")&&!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id",( conditions["card_id"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("card_no")&&!string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", (conditions["card_no"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_type", (conditions["card_type"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("scoreNum1") && !string.IsNullOrEmpty(conditions["scoreNum1"].ToObject<string>()))
            {
                decimal? scoreNum1 = conditions["scoreNum1"].ToObject<decimal?>();
                if (scoreNum1 !=null)
                {
                    // After the nullable check has passed, the bound is read again as a plain
                    // decimal.
                    sqlParams.Add(new SqlParameter("@scoreNum1", conditions["scoreNum1"].ToObject<decimal>()));
                }
            }
            if (conditions.ContainsKey("scoreNum2") &&!string.IsNullOrEmpty(conditions["scoreNum2"].ToObject<string>()))
            {
                decimal? scoreNum2 = conditions["scoreNum2"].ToObject<decimal?>();
                if (scoreNum2 != null)
                {
                    sqlParams.Add(new SqlParameter("@scoreNum2", conditions["scoreNum2"].ToObject<decimal>()));
                }
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", (conditions["sale_man"].ToObject<string>().Trim()+"%")));
            }
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@referrer_no",conditions["referrer_no"].ToObject<string>().Trim()));
            }
            // Unlike the other values, sale_id is not trimmed and gets no %, so it must match
            // exactly. When the key is absent, the value is an empty string.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                sqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return sqlParams;
        }

        /// <summary>
        /// Lists cards with the highest current balance first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "now_acc_num desc";
        }


    }

    /// <summary>
    /// One report row, whose property names match the column aliases selected in GetSqlString.
    /// vip_name and mobile hold the values returned by dbo.fn_getName_Tel_Show.
    /// </summary>
    public class RptScoreQueryDTO : BaseReportDTO
    {
        /// <summary>
        ///卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 总累积积分
        /// </summary>
        public decimal? acc_num { get; set; }
        /// <summary>
        /// 消费积分
        /// </summary>
        public decimal? accXFJF { get; set; }
        /// <summary>
        /// 积分奖励
        /// </summary>
        public decimal? accJFJL { get; set; }
        /// <summary>
        /// 签到累积积分
        /// </summary>
        public decimal? accQDJF { get; set; }
        /// <summary>
        /// 减分
        /// </summary>
        public decimal? dec_num { get; set; }
        /// <summary>
        /// 现有积分
        /// </summary>
        public decimal? now_acc_num { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? consum_amt { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 规则
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 发卡营业部
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 会员店名
        /// </summary>
        public string branch_name { get; set; }
        public string mobile { get; set; }
    }
}
