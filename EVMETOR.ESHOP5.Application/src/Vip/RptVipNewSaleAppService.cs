/*
 * Builds the SQL, parameters, totals expression and default sort for a per-card report that sums
 * each member card's sales, signed by sale way, alongside card and member details. GetSqlString
 * puts a WHERE clause into the {0} slot of a fixed grouped query. GetParams must supply a
 * SqlParameter for each @name that clause can contain, so both methods test the same condition
 * keys in the same way. Permission clauses come from GetGrantBranch, IsBranchHeader, a system
 * setting and the card types returned by _sysVipSet, and operator id "1001" gets none of them.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员新开卡未消费报表
    /// </summary>
    public class RptVipNewSaleAppService : BaseReportAppService<RptVipNewSaleDTO>
    {
        /// <summary>
        /// Supplies the card-type list that is tried first for permission filtering; a non-empty
        /// result takes precedence over the branch-based rules in GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipNewSaleAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        #region BaseReportAppService接口实现

        /// <summary>
        /// 获取Sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sale way 'C' adds nothing, 'B' subtracts and any other way adds, so a 100 sale of
            // another way plus a 30 sale of way 'B' gives sale_money 70. The three tables are
            // listed with commas, so they are joined only by conditions placed in the WHERE
            // clause, which fills the {0} slot before GROUP BY. vip_name and mobile pass through
            // dbo.fn_getName_Tel_Show, while grouping uses the raw columns.
            var sqlBase = @"
SELECT  c.card_type ,
        type_name = dbo.fn_get_card_type_name(c.card_type) ,
        SUM(( CASE a.sell_way
                WHEN 'C' THEN 0
                WHEN 'B' THEN -a.sale_money
                ELSE a.sale_money
              END )) AS sale_money ,
        c.card_id ,
        c.card_no ,
        dbo.fn_getName_Tel_Show('0',c.vip_name) as vip_name ,dbo.fn_getName_Tel_Show('1',c.mobile) as mobile ,
        dbo.fn_get_oper_name(c.oper_id) AS oper_name ,
        c.oper_date ,
        c.vip_spec_date1 ,
        c.vip_spec_date2 ,
        c.vip_spec_date3 ,
        ISNULL(c.consum_count, 0) AS consum_count
FROM    t_rm_saleflow a ,
        t_rm_vip_info c,
		t_bd_branch_info as bd 
{0}
GROUP BY c.card_type ,
        c.card_id ,
        c.card_no ,
        c.vip_name ,
        c.mobile ,
        c.oper_id ,
        c.oper_date ,
        c.vip_spec_date1 ,
        c.vip_spec_date2 ,
        c.vip_spec_date3 ,
        c.consum_count";

            #region 条件设置
            StringBuilder bulider = new StringBuilder();
            // These two join conditions are always appended, so the builder is never empty and the
            // query always gets a WHERE clause; without them every sale row would pair with every
            // card and branch.
            bulider.Append(" AND c.card_id = a.card_id");
            bulider.Append(" AND bd.branch_no = c.branch_no");
            // Each optional filter is added only when its key exists and its trimmed value is
            // non-blank; GetParams repeats the same test, so the SQL never names a parameter that
            // was not supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                //开卡日期
                bulider.Append(" AND c.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND c.oper_date <= @endDate ");
            }
            //专柜编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This filters on the branch of the sale row, while most permission clauses below
                // use the card's c.branch_no. Because GetParams appends "%", an input of "01"
                // matches every branch number starting with "01".
                bulider.Append(" AND a.branch_no LIKE @branch_no");
            }
            //卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND c.card_no LIKE @card_no");
            }
            //卡类别
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND c.card_type LIKE @card_type");
            }
            // Operator id "1001" skips every permission clause below and sees whatever the
            // optional filters allow.
            if (currentOperId != "1001")
            {
                // strWhere is pasted straight into the SQL text, both inside IN(...) lists and
                // after "branch_header =" comparisons.
                var strWhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, this if/else adds only a match on the card's sale_id;
                // the branch restriction further down still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    bulider.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    //会员权限按地区
                    var strCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Three cases follow: branch "0000" with area login, any other branch, and
                    // branch "0000" without area login, which adds nothing here. In the first case
                    // the card-type list wins, then the granted branch list, and with neither,
                    // "1=2" empties the report.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(strCardType))
                        {
                            bulider.Append(" and c.card_type in (" + strCardType + ") ");
                        }
                        else if (!string.IsNullOrEmpty(strWhere))
                        {
                            bulider.Append(" AND left(c.branch_no,4) IN(" + strWhere + ")");
                        }
                        else
                        {
                            bulider.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        //先对卡类型进行权限控制
                        if (!string.IsNullOrEmpty(strCardType))
                        {
                            bulider.Append(" and c.card_type in (" + strCardType + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // This path requires an "IsVipOnly" key, because the indexer throws
                            // KeyNotFoundException when it is absent. Value "0" also keeps cards
                            // whose branch has isviponly '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                bulider.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") ) )");
                            }
                            else
                            {
                                bulider.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") )");
                            }
                        }
                        else
                        {
                            //销售统计不包含会员专柜
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                bulider.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                //仅有会员支付方式的专柜
                                bulider.Append(" AND bd.isviponly='1'");
                                // Any IsVipOnly value other than "0" keeps only cards whose branch
                                // has isviponly '1' and whose branch number is in the granted
                                // list.
                                bulider.Append(" AND c.branch_no IN(" + strWhere + ")");
                            }
                        }
                    }

                }

                // True in every case except branch "0000" without area login, the same case that
                // got no clause above.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // The setting is read with default "0". When it is "0" or IsVipOnly is "1",
                    // sale rows are limited to granted branches by the first four characters of
                    // a.branch_no, and an empty grant list adds "1=2".
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        //出让率:是否能查询到别的专柜的相关信息
                        if (!string.IsNullOrEmpty(strWhere))
                        {
                            if (IsBranchHeader(currentBranchNo))
                            {
                                bulider.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") )");
                            }
                            else
                            {
                                bulider.Append(" AND left(a.branch_no,4) IN(" + strWhere + ")");
                            }
                        }
                        else
                        {
                            bulider.Append(" AND 1=2");
                        }
                    }
                }
            }
            #endregion
            // Because of the two join conditions this test is always true here; "1=1" lets every
            // appended clause begin with AND.
            var strWhereFinal = bulider.Length > 0 ? string.Format(" WHERE 1=1 {0}", bulider.ToString()) : "";

            var result = string.Format(sqlBase, strWhereFinal);

            return result;
        }

        /// <summary>
        /// 获取合计Sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals refer to the output aliases sale_money and consum_count, so renaming those
            // columns in sqlBase means changing these expressions too.
            return "SUM(sale_money) AS sale_money,SUM(consum_count) AS consum_count";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            //开卡日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // ToObject<DateTime?> parses the text; a null result keeps the year-1900 default.
                var beginTime = conditions["beginDate"].ToObject<DateTime?>();
                var begin_time = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime != null)
                {
                    begin_time = beginTime.Value;
                }
                parms.Add(new SqlParameter("@beginDate", begin_time));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endTime = conditions["endDate"].ToObject<DateTime?>();
                var end_time = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime != null)
                {
                    // An end date of today or later is replaced by time when time is given.
                    // Otherwise 23:59:59 is added to the parsed value, so a date with no time part
                    // covers its whole day.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end_time = time.Value;
                    }
                    else
                    {
                        var tmeEnd = endTime.Value;
                        tmeEnd = tmeEnd.AddHours(23);
                        end_time = tmeEnd.AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", end_time));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns each of these LIKE filters into a prefix match.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // @sale_id is added whenever sale_flag is true, even for operator "1001", whose SQL
            // never references it. A missing sale_id key gives an empty string to compare against.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                parms.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }

            return parms;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "card_id asc";
        }

        #endregion BaseReportAppService接口实现
    }
}
