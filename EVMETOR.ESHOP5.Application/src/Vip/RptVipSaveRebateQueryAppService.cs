/*
 * Lists manual VIP save-rebate vouchers from t_rm_vip_rebate and issues new ones. GetSqlString
 * builds WHERE clauses with @ placeholders from a condition dictionary, and GetParams reads the
 * same keys to supply the matching SqlParameters, so both must get the same conditions. Visibility
 * is narrowed by operator, branch, area login and the VIP settings service. HandleExportDatas
 * turns send_flag into display text for export. ManualRebate packs the selected rows into one
 * delimited string and passes it to the stored procedure pr_vip_save_rebate_cert inside a
 * transaction.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 5.0 会员储值返利查询
    /// </summary>
    public class RptVipSaveRebateQueryAppService : BaseReportAppService<RptVipSaveRebateDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipSaveRebateQueryAppService()
            : base()
        {
            // The constructor creates the settings service, which the scope logic in GetSqlString
            // calls.
            _sysVipSet = new VipSettingService();
        }

        #region 重写 ---基类方法

        //重写
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the extra clauses. "where 1=1" lets every clause begin with AND, and
            // the joins provide the b.* (VIP) and bd.* (branch) columns used by the scope filters.
            var str = @"
                     SELECT a.flow_id
                         ,a.voucher_no
                         ,a.card_id
                         ,a.oper_type
                         ,a.send_cnt
                         ,a.send_amt
                         ,a.send_date
                         ,a.send_flag
                         ,a.oper_id
                         ,a.oper_date
                         ,a.flow_no
                         ,a.memo
                     FROM t_rm_vip_rebate as a
					inner join t_rm_vip_info as b on b.card_id = a.card_id 
					inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
					where 1=1 and oper_type='A'{0} ";//返利类型:A-手动 I-自动

            // Each appended fragment starts with a space and AND, so fragments can be concatenated
            // in any order.
            StringBuilder WhereString = new StringBuilder();

            #region 查询条件

            // A filter is added only when the key exists and its trimmed value is non-empty, so
            // whitespace-only input is ignored. GetParams uses the same test, so @beginDate is
            // always defined when it is referenced.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                WhereString.Append(" AND a.send_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                WhereString.Append(" AND a.send_date <= @endDate ");
            }

            if (conditions.ContainsKey("send_date") && !string.IsNullOrEmpty(conditions["send_date"].ToObject<string>().Trim()))
            {
                // Style 121 begins with yyyy-mm-dd, so comparing the first 10 characters matches
                // any time of day on the chosen date.
                WhereString.Append(" AND CONVERT(VARCHAR(10),a.send_date,121) = CONVERT(VARCHAR(10),@send_date,121) ");
            }
            if (conditions.ContainsKey("voucher_no") && !string.IsNullOrEmpty(conditions["voucher_no"].ToObject<string>().Trim()))
            {
                // LIKE with the trailing % that GetParams appends gives a prefix match.
                WhereString.Append(" AND a.voucher_no like @voucher_no ");
            }
            // "ALL" works like an empty value and adds no send_flag filter.
            if (conditions.ContainsKey("send_flag") && !string.IsNullOrEmpty(conditions["send_flag"].ToObject<string>().Trim()) && conditions["send_flag"].ToObject<string>().Trim() != "ALL")
            {
                WhereString.Append(" AND a.send_flag = @send_flag ");
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                WhereString.Append(" AND a.card_id like @vip_no ");
            }
            #endregion 

            #region 操作员所属门店

            // Operator "1001" gets no scope restriction at all. Every other operator gets the
            // sales-person filter or one of the branch and card-type rules below.
            if (currentOperId != "1001")
            {
                // The granted-branch string is pasted into the SQL text as-is, either inside
                // IN(...) or after "=".
                string whBranch1 = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                //如果是销售查询
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    WhereString.Append(" and( b.sale_id = @sale_id ) "); //销售员权限
                }
                else
                {
                    // A non-empty result is a list of card types, and it takes precedence over
                    // branch-based scoping in both branches below.
                    var strVipType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // Branch "0000" with area login tries card types first, then granted branches.
                    // Branch "0000" without area login matches neither branch, so no scope clause
                    // is added.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(strVipType))
                        {
                            WhereString.Append(" and b.card_type in (" + strVipType + ") ");
                        }
                        else if (!string.IsNullOrEmpty(whBranch1))
                        {
                            WhereString.Append(" AND left(b.branch_no,4) IN(" + whBranch1 + ")");
                        }
                        else
                        {
                            // When neither card types nor granted branches are known, "AND 1=2"
                            // makes the query return no rows.
                            WhereString.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(strVipType))
                        {
                            WhereString.Append(" and b.card_type in (" + strVipType + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // The IsVipOnly key must be present here, because the dictionary
                            // indexer throws if it is missing. "0" also admits VIP cards from
                            // branches whose isviponly is '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                WhereString.Append(" AND ( bd.isviponly='0' or b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + whBranch1 + " or (trade_type = '1' and branch_no =" + whBranch1 + ") ) )");
                            }
                            else
                            {
                                // Otherwise only cards whose branch has whBranch1 as its
                                // branch_header, or is whBranch1 itself with trade_type '1', are
                                // included.
                                WhereString.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + whBranch1 + " or (trade_type = '1' and branch_no =" + whBranch1 + ") )");
                            }
                        }
                        else
                        {
                            // Here "0" keeps only branches with isviponly '0'. Any other value
                            // keeps isviponly '1' branches that are also in the granted list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")  //非会员专享方式查询
                            {
                                WhereString.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                WhereString.Append(" AND bd.isviponly='1'");
                                WhereString.Append(" AND a.branch_no IN(" + whBranch1 + ")");
                            }
                        }
                    }
                }
            }
            #endregion

            // With no clauses the query simply ends after the oper_type filter.
            var strSqlNew = string.Format(str, WhereString.ToString());

            return strSqlNew;
        }

        //重写
        protected override string GetSumSqlString()
        {
            // Only send_amt is totalled, aliased back to its own name.
            string sql = "SUM(send_amt) AS send_amt";

            return sql;
        }

        /// <summary>
        /// Builds the parameter list for the placeholders GetSqlString may emit. The time argument
        /// only enters the end-date check.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var lstParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A missing or null beginDate falls back to the constructed lower bound.
                DateTime? fromDate = conditions["beginDate"].ToObject< DateTime?>();
                var fromDateParam = new DateTime(1900, 1, 1, 0, 0, 0);
                if (fromDate.HasValue)
                {
                    fromDateParam = fromDate.Value;
                }
                lstParam.Add(new SqlParameter("@beginDate", fromDateParam));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // An end date D becomes D 23:59:59, so rebates sent at any time on the last day
                // are included. If there is no value, the constructed far-future bound is used.
                DateTime? toDate = conditions["endDate"].ToObject<DateTime?>();
                var toDateParam = new DateTime(9999, 1, 1, 0, 0, 0);
                if (toDate.HasValue)
                {
                    if (DateTime.Compare(toDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        toDateParam = toDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else
                    {
                        toDateParam = toDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lstParam.Add(new SqlParameter("@endDate", toDateParam));
            }

            if (conditions.ContainsKey("voucher_no") && !string.IsNullOrEmpty(conditions["voucher_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix search: "V12" matches V120 and V12A.
                lstParam.Add(new SqlParameter("@voucher_no", conditions["voucher_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("send_flag") && !string.IsNullOrEmpty(conditions["send_flag"].ToObject<string>().Trim()) && conditions["send_flag"].ToObject<string>().Trim() != "ALL")
            {
                lstParam.Add(new SqlParameter("@send_flag", conditions["send_flag"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("send_date") && !string.IsNullOrEmpty(conditions["send_date"].ToObject<string>().Trim()))
            {
                // @send_date is added only when the value converts to a non-null date.
                DateTime? toDate = conditions["send_date"].ToObject<DateTime?>();
                if (toDate.HasValue)
                {
                    lstParam.Add(new SqlParameter("@send_date", toDate));
                }
            }

            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                // The card number also gets a trailing % for prefix matching against a.card_id.
                lstParam.Add(new SqlParameter("@vip_no", conditions["vip_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // An empty string is sent when sale_id is absent or null, so the placeholder is
                // still bound.
                lstParam.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }

            return lstParam;
        }

        protected override string GetDefaultSort()
        {
            // Without a user sort, rows are ordered by voucher_no descending, compared as strings.
            return "voucher_no desc";
        }

        /// <summary>
        /// Rewrites send_flag in place on the export rows: "1" becomes 是, and any other value,
        /// including null, becomes 否.
        /// </summary>
        protected override void HandleExportDatas(List<RptVipSaveRebateDTO> lst)
        {
            foreach(var item in lst)
            { 
                if(item.send_flag== "1")
                {
                    item.send_flag = "是";
                }
                else
                {
                    item.send_flag = "否";
                }
            }
        }
        #endregion 


        /// <summary>
        /// 手动发放储值返利券
        /// </summary>
        /// <param name="rebateList"></param>
        /// <param name="oper_id"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public bool ManualRebate(List<RptVipSaveRebateDTO> rebateList, string oper_id, string loginBranchNo, ref string errorMsg)
        {
            // Returns true when the procedure call completes without an exception. On failure
            // errorMsg holds the exception message.
            bool succeeded = true;
            errorMsg = "";
            string card_rebatecnt_list = "";

            // Rows with an empty card_id or voucher_no, or with send_cnt of zero or less, are
            // dropped. The others become "card/count/voucher", for example card C1, 2 vouchers,
            // voucher V9 gives "C1/2/V9".
            IEnumerable<string> where = from e in rebateList
                                        where !string.IsNullOrEmpty(e.card_id) && e.send_cnt > 0 && !string.IsNullOrEmpty(e.voucher_no)
                                        select e.card_id + "/"+ e.send_cnt+"/"+ e.voucher_no;
            if (where.Any())
            {
                // Entries are joined with "|", so two rows give "C1/2/V9|C2/1/V10".
                card_rebatecnt_list = String.Join("|", where);
            }

            // If nothing qualifies, the method returns false while errorMsg stays empty, and the
            // database is not touched.
            if (string.IsNullOrEmpty(card_rebatecnt_list))
            {
                return false;
            }

            // The procedure call runs inside a transaction, so a failure can be rolled back before
            // this method returns.
            using (var transaction = this.Repository.Database.BeginTransaction())
            {
                SqlParameter[] parameters = { new SqlParameter("@oper_type", SqlDbType.Char, 1)
                                                , new SqlParameter("@card_rebatecnt_list", SqlDbType.VarChar)
                                                , new SqlParameter("@oper_id", SqlDbType.VarChar, 6)
                                                , new SqlParameter("@login_branch_no", SqlDbType.VarChar, 8)
                                                , new SqlParameter("@rebate_type", SqlDbType.Char)             
                };

                // oper_type is sent as "1" for manual issue and rebate_type as "A", matching the
                // oper_type='A' filter in the listing query.
                parameters[0].Value = "1";//"1"-手动
                parameters[1].Value = card_rebatecnt_list;
                parameters[2].Value = oper_id;
                parameters[3].Value = loginBranchNo;
                parameters[4].Value = "A";//"A"-手动返利

                try
                {
                    String strSql = "exec pr_vip_save_rebate_cert @oper_type,@card_rebatecnt_list,@oper_id,@login_branch_no,@rebate_type";

                    // The affected-row count is not checked. Success only means no exception was
                    // thrown.
                    var rt = this.Repository.Database.ExecuteSqlCommand(strSql, parameters);

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // After rollback, the exception text is returned to the caller through
                    // errorMsg instead of being rethrown.
                    transaction.Rollback();
                    succeeded = false;
                    errorMsg = ex.Message;
                    return succeeded;
                }
            }

            return succeeded;
        }
    
    }

    /// <summary>
    /// Row shape of the rebate query. Property names match the selected column names, and send_date
    /// and oper_date use different date converters for JSON.
    /// </summary>
    public class RptVipSaveRebateDTO : BaseReportDTO
    {
        //流水号
        public decimal flow_id { get; set; }
        //储值返利券号
        public string voucher_no { get; set; }
        //VIP卡号
        public string card_id { get; set; }
        //返利类型 (A-手动 I-自动)
        public string oper_type { get; set; }
        //发放张数
        public int send_cnt { get; set; }
        //发放金额
        public decimal? send_amt { get; set; }
        //返利日期
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? send_date { get; set; }
        //是否已发放
        public string send_flag { get; set; }
        //操作员
        public string oper_id { get; set; }
        //操作日期
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        //关联单号
        public string flow_no { get; set; }
        //备注
        public string memo { get; set; }
    }
}
