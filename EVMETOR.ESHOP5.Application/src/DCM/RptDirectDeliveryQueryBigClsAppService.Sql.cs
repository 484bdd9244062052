/*
 * Builds the SQL and parameters for a report that totals approved transfer sheets ('DO' out, 'DI'
 * in) by the first four characters of the sending branch, the first four of the receiving branch
 * and the first two of the item class. It also gives in and out quantity, amount, tax and
 * net-of-tax amounts. GetSqlString fills a "{0}" slot in a comma-join query with one WHERE clause
 * built from three parts: the join predicates, optional user filters, and branch and item
 * data-right restrictions. GetParams must add a SqlParameter for exactly the condition keys that
 * GetSqlString turned into "@" placeholders. Both methods use the same "key present and trimmed
 * value non-blank" test, so changing one requires changing the other.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptDirectDeliveryQueryBigClsAppService : BaseReportAppService<RptDirectDeliveryQueryClassDTO>
    {
        /// <summary>
        /// Returns the finished SQL text, with its parameters left as placeholders for GetParams to
        /// fill. The grouping keys are the two four-character branch prefixes and the two-character
        /// class prefix. Branch and class names come from correlated subqueries on those prefixes.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A missing setting reads as "0". Only the value "1" turns on the send-or-receive
            // branch filter further down.
            string is_dcm_in_out = sysSetSrv.GetSystemValByVarId("dcm_in_out", "0");

            string sql = " ";
            // Worked tax case for one detail row: real_qty 10, valid_price 11.3 and tax 0.13 give
            // an amount of 113, a tax part of 113*0.13/1.13 = 13 and a net part of 100. A 'DI' row
            // adds +13 to tax_amt and a 'DO' row adds -13, so tax_amt is a net inbound figure.
            sql += @"
SELECT  LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称
        left(i.item_clsno,2) AS item_clsno ,
        --c.item_clsname AS item_clsname ,
        item_clsname =( SELECT t_bd_item_cls.item_clsname FROM t_bd_item_cls WHERE item_clsno = left(i.item_clsno,2)) ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty , --调出数量  
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt ,
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt ,
        SUM(CASE m.trans_no 
              WHEN 'DI' THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'DO' THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt , --税额
        SUM(CASE m.trans_no
              WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no
              WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mi_amt ---调入不含税金额
FROM    t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_item_cls c ,
		t_bd_branch_info e,
		t_bd_item_info i 
" + "{0}" + @"
GROUP BY LEFT(m.branch_no,4),LEFT(m.d_branch_no,4),left(i.item_clsno,2) ";

            // 动态sql 语句
            StringBuilder conditionSql = new StringBuilder();
            // The FROM clause lists its tables separated by commas, so these predicates are the
            // actual joins. Dropping any of them turns the join into a cross product and inflates
            // every SUM.
            conditionSql.Append(" AND m.sheet_no = d.sheet_no");
            // Only approved sheets ('1') are counted.
            conditionSql.Append(" AND m.approve_flag = '1'");
            // Binds the branch row e to the sending branch for 'DO' sheets and to the receiving
            // branch for 'DI' sheets. The branch_clsno filter and the head-office branch_header
            // check therefore apply to the side the sheet was recorded on.
            conditionSql.Append(" AND ((m.trans_no = 'DO' AND ( LEFT(m.branch_no, 4)  = e.branch_no )) OR (m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = e.branch_no) ) ");
            conditionSql.Append(" AND d.item_no = i.item_no");
            // The class table c is joined on the full class code, while the class name in the
            // SELECT comes from the two-character prefix.
            conditionSql.Append(" AND c.item_clsno = i.item_clsno");
            // 过滤日期范围 注意：实际调用中 过滤时间字段值不会为空 默认为当前日期 上下限默认为1900年-1月-1日到9999-1月-1日
            // 此处逻辑免预留
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Every "@" placeholder added here gets its value from GetParams under the same
                // key test.
                conditionSql.Append(@" AND m.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(@" AND m.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%", so each LIKE filter in this block is a prefix match. For
                // example, "0101" matches "010105".
                conditionSql.Append("  AND m.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND m.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND m.d_branch_no LIKE @d_branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND e.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND i.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND i.item_brand LIKE @item_brand");
            }

            //授权判断
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips this whole branch restriction and sees every branch.
            if (currentOperId != "1001")
            {
                // The current branch is pasted into SQL literals, so single quotes are doubled and
                // a null becomes an empty string.
                string branchNoSql = (currentBranchNo ?? "").Replace("'", "''");
                //大区授权的操作员，查看所属大区的数据
                if (isAreaLogin)
                {
                    // The list from GetGrantBranch is placed inside IN(...) exactly as returned.
                    conditionSql.Append(" AND left(m.branch_flag,4) IN(" + grantBranch + ")");
                    // Drops 'DI' sheets sent from, and 'DO' sheets sent to, any four-character
                    // branch whose branch_header is not '0000'.
                    conditionSql.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                //总部层级
                else if (currentBranchNo == "0000")
                {
                    conditionSql.Append("  and e.branch_header='0000'  ");//仅查询总部店铺
                    // Applies the same exclusion as the area-login case, on top of restricting e
                    // to branches whose header is '0000'.
                    conditionSql.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                //分店长登陆，能查询到其下属的店铺数据
                else if (IsBranchHeader(currentBranchNo))
                {
                    // Accepts sheets whose branch_flag prefix is a branch headed by the current
                    // branch, or the current branch itself when its trade_type is '1'.
                    conditionSql.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoSql + "' or ( trade_type='1' and branch_no='" + branchNoSql + "')) ");
                }
                // 总部特卖中心，查询总部提供商品给所有分店的商品
                else if (!string.IsNullOrEmpty(is_dcm_in_out) && is_dcm_in_out == "1")
                {
                    // Keeps sheets the current branch sent out ('DO') or received ('DI'), matched
                    // by branch prefix rather than by branch_flag.
                    conditionSql.Append("  and ((m.trans_no = 'DO' and left(m.branch_no,4) = '" + branchNoSql + "') or (m.trans_no = 'DI' and left(m.d_branch_no,4) = '" + branchNoSql + "')) ");
                }
                else
                {
                    // Default case: only sheets whose branch_flag prefix equals the current
                    // branch.
                    conditionSql.Append(" and left(m.branch_flag,4) = '" + branchNoSql + "' ");
                }
            }

            // Filled by CheckDataGrant. They are read only when data authorization is enabled and
            // the operator holds a grant.
            DataRightType dataRightType;
            string dataRightValue;

            // 总部是否启用进销调业务数据授权（商品类别或商品系列）
            bool usePriceDataAuth = UsePriceDataAuthorization();
            // 当前操作员是否拥有业务数据授权，1为按商品类别授权，2为按商品系列
            bool isDpHeader = CheckDataGrant(currentOperId, out dataRightType,out dataRightValue);
            // When data authorization is off, no item restriction is added, whatever the
            // operator's grant.
            if (usePriceDataAuth)
            {
                // 是否授权
                if (isDpHeader)
                {
                    // 是否按品牌授权
                    if (dataRightType == DataRightType.ByBrand)
                    { 
                        // A setting of "1" compares the full brand code against the granted list.
                        // Any other value matches either the two-character or the one-character
                        // brand prefix, so a grant of '12' also admits brand '1234'.
                        var brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if(brandOneLevel6Bit == "1")
                        {
                            // dataRightValue is inserted into IN(...) as given. In the prefix form
                            // below, {0} is used twice.
                            conditionSql.AppendFormat(" AND (i.item_brand IN({0})) ", dataRightValue);
                        }
                        else
                        {
                            conditionSql.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataRightValue);
                        }
                    }
                    // 是否按商品类别授权
                    else if (dataRightType == DataRightType.ByItemClass)
                    {
                        // Class grants match on the two-character or one-character class prefix,
                        // in the same way as brand prefixes.
                        conditionSql.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataRightValue);
                    }
                }
                else
                {
                    // With authorization on and no grant, this predicate makes the query return no
                    // rows.
                    conditionSql.Append(" AND 1=2");
                }
            }

            // 查询条件判断
            string strWhere = conditionSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", conditionSql.ToString()) : "";

            // 构造sql
            string rptSql = string.Format(sql, strWhere);
            // string.Format puts the WHERE clause into the "{0}" slot. Any other braces added to
            // the SQL template would break this call.
            return rptSql;
        }

        /// <summary>
        /// Builds the values for the placeholders GetSqlString emitted, using the same key tests
        /// and the same trimmed text.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the early default below is kept, so the filter
                // still runs but admits every date.
                var nullable = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (nullable.HasValue)
                {
                    dateTime = nullable.Value;
                }
                list.Add(new SqlParameter("@beginDate", dateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var nullable = conditions["endDate"].ToObject<DateTime?>();
                // Without a usable date, the far-future default keeps the upper bound open.
                DateTime dateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (nullable.HasValue)
                {
                    // An end date of today or later is replaced by the caller's time when one is
                    // given. For example, choosing today returns sheets up to that moment rather
                    // than up to the end of the day.
                    if (DateTime.Compare(nullable.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dateTime = time.Value;
                    }
                    else
                    {
                        // An earlier end date at midnight of day D becomes D 23:59:59, so that
                        // whole day is included. A date that already carries a time is shifted by
                        // the same amount.
                        DateTime value = nullable.Value;
                        DateTime dateTime2 = value.AddHours(23.0);
                        dateTime = dateTime2.AddMinutes(59.0).AddSeconds(59.0);
                    }
                }
                list.Add(new SqlParameter("@endDate", dateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the LIKE in GetSqlString into a "starts with" match on
                // the trimmed input.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            // The list's order does not matter, because parameters bind by name.
            return list;
        }
    }
}
