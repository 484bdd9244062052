/*
 * Lists active member cards that match search, birthday and baby-date filters and the operator's
 * branch scope, then changes the card type of chosen cards in one transaction. GetSqlString and
 * GetParams read the same condition keys, so a filter clause and its @parameter are added
 * together. The SQL ends with a {0} slot that is filled with the WHERE clause only after any join
 * text has been appended. BatchUpgrade writes a log row before it updates each card, so the old
 * type is captured.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员卡批量升降级
    /// </summary>
    public class VipBatchDowngradeAppService : BaseReportAppService<VipBatchDowngradeDTO>
    {
        /// <summary>
        /// Supplies the card-type list that limits operators other than "1001" in GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public VipBatchDowngradeAppService()
        {
            _sysVipSet = new VipSettingService();

        }

        /// <summary>
        /// Builds the full query text: a fixed select over cards joined to their type and branch,
        /// an optional left join, and then the {0} slot replaced by WHERE 1=1 plus every clause
        /// collected in conditionsbuilder. Each optional clause is added only when its key exists
        /// and its trimmed value is non-empty. A key holding JSON null makes
        /// ToObject&lt;string&gt;() return null, and Trim then throws.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
          string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The literal contains no braces, so this Format call leaves the text unchanged; the
            // real {0} slot is appended further down.
            string strSql = string.Format(
               @"
                     select c.branch_no,c.branch_name,b.[type_name],a.card_id,a.card_no,dbo.fn_getName_Tel_Show('0',a.vip_name) as vip_name,ISNULL(a.consum_amt,0) as consum_amt,ISNULL(a.acc_num,0) - ISNULL(a.dec_num,0) as  now_acc_num
                            from t_rm_vip_info a
                            inner join t_rm_vip_type b on a.card_type=b.[type_id] 
                            inner join t_bd_branch_info c on a.branch_no=c.branch_no
                     ");
            StringBuilder conditionsbuilder = new StringBuilder();

            // These three filters are always added: status '0', use_num above zero, and today
            // falling within the card's start and end dates. Style 121 gives yyyy-mm-dd, so
            // keeping ten characters compares by day and ignores the time.
            conditionsbuilder.Append(" and a.card_status='0'");
            conditionsbuilder.Append("  and a.use_num>0 ");
            conditionsbuilder.Append(" and convert(varchar(10),a.vip_start_date,121)<=convert(varchar(10),getdate(),121) and convert(varchar(10),a.vip_end_date,121)>=convert(varchar(10),getdate(),121)");
            // Branch and card id use LIKE because GetParams appends %, which makes them prefix
            // matches; for example, "01" matches branch "0101".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conditionsbuilder.Append(" and a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                conditionsbuilder.Append(" and a.card_type = @card_type");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                conditionsbuilder.Append(" and a.card_id like @card_id");
            }

            // Points are acc_num minus dec_num, the same expression the select returns as
            // now_acc_num.
            if (conditions.ContainsKey("now_acc_num") && !string.IsNullOrEmpty(conditions["now_acc_num"].ToObject<string>().Trim()))
            {
                conditionsbuilder.Append(" and (ISNULL(a.acc_num,0) - ISNULL(a.dec_num,0))>=@now_acc_num");
            }
            // Despite their acc_num names, these two bounds apply to consum_amt.
            if (conditions.ContainsKey("acc_num_gt") && !string.IsNullOrEmpty(conditions["acc_num_gt"].ToObject<string>().Trim()))
            {
                conditionsbuilder.Append(" AND ISNULL(a.consum_amt,0) >= @acc_num_gt ");
            }
            if (conditions.ContainsKey("acc_num_lt") && !string.IsNullOrEmpty(conditions["acc_num_lt"].ToObject<string>().Trim()))
            {
                conditionsbuilder.Append(" AND ISNULL(a.consum_amt,0) <= @acc_num_lt ");
            }
            // The oper_date bounds compare by day, so the time part that GetParams puts on
            // @endDate is cut off before comparison.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conditionsbuilder.Append(" AND convert(varchar(10),a.oper_date ,121)>=convert(varchar(10),@beginDate,121)   ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionsbuilder.Append(" AND convert(varchar(10),a.oper_date ,121)<=convert(varchar(10),@endDate,121) ");
            }
            // Without an "All" key, one of two extra filters applies: the no-sale days when given,
            // otherwise the birthday window.
            if (!conditions.ContainsKey("All"))
            {
                if (conditions.ContainsKey("noSaleDay") && !string.IsNullOrEmpty(conditions["noSaleDay"].ToObject<string>().Trim()))
                {
                    // Keeps cards with no sell_way 'A' sale rows fewer than @noSaleDay days old.
                    // With 30, a card sold 29 days ago is dropped and a card last sold 30 days ago
                    // stays.
                    conditionsbuilder.Append(" and (select COUNT(1) from t_rm_saleflow where card_id=a.card_id and sell_way='A' and DATEDIFF(DD,oper_date,GETDATE())<@noSaleDay)=0 ");
                }
                else
                {
                    // Compares the birthday's MM-DD with the @newbeginDate..@newendDate window
                    // when bth_flag is '0' (null counts as '0'), and with @lBeginDate..@lEndDate
                    // when it is '1'. When begin is later than end, the window wraps past the year
                    // end: with '12-20' to '01-10' the plain BETWEEN fails, but the date matches
                    // through 12-20..12-31 or 01-01..01-10. GetParams adds these four only when
                    // their keys exist, defaulting to 01-01 and 12-31.
                    conditionsbuilder.Append(" and (\r\n                          (\r\n                           (\r\n                            (right(convert(char(10),a.birthday,121),5) between @newbeginDate and @newendDate) or \r\n                             ((@newbeginDate > @newendDate ) and \r\n                              (\r\n                               (right(convert(char(10),a.birthday,121),5) between @newbeginDate and '12-31') or\r\n                               (right(convert(char(10),a.birthday,121),5) between '01-01' and @newendDate)\r\n                              )\r\n                             )\r\n                            ) AND isnull(a.bth_flag,'0')='0' \r\n                          ) OR\r\n                          (\r\n                           (\r\n                            (right(convert(char(10),a.birthday,121),5) between @lBeginDate and @lEndDate) or \r\n                             (\r\n                              (@lBeginDate > @lEndDate ) and \r\n                               (\r\n                                (right(convert(char(10),a.birthday,121),5) between @lBeginDate and '12-31') or\r\n                                (right(convert(char(10),a.birthday,121),5) between '01-01' and @lEndDate)\r\n                               )\r\n                              )\r\n                             ) AND isnull(a.bth_flag,'0')='1' \r\n                            )\r\n                          )");
                }
            }
            // Only trade_version "2" adds the left join and its four day-count filters. The join
            // goes onto strSql before the {0} slot is appended, so it lands ahead of WHERE.
            if (conditions.ContainsKey("trade_version") && !string.IsNullOrEmpty(conditions["trade_version"].ToObject<string>().Trim()) && conditions["trade_version"].ToObject<string>().Trim() == "2")
            {
                strSql += " left join t_rm_vip_info_spec_mombaby m on m.card_id=a.card_id ";
                if (conditions.ContainsKey("minBabyBirthDay") && !string.IsNullOrEmpty(conditions["minBabyBirthDay"].ToObject<string>().Trim()))
                {
                    // Days since baby_birthday must be at least @minBabyBirthDay. The isnull only
                    // shields the arithmetic, since the trailing check drops rows where
                    // baby_birthday is null.
                    conditionsbuilder.Append(" AND  DATEDIFF(day,isnull(m.baby_birthday,GETDATE()),GETDATE()) >=@minBabyBirthDay   and m.baby_birthday is not null  ");
                }
                if (conditions.ContainsKey("maxBabyBrithDay") && !string.IsNullOrEmpty(conditions["maxBabyBrithDay"].ToObject<string>().Trim()))
                {
                    conditionsbuilder.Append(" AND  DATEDIFF(day,isnull(m.baby_birthday,GETDATE()),GETDATE()) <=@maxBabyBrithDay   and m.baby_birthday is not null  ");
                }
                if (conditions.ContainsKey("minPreBirthDay") && !string.IsNullOrEmpty(conditions["minPreBirthDay"].ToObject<string>().Trim()))
                {
                    // The compared value is 280 minus the days from today to pre_birthdate: a
                    // pre_birthdate 80 days ahead gives 200, and one 10 days past gives 290.
                    conditionsbuilder.Append(" AND (280- DATEDIFF(day,GETDATE(),m.pre_birthdate) >=@minPreBirthDay  ) and m.pre_birthdate is not null   ");
                }
                if (conditions.ContainsKey("maxPreBirthDay") && !string.IsNullOrEmpty(conditions["maxPreBirthDay"].ToObject<string>().Trim()))
                {
                    conditionsbuilder.Append(" AND  (280- DATEDIFF(day,GETDATE(),m.pre_birthdate) <=@maxPreBirthDay   ) and m.pre_birthdate is not null   ");
                }
            }
            // Slot for the WHERE clause, placed after any join text.
            strSql += " {0}";
            // Operator "1001" gets no scope filter; every other operator is limited by the
            // salesperson or branch rules below.
            if (currentOperId != "1001")
            {
                //操作员授权部门列表
                string grantBranchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, only the salesperson check applies and the branch and
                // card-type scope is skipped.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    conditionsbuilder.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {

                    // A non-empty result is spliced straight into an IN list, so it must already
                    // be SQL list text, and it takes priority over branch grants.
                    string currentTradeType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);  //卡类型过滤
                    // For branch "0000" with area login the order is: card types first, then the
                    // first four characters of branch_no checked against the granted list, else
                    // 1=2, which returns no rows. Branch "0000" without area login adds no scope
                    // filter.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {//区域管理,但没指定总部且会员相关设置共享,则可以查询本属区域下所有的部门   
                        if (!string.IsNullOrEmpty(currentTradeType))
                        {
                            conditionsbuilder.Append(" and a.card_type in (" + currentTradeType + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranchList))
                        {
                            conditionsbuilder.Append(" AND left(a.branch_no,4) IN(" + grantBranchList + ")");
                        }
                        else
                        {
                            conditionsbuilder.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(currentTradeType))
                        {
                            conditionsbuilder.Append(" and a.card_type in (" + currentTradeType + ") ");
                        }
                        else if (currentBranchTradeType == "1") //部门为总部
                        {
                            // This needs an IsVipOnly key, because the Dictionary indexer throws
                            // KeyNotFoundException when it is missing. A value of "0" also admits
                            // cards whose branch has isviponly '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {//对部门会员不作控制
                                conditionsbuilder.Append(" AND ( c.isviponly='0' or a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchList
                                    + " or (trade_type = '1' and branch_no =" + grantBranchList + ") ) )");
                            }
                            else
                            {//对部门会员作控制
                                conditionsbuilder.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchList
                                    + " or (trade_type = '1' and branch_no =" + grantBranchList + ") )");
                            }
                        }
                        else
                        {
                            // Outside trade type "1", "0" shows cards of branches with isviponly
                            // '0'; any other value shows only isviponly '1' branches within the
                            // granted list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {//对部门会员不作控制
                                conditionsbuilder.Append(" AND c.isviponly='0'");
                            }
                            else
                            {//对部门会员作控制
                                conditionsbuilder.Append(" AND c.isviponly='1'");
                                conditionsbuilder.Append(" AND a.branch_no IN(" + grantBranchList + ")");
                            }

                        }

                    }
                }
            }

            // The filters that are always present keep the builder non-empty, so the result always
            // carries WHERE 1=1 followed by clauses that each begin with and.
            string filterBuild = conditionsbuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", conditionsbuilder.ToString()) : "";
            string sql = string.Format(strSql, filterBuild);

            return sql;
        }

        /// <summary>
        /// Returning null gives the report no summary query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// Builds the parameters in step with GetSqlString, mostly behind the same key and
        /// non-empty checks. Numeric filters are passed as trimmed strings, and SQL Server converts
        /// them when comparing.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // An unparseable string throws from ToObject; the 1900-01-01 fallback applies only
                // if the conversion yields null.
                DateTime? dtBegin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBegin.HasValue)
                {
                    beginTime = dtBegin.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEnd = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEnd.HasValue)
                {
                    // For an end date of today or later, the caller's time is used when given.
                    // Otherwise the end date is moved to 23:59:59 of the same day.
                    if (DateTime.Compare(dtEnd.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = dtEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE in GetSqlString into a prefix match.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Added whenever the key exists, even when empty, because the birthday clause uses it.
            // Empty values become 01-01 here and 12-31 for the end, which covers the whole year.
            if (conditions.ContainsKey("newbeginDate"))
            {
                string strBeginDate = conditions["newbeginDate"].ToObject<string>().Trim();
                parameters.Add(new SqlParameter("@newbeginDate", string.IsNullOrEmpty(strBeginDate) ? "01-01" : strBeginDate));
            }
            if (conditions.ContainsKey("newendDate"))
            {
                string strEndDate = conditions["newendDate"].ToObject<string>().Trim();
                parameters.Add(new SqlParameter("@newendDate", string.IsNullOrEmpty(strEndDate) ? "12-31" : strEndDate));
            }
            if (conditions.ContainsKey("lBeginDate"))
            {
                string strLBeginDate = conditions["lBeginDate"].ToObject<string>().Trim();
                // A non-empty lunar date must be a parseable date; DateTime.Parse throws on an
                // invalid string. The result is turned into a lunar MM-DD string.
                if (!string.IsNullOrEmpty(strLBeginDate))
                {
                    ChineseCalendar cc = new ChineseCalendar(System.DateTime.Parse(strLBeginDate));   //农历全用现在的
                    strLBeginDate = cc.ChineseMonth.ToString("00") + "-" + cc.ChineseDay.ToString("00");
                }
                parameters.Add(new SqlParameter("@lBeginDate", string.IsNullOrEmpty(strLBeginDate) ? "01-01" : strLBeginDate));
            }
            if (conditions.ContainsKey("lEndDate"))
            {
                string strLEndDate = conditions["lEndDate"].ToObject<string>().Trim();
                // Same conversion as lBeginDate. ToString("00") pads, so month 3 day 5 becomes
                // "03-05", the same width as the birthday text.
                if (!string.IsNullOrEmpty(strLEndDate))
                {
                    ChineseCalendar cc = new ChineseCalendar(System.DateTime.Parse(strLEndDate));
                    strLEndDate = cc.ChineseMonth.ToString("00") + "-" + cc.ChineseDay.ToString("00");
                }
                parameters.Add(new SqlParameter("@lEndDate", string.IsNullOrEmpty(strLEndDate) ? "12-31" : strLEndDate));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("now_acc_num") && !string.IsNullOrEmpty(conditions["now_acc_num"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@now_acc_num", conditions["now_acc_num"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("acc_num_gt") && !string.IsNullOrEmpty(conditions["acc_num_gt"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@acc_num_gt", conditions["acc_num_gt"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("acc_num_lt") && !string.IsNullOrEmpty(conditions["acc_num_lt"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@acc_num_lt", conditions["acc_num_lt"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("minBabyBirthDay") && !string.IsNullOrEmpty(conditions["minBabyBirthDay"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@minBabyBirthDay", conditions["minBabyBirthDay"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("maxBabyBrithDay") && !string.IsNullOrEmpty(conditions["maxBabyBrithDay"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@maxBabyBrithDay", conditions["maxBabyBrithDay"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("minPreBirthDay") && !string.IsNullOrEmpty(conditions["minPreBirthDay"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@minPreBirthDay", conditions["minPreBirthDay"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("maxPreBirthDay") && !string.IsNullOrEmpty(conditions["maxPreBirthDay"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@maxPreBirthDay", conditions["maxPreBirthDay"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("noSaleDay") && !string.IsNullOrEmpty(conditions["noSaleDay"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@noSaleDay", conditions["noSaleDay"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Convert.ToString of the token gives the sale id text; without a sale_id key an
                // empty string is sent.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }

            return parameters;
        }

        protected override string GetDefaultSort()
        {
            return "card_id asc";
        }

        /// <summary>
        /// Sets card_type on each listed card and returns how many cards had a different type; a
        /// null list returns 0 before any transaction opens. All statements share one transaction.
        /// Any exception rolls everything back and returns 0, including the case where Find returns
        /// null for an unknown id and the property read throws. That makes a failure look the same
        /// as a list where nothing changed.
        /// </summary>
        public int BatchUpgrade(string card_type, string operId, List<string> cardIDs)
        {
            if (cardIDs == null) { return 0; }
            int iret = 0;
            using (var tran = Repository.Database.BeginTransaction())
            {
                try
                {
                    foreach (string id in cardIDs)
                    {
                        var entity = Repository.t_rm_vip_info.Find(id);
                        // Cards that already have the target type are skipped and not counted.
                        if (entity.card_type != card_type)
                        {
                            // The log insert must run before the update. It reads the current
                            // card_type as old_cardtype and is guarded by card_type<>@card_type,
                            // so after the update it would select no row. The same guard keeps a
                            // duplicated id from writing a second log row or update.
                            string sqlsave = "insert into t_rm_vip_manualgrade_record (card_id, card_no,  branch_no, new_cardtype, old_cardtype, oper_des, oper_id, oper_date)";
                            sqlsave += " select card_id, card_no,branch_no,@card_type,  card_type, '批量升降级',@oper_id, getdate() from t_rm_vip_info where card_id = @card_id and card_type<>@card_type";
                            Repository.Database.ExecuteSqlCommand(sqlsave,
                                new SqlParameter("@card_type", card_type ?? string.Empty),
                                new SqlParameter("@oper_id", operId ?? string.Empty),
                                new SqlParameter("@card_id", id ?? string.Empty));
                            string sqlsave1 = "update t_rm_vip_info set card_type = @card_type where card_id = @card_id and card_type<>@card_type";
                            Repository.Database.ExecuteSqlCommand(sqlsave1,
                                new SqlParameter("@card_type", card_type ?? string.Empty),
                                new SqlParameter("@card_id", id ?? string.Empty));
                            // The count rises once both statements have run, even if their guards
                            // matched no row.
                            iret = iret + 1;

                        }
                    }
                    // The raw statements above run inside tran, so Commit makes the log rows and
                    // the type changes visible together.
                    Repository.SaveChanges();
                    tran.Commit();
                }
                catch (Exception)
                {
                    tran.Rollback();
                    return 0;
                	
                }
            }
            return iret;
        }
    }
}
