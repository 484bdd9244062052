/*
 * Builds the payment-flow report by filling in hooks of the base report service. GetSqlString puts
 * together a SELECT over payment rows, followed by a WHERE clause made of optional filters and
 * permission limits. GetParams supplies the matching SQL parameters, and GetSumSqlString and
 * GetDefaultSort give the total expression and the sort column. Both condition methods test the
 * same keys with the same non-blank check, so every @name written into the SQL gets a parameter; a
 * change to one method must be mirrored in the other. RptPayFlowTradeDTO holds one result row, and
 * its property names match the column aliases the query selects.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 付款流水账应用模型
    /// </summary>
	public class RptPayFlowTradeAppService : BaseReportAppService<RptPayFlowTradeDTO>
    {
        #region methods

        #region override methods

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // pay_amount is signed by sell_way and then multiplied by coin_rate. For example, 'B'
            // with an amount of 50 at rate 1 gives -50, or 0 when pay_way is GIF; 'C' gives 0; 'D'
            // gives -50; any other code gives 100 * 0.9 = 90 for an amount of 100 at rate 0.9. The
            // INNER JOIN drops payment rows that have no sale-flow row with the same flow_no,
            // branch and operator and flow_id 1. SQL Server's substring(memo,0,6) yields the first
            // five characters, so any memo starting with that five-character prefix collapses to
            // just the prefix.
            var sqlStr = @"SELECT  t_rm_payflow.com_no,
	                     t_rm_payflow.flow_id,   
                         t_rm_payflow.flow_no,   
                         t_rm_payflow.branch_no,   
                         t_bd_branch_info.branch_name,
                         t_rm_payflow.pay_way,  
						 p.pay_name as pay_name,
						 t_rm_payflow.coin_no,   
                         t_rm_payflow.coin_rate,   
						 ( case t_rm_payflow.sell_way  when 'B' then (case t_rm_payflow.pay_way  when 'GIF' then 0 else -t_rm_payflow.pay_amount  end ) 
                                                       when 'C' then 0  
                                                       when 'D' then  -t_rm_payflow.pay_amount else  t_rm_payflow.pay_amount end ) * t_rm_payflow.coin_rate  as  pay_amount, 
                         ( case t_rm_payflow.sell_way  when 'C' then '赠送' when 'B' then '退货' when 'D' then '找零' else  '销售' end ) as sell_way, 
					     ( case t_rm_payflow.sell_way  when 'B' then  -t_rm_payflow.sale_amount  else  t_rm_payflow.sale_amount end ) as sale_amount,
                         t_rm_payflow.pay_card, 
                         (case t_rm_payflow.pay_way when 'SHP' then co.code_name else '' end) as pay_card_name,
                         t_rm_payflow.card_no,   
                         t_rm_payflow.card_id as card_id,   
                         dbo.fn_getName_Tel_Show('0',pv.vip_name)  as vip_name,
                         t_rm_payflow.oper_date,   
                         t_rm_payflow.oper_id,
                         t_rm_payflow.other1,
                         t_rm_payflow.rdm_no,    
                         dbo.fn_get_oper_name(t_rm_payflow.oper_id) as oper_name, 
                         t_rm_payflow.sale_man,   
                         isnull(sm.sale_name,'默认营业员') as sale_name, 
                         case when substring(t_rm_payflow.memo,0,6)='储值卡付款' then '储值卡付款' else t_rm_payflow.memo end  as memo,
                         t_bd_branch_info.branch_clsno,
                         ba.branch_clsname as branch_clsname,
                         case when len(isnull(t_rm_payflow.voucher_no,''))>=20 then '' else t_rm_payflow.voucher_no end as voucher_no
                    FROM t_rm_payflow
						 INNER JOIN t_rm_saleflow ON t_rm_saleflow.flow_no=t_rm_payflow.flow_no AND t_rm_saleflow.branch_no=t_rm_payflow.branch_no AND t_rm_saleflow.oper_id=t_rm_payflow.oper_id  and t_rm_saleflow.flow_id=1
						 left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_payflow.branch_no
                         left join t_rm_gift_certificate ce on ce.giftcert_no=t_rm_payflow.pay_card
                         left join t_bd_base_code co on (ce.gift_type=co.code_id and co.type_no='GC') 
                         left join t_bd_payment_info p on (p.pay_way = t_rm_payflow.pay_way and p.pay_flag ='0')
                         left join t_rm_vip_info pv on (pv.card_id=t_rm_payflow.card_id)
                         left JOIN t_rm_saleman sm ON sm.sale_id=t_rm_payflow.sale_man
                         LEFT JOIN t_bd_branch_area ba ON t_bd_branch_info.branch_clsno = ba.branch_clsno
                         {0}";

            // Each fragment starts with " AND", so the fragments can be joined after the "1=1"
            // seed at the end.
            StringBuilder whereStrSb = new StringBuilder();

            //时间范围
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range is applied to both the sale-flow and the payment-flow operation
                // dates, so a row must fall inside the range on both.
                whereStrSb.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
                whereStrSb.Append(" AND t_rm_payflow.oper_date >= @beginDate ");
            }
            // A key whose value is blank or whitespace is treated as absent, and no fragment or
            // parameter is produced for it.
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
                whereStrSb.Append(" AND t_rm_payflow.oper_date <= @endDate ");
            }
            //添加默认参量
            whereStrSb.Append(" AND t_rm_payflow.pay_flag='1' ");

            #region 不同的查询条件
            // The LIKE filters get a trailing "%" in GetParams, so they match by prefix. For
            // example, branch_no "01" matches "0101".
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("rm_counter") && !String.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.counter_no LIKE @rm_counter");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("vip_no") && !String.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                // A single vip_no value is matched against both the card number and the card id.
                whereStrSb.Append(" AND (t_rm_payflow.card_no LIKE @vip_no OR t_rm_payflow.card_id LIKE @vip_no)");
            }
            if (conditions.ContainsKey("flow_no") && !String.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("rdm_no") && !String.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.rdm_no LIKE @rdm_no");
            }
            if (conditions.ContainsKey("sell_way") && !String.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // sell_way and pay_way use '=' and their parameters carry no wildcard, so they
                // must match exactly.
                whereStrSb.Append(" AND t_rm_payflow.sell_way = @sell_way");
            }
            if (conditions.ContainsKey("pay_way") && !String.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.pay_way = @pay_way");
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("pos_no") && !String.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Compares characters 5 through 8 of flow_no. For example, "ABCD1234XYZ" yields
                // "1234", which is then prefix-matched against pos_no.
                whereStrSb.Append(" AND RIGHT(LEFT(t_rm_payflow.flow_no,8),4) LIKE @pos_no");
            }
            if (conditions.ContainsKey("pay_card") && !String.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                whereStrSb.Append(" AND t_rm_payflow.pay_card LIKE @pay_card");
            }
            // Change rows with pay_way 'CHG' are excluded only when containsCHG is present and
            // false; a missing key keeps them. This filter uses a literal, so it needs no
            // parameter.
            if (conditions.ContainsKey("containsCHG") && !conditions["containsCHG"].ToObject<bool>())
            {
                whereStrSb.Append(" AND t_rm_payflow.pay_way != 'CHG'");
            }
            #endregion

            #region 处理权限
            // Both values are computed before the checks below, even though they are used only for
            // operators outside the exempt case.
            bool SuperGrantFlag = _grantSrv.SuperGrant_flag(currentOperId);
            string GrantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin,currentAreaNo, true);

            // Operator "1001" and super-grant operators get no branch restriction. For everyone
            // else, an empty GrantBranchs adds "1=2", which returns no rows.
            if (currentOperId != "1001" && !SuperGrantFlag)     //非管理员//FRM_DICCONTROL
            {
                if (currentBranchNo != "0000")
                {     //0002门店
                    if (!string.IsNullOrEmpty(GrantBranchs))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // GrantBranchs is concatenated directly, so it must already be valid
                            // SQL for an equality test. The first four characters of branch_no are
                            // compared, so sub-branch numbers longer than four characters fall
                            // under their four-character parent.
                            whereStrSb.Append(" AND left(t_rm_payflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + GrantBranchs + " or (trade_type = '1' and branch_no =" + GrantBranchs + ") )");
                        }
                        else
                        {
                            whereStrSb.Append(" AND left(t_rm_payflow.branch_no,4)=" + GrantBranchs);
                        }
                    }
                    else
                    {
                        whereStrSb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(GrantBranchs))
                    {
                        // For an area login on branch "0000", GrantBranchs is placed inside
                        // IN(...), so it must already be a comma-separated SQL list.
                        whereStrSb.Append(" AND left(t_rm_payflow.branch_no,4) IN(" + GrantBranchs + ")");
                        whereStrSb.Append(" AND left(t_rm_payflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )"); //去除配送中心及门店成本权限
                    }
                    else
                    {
                        whereStrSb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(GrantBranchs))
                    {
                        // For a non-area login on branch "0000", GrantBranchs is only checked for
                        // emptiness. Rows are limited to branches whose header is '0000' and whose
                        // trade_type is not '1'.
                        whereStrSb.Append(" AND left(t_rm_payflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )"); //去除配送中心及门店成本权限
                    }
                    else
                    {
                        whereStrSb.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            // The pay_flag fragment is always appended, so the builder has content whenever this
            // line runs.
            string whereStr = whereStrSb.Length > 0 ? String.Format(" WHERE 1=1 {0}", whereStrSb.ToString()) : "";

            // Fills the {0} placeholder that sits after the last join in the query text.
            string sql = String.Format(sqlStr, whereStr);
            return sql;
        }

        /// <summary>
        /// The total is taken over the pay_amount alias, so it already reflects the sign and
        /// coin_rate conversion from the query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(pay_amount) AS pay_amount";
        }

        /// <summary>
        /// Names the output column alias rather than a table column, since both tables in the join
        /// have an oper_date.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }

        

        /// <summary>
        /// 添加sql参数
        /// </summary>
        /// <param name="conditions">前台输入的参数</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            // Builds the parameters in the same key order as GetSqlString. rm_counter and oper_id
            // are swapped, but order does not matter because parameters are bound by name.
            List<SqlParameter> paraList = new List<SqlParameter>();

            //时间范围
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If ToObject returns null for a non-blank value, the 1900-01-01 fallback is used,
                // which leaves the lower bound effectively open.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime d_beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    d_beginTime = beginDate.Value;
                }
                paraList.Add(new SqlParameter("@beginDate", d_beginTime));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // The 9999 fallback likewise leaves the upper bound effectively open when endDate
                // converts to null.
                DateTime d_endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // When a reference time is passed in and the requested end is now or later,
                    // the end is capped at that time instead of the requested value.
                    if (time != null && DateTime.Compare(endDate.Value, DateTime.Now) >= 0)
                    {
                        d_endTime = time.Value;
                    }
                    else
                    {
                        // An end value that already has a time of day is used as given; only a
                        // bare date, at exactly midnight, is widened.
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            d_endTime = endDate.Value;
                        }
                        else
                        {
                            // A midnight end value becomes 23:59:59 on the same day, so that whole
                            // day is included. Fractions of the final second fall outside the
                            // range.
                            d_endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                paraList.Add(new SqlParameter("@endDate", d_endTime));
            }

            #region 不同的查询条件
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns each LIKE filter into a prefix match.
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !String.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_no") && !String.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@vip_no", conditions["vip_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("flow_no") && !String.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rdm_no") && !String.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@rdm_no", conditions["rdm_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !String.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // sell_way and pay_way are trimmed but get no wildcard, matching the '=' tests in
                // the query.
                paraList.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pay_way") && !String.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pos_no") && !String.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The pos_no prefix is matched against the four characters extracted from flow_no,
                // so "12" matches "1234".
                paraList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_card") && !String.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@pay_card", conditions["pay_card"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            // No parameter is added for containsCHG or for the permission clauses, because those
            // are written into the SQL as literals.
            return paraList;
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Holds one report row. sell_way holds the label chosen in the query rather than the raw code,
    /// and sale_amount and pay_amount carry the signs the query applies.
    /// </summary>
    public class RptPayFlowTradeDTO : BaseReportDTO
    {
        /// <summary>
        /// 分店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// Comes from the left join on branch info, so it is null when the branch number has no
        /// match there.
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_amount { get; set; }
        /// <summary>
        /// 销售类型
        /// </summary>
        public string sell_way { get; set; }
        /// <summary>
        /// 付款金额
        /// </summary>
        public decimal? pay_amount { get; set; }
        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name { get; set; }
        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_name { get; set; }
        ///<summary>
        ///汇率
        ///</summary>
        public decimal? coin_rate { get; set; }
        /// <summary>
        /// pay_card is the value that the gift-certificate join looks up.
        /// </summary>
        public string pay_card { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// Filled by a database function from oper_id, not from a join.
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// Empty when the stored voucher number is 20 or more characters long.
        /// </summary>
        public string voucher_no { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        
        /// <summary>
        /// 备注信息
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// Copied unchanged from the payment row.
        /// </summary>
        public string other1 { get; set; }
        public string rdm_no { get; set; }
    }
}
