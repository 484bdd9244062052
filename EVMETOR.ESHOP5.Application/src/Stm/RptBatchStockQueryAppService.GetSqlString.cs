/*
 * Builds the T-SQL text for a batch-level stock report. Each branch stock record is joined to
 * item, branch and branch-price data, and promotion code names are looked up from the base code
 * table. Optional filters from the conditions dictionary are collected into one clause, together
 * with a branch-scope restriction based on the login and a brand or class data-authorization
 * restriction. That clause is substituted into the {0} placeholder at the end of the base query.
 * Filter values are referenced as @-parameters the caller must bind by name, while branch scope
 * and grant levels are written into the text directly.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptBatchStockQueryAppService : BaseReportAppService<RptBatchStockQueryDTO>
    {
        /// <summary>
        /// Returns SQL text only. Each optional text filter is added only when its key is present
        /// and the trimmed value is non-empty, so an empty or blank string behaves like an absent
        /// key.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder selectSql = new StringBuilder();
            selectSql.Append("SELECT DISTINCT a.branch_no,dbo.fn_get_branch_name(a.branch_no) as branch_name,");
            selectSql.Append("b.item_clsno,dbo.fn_get_cls_name(b.item_clsno) as item_clsname,");
            selectSql.Append("b.item_brand,dbo.fn_get_brand_name(b.item_brand) as item_brandname, ");
            selectSql.Append("b.item_no,b.item_subno,b.item_name,b.item_rem,b.item_supcust,b.item_picture, ");
            selectSql.Append("a.stock_qty,a.item_barcode,convert(char(10),a.produce_date,120) produce_date,convert(char(10),a.valid_date,120) valid_date,");
            selectSql.Append("b.unit_no,b.item_size,b.item_subname,b.main_supcust,dbo.fn_get_sup_name(b.main_supcust,'S') as sup_name, ");
            selectSql.Append(" c.branch_clsno , ( select branch_clsname from dbo.t_bd_branch_area where branch_clsno = c.branch_clsno ) branch_clsname,");
            selectSql.Append(" pro_code1 = s1.code_name, ");
            selectSql.Append(" pro_code2 = s2.code_name, ");
            selectSql.Append(" pro_code3 = s3.code_name, ");
            selectSql.Append(" pro_code4 = s4.code_name, ");
            selectSql.Append(" pro_code5 = s5.code_name, ");
            selectSql.Append(" pro_code6 = s6.code_name");
            selectSql.Append(" FROM t_im_barcode_stock a  ");
            // These inner joins use 1=1 and take their real join keys from the WHERE clause below.
            // t_pc_branch_price contributes no columns and only restricts rows, and DISTINCT
            // collapses repeated rows the joins can produce.
            selectSql.Append(" inner join t_bd_item_info b on 1=1 ");
            selectSql.Append(" inner join t_bd_branch_info c on 1=1  ");
            selectSql.Append(" inner join t_pc_branch_price d on 1=1  ");
            selectSql.Append("  LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1 ");
            selectSql.Append(" LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2 ");
            selectSql.Append(" LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3 ");
            selectSql.Append(" LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4 ");
            selectSql.Append("  LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5 ");
            selectSql.Append("  LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6 ");
            selectSql.Append(" WHERE ( a.item_no = b.item_no ) and	(d.sale_flag<>'2') ");
            // Each stock row is matched to the price record of the branch named by its first four
            // characters; for example, stock branch "000101" matches price branch "0001".
            selectSql.Append(" and (a.item_no=d.item_no) and (left(a.branch_no,4)=d.branch_no) ");
            selectSql.Append(" and (a.branch_no = c.branch_no) ");
            selectSql.Append(" and (b.stock_type ='P' ) ");
            selectSql.Append(" and (b.item_stock = '1') ");
            // Only branch codes longer than four characters are kept. {0} is the only format
            // placeholder and is filled at the end with the collected filter clause, so a literal
            // brace added to this text would break string.Format.
            selectSql.Append(" and len(a.branch_no) > 4 {0}");

            StringBuilder whereSql = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND (a.branch_no like @branch_no) ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND b.item_clsno like @item_clsno ");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND b.main_supcust like @item_supcust ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND b.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                selectSql.Append(" AND isnull(a.item_barcode,'0') like @item_barcode ");
            }
            // Unlike the text filters, this limit is not trimmed before the emptiness test. The
            // value is then read as a nullable decimal, and the strict comparison is added only
            // when it has a value.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less.HasValue)
                {
                    whereSql.Append(" AND a.stock_qty < @stock_less");
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stock_more = conditions["stock_more"].ToObject<decimal?>();
                if (stock_more.HasValue)
                {
                    whereSql.Append(" AND a.stock_qty > @stock_more");
                }
            }
            // When this flag is true, stock must be strictly positive; a false value adds nothing.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                whereSql.Append(" AND a.stock_qty > 0");
            }
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Single quotes are doubled because the current branch number is written inside quoted
            // SQL literals below rather than passed as a parameter.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
            // Operator id "1001" gets no branch restriction; every other operator is limited
            // according to how they logged in.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                { 
                    // Area logins see stock whose four-character parent branch is in the granted
                    // list. They are further limited to branches whose header is "0000" and whose
                    // trade type is not '1'.
                    whereSql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ") and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // A login at branch "0000" sees branches headed by "0000" whose trade type
                        // is not '1'.
                        whereSql.Append("  and c.branch_header='0000' and c.trade_type!='1'  ");
                    }
                    else if (this.IsBranchHeader(currentBranchNo))
                    {
                        // A branch header sees stock under every branch that names it as header,
                        // plus its own code when its own row has trade type '1'.
                        whereSql.Append(" and left(a.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                    }
                    else
                    {
                        // Any other branch sees only stock rows whose first four characters equal
                        // its own code.
                        whereSql.Append(" and left(a.branch_no,4) = '" + safeBranchNo + "' ");
                    }
                }
            }

            // The grant check runs whether or not authorization is enabled, but its result is used
            // only when the switch is on.
            bool useAuthorization = this.UsePriceDataAuthorization();
            Domain.Admin.Contract.DataRightType dataRight;
            string allGrantLevels;
            bool operGranted = this.CheckDataGrant(currentOperId, out dataRight, out allGrantLevels);
            if (useAuthorization)
            {
                if (operGranted)
                {
                    if (dataRight == Domain.Admin.Contract.DataRightType.BrandLevelRight)
                    {
                        // With the system value "1", brand codes are matched whole against the
                        // granted list. Otherwise the first two or the first character must match;
                        // for example, brand "0105" passes when the list holds '01'.
                        var brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            whereSql.AppendFormat(" AND (b.item_brand IN({0})) ", allGrantLevels);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", allGrantLevels);
                        }
                    }
                    else if (dataRight == Domain.Admin.Contract.DataRightType.ClassLevelRight)
                    {
                        // Class codes follow the same prefix rule: the first two characters or the
                        // first character of item_clsno must appear in the granted levels.
                        whereSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", allGrantLevels);
                    }
                }
                else
                {
                    // An operator without a data grant gets a predicate that is never true, so the
                    // report returns no rows rather than all of them.
                    whereSql.Append(" AND 1=2");
                }
            }

            // The base query is the format string and the filter clause is only an argument, so
            // braces inside the filters are copied unchanged.
            string strWhere = string.Format(selectSql.ToString(), whereSql.ToString());

            return strWhere;
        }

    }

}
