/*
 * Builds the SQL text for a direct-delivery summary that totals approved DO and DI sheet lines per
 * pair of four-character outgoing and incoming branch codes. GetSqlString gathers join predicates,
 * optional filters from the conditions dictionary, one branch-visibility rule picked from the
 * login context and an optional brand or class grant into one StringBuilder. It then wraps them as
 * a WHERE clause and formats them into the {0} slot of a fixed SELECT template. Filter values stay
 * as named parameters, while branch codes and grant lists are written into the text.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配汇总查询-分店
    /// </summary>
    public partial class RptDirectDeliveryQueryBranchAppService : BaseReportAppService<RptDirectDeliveryQueryBranchDTO>
    {

        /// <summary>
        /// 得到查询语句
        /// </summary>
        /// <param name="conditions">查询条件键值对</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Read up front but used only in the fourth visibility case, where "1" makes a plain
            // branch match on the sheet's own outgoing or incoming branch instead of branch_flag.
            string dcm_in_out = sysSetSrv.GetSystemValByVarId("dcm_in_out", "0");
            // Codes are cut to four characters in SELECT and GROUP BY, so branches sharing that
            // prefix add into one row. Example line: real_qty 2, valid_price 11.3, tax 0.13 gives
            // amount 22.6, untaxed 22.6 / 1.13 = 20 and tax 2.6, counted +2.6 on DI and -2.6 on
            // DO, so tax_amt nets incoming against outgoing. The tables are comma-joined, so every
            // link comes from the WHERE text.
            string sqlString = @" 
SELECT  LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称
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
FROM    t_bd_item_info i ,
        t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info C
{0}
GROUP BY LEFT(m.branch_no,4),LEFT(m.d_branch_no,4)";
            // Every clause appended here starts with AND and lands after WHERE 1=1.
            StringBuilder sqlWhere = new StringBuilder();

            sqlWhere.Append(" AND (m.trans_no = 'DO' OR m.trans_no = 'DI')");

            sqlWhere.Append(" AND m.approve_flag = '1'");
            // Master-to-detail and detail-to-item joins; without them the FROM list yields a cross
            // product.
            sqlWhere.Append(" AND m.sheet_no = d.sheet_no");
            sqlWhere.Append(" AND d.item_no = i.item_no");
            // Ties branch table C to the outgoing branch on DO sheets and the incoming branch on
            // DI sheets, so the branch_clsno filter and C.branch_header test whichever side each
            // sheet type belongs to.
            sqlWhere.Append(@" AND (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = c.branch_no  )
                                OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = c.branch_no ))");
            // A filter is added only when its key exists and its value is non-blank after Trim;
            // only the parameter name is written, so the value must be bound under that name when
            // the query runs.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND m.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND m.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append("  AND m.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND m.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND m.d_branch_no LIKE @d_branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.item_brand LIKE @item_brand");
            }
            // Comma-separated branch list that goes into the IN list for area logins.
            string branch_flag = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubles single quotes so the code fits inside the quoted literals below.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");

            // Operator "1001" gets no branch restriction; any other operator gets exactly one of
            // these cases, tested in this order.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Keeps sheets whose branch_flag starts with a granted branch; the next clause
                    // drops DI sheets from, and DO sheets to, any four-character branch whose
                    // branch_header is not '0000'.
                    sqlWhere.Append(" AND left(m.branch_flag,4) IN(" + branch_flag + ")");
                    sqlWhere.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                else if (currentBranchNo == "0000")
                {
                    // For branch "0000", the side of C chosen by trans_no must have branch_header
                    // '0000', with the same counterpart exclusion as area logins.
                    sqlWhere.Append(@"  and C.branch_header='0000'  ");
                    sqlWhere.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // A header branch sees sheets flagged to branches it heads, and to itself when
                    // its trade_type is '1'.
                    sqlWhere.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                }
                else if (!string.IsNullOrEmpty(dcm_in_out) && dcm_in_out == "1")
                {
                    sqlWhere.Append("  and ((m.trans_no = 'DO' and left(m.branch_no,4) = '" + safeBranchNo + "') or (m.trans_no = 'DI' and left(m.d_branch_no,4) = '" + safeBranchNo + "')) ");
                }
                else
                {
                    // Plain branch default: only sheets whose branch_flag starts with its code.
                    sqlWhere.Append(" and left(m.branch_flag,4) = '" + safeBranchNo + "' ");
                }
            }

            // 一级类型6位时商品品牌授权：在品牌授权模式和商品类型授权模式下，进行数据过滤

            #region 当系统参数 [use_pricedata_authorization] 的值为1 时，做授权控制

            DataRightType dataRightType;
            string authClsOrBrand;
            var useAuthorization = UsePriceDataAuthorization();
            // Runs even when authorization is off; its outputs are read only when useAuthorization
            // is true.
            var hasGrantAuth = CheckDataGrant(currentOperId, out dataRightType, out authClsOrBrand);
            if (useAuthorization)
            {
                if (hasGrantAuth)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // With "1" a brand must match a granted entry whole; otherwise its first
                        // two or first one character must, so granted '12' admits brand '1234'.
                        string oneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (oneLevel6Bit == "1")
                        {
                            // authClsOrBrand is spliced into IN(...) unchanged, so it has to be
                            // valid SQL list syntax.
                            sqlWhere.AppendFormat(" AND (i.item_brand IN({0})) ", authClsOrBrand);
                        }
                        else
                        {
                            sqlWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ",
                                authClsOrBrand);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // Class grants match the first two or first one character of item_clsno.
                        sqlWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ",
                            authClsOrBrand);
                    }
                }
                else
                {
                    // Authorization on but no grant: an always-false condition returns no rows
                    // rather than unfiltered data.
                    sqlWhere.Append(" AND 1=2");
                }
            }

            #endregion

            // Never empty here because the join clauses are always appended; 1=1 absorbs the first
            // clause's leading AND.
            string SqlWhere = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            // Fills {0}; the template must hold no other braces or Format would throw.
            string sqlCount = string.Format(sqlString, SqlWhere);
            return sqlCount;
        }

    }
}
