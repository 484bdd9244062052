/*
 * Builds the per-sale commission detail report and runs two batch actions on its rows.
 * GetSqlString joins commission results to the branch, member, payment and member-type tables. It
 * derives a status label from Fa_status and the FXConsumeAfterDay system setting, then places a
 * WHERE fragment built from the filters and the operator's branch permissions into the {0} slot.
 * Each @name in that fragment has a SqlParameter added by GetParams under the same key test, so
 * the two methods must change together. batchStop marks pending records abandoned with a
 * parameterized UPDATE, and batchStored hands the selected flow numbers to a stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipFenxiaoTichengQueryExtTichengDetailAppService : BaseReportAppService<RptVipFenxiaoTichengQueryExtTichengDetailDTO>
    {
        /// <summary>
        /// Created in the constructor and used only in GetSqlString, where a non-empty returned
        /// string is placed in the SQL as a card_type IN list.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipFenxiaoTichengQueryExtTichengDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inner joins drop results lacking a branch, member, payment or member type; the
            // referrer name comes from a left join. Rows are grouped per result and payment, so
            // deduct_amt sums the matching result rows and is 0 when all are null. With Fa_status
            // null or '0', a record whose age in days reaches FXConsumeAfterDay gets the
            // convertible label, and a younger one gets the waiting label. For example, with a
            // setting of 7, a record from 10 days ago is convertible. '1' and '2' map to their own
            // labels, and anything else maps to an empty string.
            string sSql = @"select res.branch_no,bran.branch_name,vip.card_id,vip.card_no, res.referer_id as referrer_id, dbo.fn_getName_Tel_Show('0',rv.vip_name) as referrer_name,
dbo.fn_getName_Tel_Show('0',vip.vip_name) as vip_name,tp.type_name as card_type,res.flow_no,CONVERT(nvarchar(10),pay.oper_date,120) as consumption_Date,pay.sale_amount as consumption_amt,
isnull(SUM(res.deduct_amt),0) as deduct_amt,
case when DATEDIFF (day,res.oper_date,GETDATE())>=CONVERT(int,case when(select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')>0 then (select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')
else 0 end ) and isnull(res.Fa_status,'0')='0'
then '可转储值' when  DATEDIFF (day,res.oper_date,GETDATE())<CONVERT(int,(select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')) and isnull(res.Fa_status,'0') ='0' then '等待'
when res.Fa_status='1' then '已转储值' when res.Fa_status='2' then '已废弃' else '' end as fa_status,
res.fa_date,res.fa_flow_no as save_flowno,
isnull(res.deduct_rate2, 0) as deduct_rate2
from t_vip_fa_plan_result res
inner join t_bd_branch_info bran on res.branch_no=bran.branch_no
inner join t_rm_vip_info vip on res.card_id=vip.card_id
inner join t_rm_payflow pay on res.flow_no=pay.flow_no 
inner join t_rm_vip_type tp on vip.card_type=tp.type_id
left join t_rm_vip_info rv on res.referer_id = rv.card_id
where pay.sell_way='A' {0}
group by res.branch_no,bran.branch_name,vip.card_id,vip.card_no,
vip.vip_name,tp.type_name,res.flow_no,pay.oper_date,pay.sale_amount ,
res.Fa_status,res.fa_date,res.fa_flow_no,res.oper_date,
rv.vip_name,res.referer_id,res.deduct_rate2";

            // Every filter starts with AND because the fixed pay.sell_way='A' predicate precedes
            // {0}; a filter is added only when its key exists and its trimmed value is non-empty.
            StringBuilder sbWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND res.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND res.oper_date <= @endDate ");
            }

            // The LIKE patterns get their wildcards in GetParams; this one, like card_id and
            // card_no, is a prefix match.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND res.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND vip.card_type=@vip_type");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND  vip.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND vip.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND res.plan_no LIKE @plan_no");
            }

            if (conditions.ContainsKey("saveno") && !string.IsNullOrEmpty(conditions["saveno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND res.fa_flow_no LIKE @saveno");
            }
            //状态
            if (conditions.ContainsKey("status") && !string.IsNullOrEmpty(conditions["status"].ToObject<string>().Trim()))
            {
                //可转储值
                if (conditions["status"].ToObject<string>().Trim() == "3")
                {
                    // Status "3" keeps exactly the rows the SELECT labels convertible:
                    // unprocessed, and at least FXConsumeAfterDay days old, with a setting of zero
                    // or less counting as 0.
                    sbWhere.Append(" AND isnull(res.Fa_status,'0')='0' ");
                    sbWhere.Append(" AND DATEDIFF (day,res.oper_date,GETDATE())>=CONVERT(int,case when(select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')>0 then (select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')else 0 end ) ");
                }//等待
                else if(conditions["status"].ToObject<string>().Trim() == "0")
                {
                    sbWhere.Append(" AND isnull(res.Fa_status,'0')='0' ");
                    // Status "0" keeps unprocessed rows younger than the setting; with a setting
                    // of 7, a record from 3 days ago matches and one from 7 days ago does not.
                    sbWhere.Append(" AND DATEDIFF (day,res.oper_date,GETDATE())<CONVERT(int,case when(select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')>0 then (select top 1 isnull(sys_var_value,0) from t_sys_system where sys_var_id='FXConsumeAfterDay')else 0 end ) ");
                }
                else
                {
                    // Any other status compares Fa_status directly, and the value 'ALL' turns the
                    // status filter off.
                    sbWhere.Append(" AND (res.Fa_status=@status or @status='ALL') ");
                }
            }
            #region 权限

            // Operator "1001" skips this whole region and sees every row that passes the filters;
            // all other operators get the branch restrictions below.
            if (currentOperId != "1001")
            {

                // brans is written directly into the SQL text, both inside IN(...) lists and after
                // '=' comparisons.
                string brans = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, only members whose sale_id equals @sale_id are kept, and
                // the branch and card-type rules are skipped; the shared-member check further down
                // still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)//只看业务权限
                {
                    sbWhere.Append(" and( vip.sale_id = @sale_id ) ");
                }
                else
                {
                    //按柜台或区域查看
                    string card_type = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // Branch "0000" with area login filters by card type, otherwise by the member
                    // branch's first four characters against brans, and with neither it returns no
                    // rows through 1=2; branch "0000" without area login gets no restriction here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {//区域登录
                        if (!string.IsNullOrEmpty(card_type))
                        {
                            sbWhere.Append(" and vip.card_type in (" + card_type + ") ");
                        }
                        else if (!string.IsNullOrEmpty(brans))
                        {
                            sbWhere.Append(" AND left(vip.branch_no,4) IN(" + brans + ")");
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(card_type))
                        {
                            sbWhere.Append(" and vip.card_type in (" + card_type + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {//总店账套，可见自身的会员
                            // With IsVipOnly absent or "0", a row passes when its branch is not
                            // vip-only or the member's branch is brans itself (trade_type '1') or
                            // is headed by brans; any other IsVipOnly value drops the isviponly
                            // alternative.
                            if (!conditions.ContainsKey("IsVipOnly") || conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//否
                            {
                                sbWhere.Append(@" AND ( bran.isviponly='0' or left(vip.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + brans + " or (trade_type = '1' and branch_no =" + brans + ") ) )");
                            }
                            else//是
                            {
                                sbWhere.Append(@" AND left(vip.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + brans + " or (trade_type = '1' and branch_no =" + brans + ") )");
                            }
                        }
                        else//不是总店账套，不可见会员
                        {
                            if (!conditions.ContainsKey("IsVipOnly") || conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//否
                            {//不限是否仅查看本店交易会员，则自身和会员开卡柜台全部可见
                                sbWhere.Append(" AND bran.isviponly='0'");
                            }
                            else
                            {//只可查看柜台的会员
                                sbWhere.Append(" AND bran.isviponly='1'");
                                // Here the member's full branch_no is compared, not its first four
                                // characters as in the other branch tests.
                                sbWhere.Append(" AND vip.branch_no IN(" + brans + ")");
                            }
                        }
                    }
                }

                //其他柜台会员分享，若非分享的会员，则只能本店使用
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))//门店账套可看；非门店账套的，若区域登录亦可看
                {
                    // This check limits the commission's own branch, res.branch_no, not the
                    // member's; it applies when vip_otherbranch_qty reads "0" or IsVipOnly is "1".
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || (conditions.ContainsKey("IsVipOnly") && conditions["IsVipOnly"].ToObject<string>().Trim() == "1"))
                    {
                        if (!string.IsNullOrEmpty(brans))
                        {
                            // Trade type "1" widens the list to brans and the branches it heads,
                            // as in the member rule above; otherwise the first four characters
                            // must be in brans, and an empty brans yields no rows.
                            if (currentBranchTradeType == "1")
                            {
                                sbWhere.Append(" AND left(res.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + brans + " or (trade_type = '1' and branch_no =" + brans + ") )");
                            }
                            else
                            {
                                sbWhere.Append(" AND left(res.branch_no,4) IN(" + brans + ")");
                            }
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }

            #endregion
            string strWhere = sbWhere.ToString();
            // Only sSql is the format string, and it holds no other braces; braces inside the
            // fragment are inserted literally.
            string sqlText = string.Format(sSql, strWhere);

            return sqlText;
        }

        protected override string GetSumSqlString()
        {
            // Totals cover only consumption_amt and deduct_amt; deduct_rate2 gets no total.
            return "SUM(consumption_amt) AS consumption_amt, SUM(deduct_amt) AS deduct_amt";
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<System.Data.SqlClient.SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to null, the fixed year-1900 value still gives the query a
                // lower bound; the year-9999 end value plays the same part.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBeginDate.HasValue)
                {
                    beginDate = dtBeginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEndDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEndDate.HasValue)
                {
                    // An end date of today or later becomes time when time has a value; an earlier
                    // day, or any day when time is null, is stretched to 23:59:59 of that day.
                    if (DateTime.Compare(dtEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dtEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // plan_no and saveno get % on both sides, so they match anywhere in the value,
                // unlike the prefix-only patterns above.
                sqlParams.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("status") && !string.IsNullOrEmpty(conditions["status"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@status", conditions["status"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("saveno") && !string.IsNullOrEmpty(conditions["saveno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@saveno", "%" + conditions["saveno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
            {
                // An empty string is bound when sale_id is absent, so @sale_id exists whenever
                // sale_flag is true and the WHERE compares against it.
                sqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return sqlParams;
        }
        /// <summary>
        /// Converts the selected commissions through one call to pr_vip_fa_plan_Dumpvalue. Flow
        /// numbers are sent joined by '|', and an empty list sends an empty string. Returns false
        /// when the procedure reports "0" or when any exception is thrown. messing then carries the
        /// procedure's text or the exception message.
        /// </summary>
        /// <summary>
        /// 废弃待处理(Fa_status 为空或 0)的提成记录：Fa_status 置 2(已废弃)
        /// </summary>
        public bool batchStop(List<string> flow_nos, string operid, out string messing)
        {
            messing = "";
            try
            {
                // One named parameter per flow number keeps the IN list parameterized; three
                // numbers give in (@flow_no0,@flow_no1,@flow_no2).
                List<SqlParameter> para = flow_nos.Select((f, i) => new SqlParameter("@flow_no" + i, f)).ToList();
                // An empty list returns false with a prompt before any SQL runs, since in () is
                // not valid SQL.
                if (para.Count == 0)
                {
                    messing = "请选择要废弃的提成记录！";
                    return false;
                }
                // Only unprocessed rows (Fa_status null or '0') change, so converted or abandoned
                // records stay as they are, and fa_date takes the abandonment time.
                string sql = "update t_vip_fa_plan_result set Fa_status='2', fa_date=getdate() where isnull(Fa_status,'0')='0' and flow_no in ("
                    + string.Join(",", para.Select(p => p.ParameterName)) + ")";
                int count = base.Repository.Database.ExecuteSqlCommand(sql, para.ToArray());
                // The outcome follows the affected-row count: five numbers of which two are
                // pending give 2 and true, and none pending gives false.
                messing = count > 0 ? string.Format("已废弃{0}条提成记录！", count) : "没有可废弃的提成记录！";
                return count > 0;
            }
            catch (Exception err)
            {
                // Any exception, including one from a null flow_nos list, returns false with the
                // exception text.
                messing = err.Message;
                return false;
            }
        }

        public bool batchStored(List<string> flow_nos, string operid, out string messing)
        {
            bool rs = true;
            messing = "";
            try
            {
                // Two flow numbers A1 and A2 become A1|A2 in a single @datastr value.
                string strdatas = string.Join("|", flow_nos.ToArray());
                // The outputs are sized 50 and 100, which limits how much text the procedure can
                // return in them.
                SqlParameter[] para = {
                    new SqlParameter("@datastr",SqlDbType.NVarChar),//生成ID：|||
                    new SqlParameter("@operid",SqlDbType.NVarChar),
                    new SqlParameter("@retval",SqlDbType.NVarChar,50),
                    new SqlParameter("@retmessing",SqlDbType.NVarChar,100)
                                            };
                para[0].Value = strdatas;
                para[1].Value = operid;
                para[2].Direction = ParameterDirection.Output;
                para[3].Direction = ParameterDirection.Output;
                // DoNotEnsureTransaction stops Entity Framework from opening a transaction around
                // the procedure call.
                base.Repository.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "exec pr_vip_fa_plan_Dumpvalue @datastr,@operid,@retval out,@retmessing out", para);
                // Only a @retval of exactly "0" means failure; any other value keeps rs true, and
                // @retmessing is returned either way.
                if (para[2].Value.ToString() == "0")
                {
                    rs = false;
                }
                messing = para[3].Value.ToString();
            }
            catch (Exception err)
            {
                rs = false;
                messing = err.Message;
            }
            return rs;
        }
    }
}
