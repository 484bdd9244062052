/*
 * Builds the SQL and parameters for a report of self-purchase items, meaning branch price rows
 * whose item is marked with status '1' in t_bd_item_self for that branch. GetSqlString joins
 * price, branch, supplier, item, sale-way code, class and brand tables, collects filters in
 * whereSql and substitutes them into the {0} placeholder. GetParams supplies the values for the
 * @-named LIKE placeholders. Both methods apply the same test to each condition: the key must be
 * present and non-blank after trimming. They must stay in step, or the query will reference a
 * parameter that was never supplied.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RptSelfpurchaseQueryAppService : BaseReportAppService<RptSelfpurchaseQueryDTO>
    {
        /// <summary>
        /// Returns the complete query text. Filters come from the request conditions, the
        /// operator's branch scope, and the price data-authorization settings, appended in that
        /// order as " AND ..." fragments.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //地区登录需特殊处理
            if (isAreaLogin && currentAreaNo.Trim().Length > 0)
            {
                IOperGrantService _operGrantService = new OperGrantService();
                List<string> grantBranchNoLst = _operGrantService.GetGrantBranch(string.Empty, "0000", isAreaLogin, currentAreaNo).GrantBranchNoList();//获取地区下所有门店
                if (grantBranchNoLst.Count > 0)
                {
                    string grantBranchNoStr = grantBranchNoLst.FirstOrDefault();
                }
            }

            #region 查询条件

            // Collects every filter fragment. Each one starts with " and"/" AND" so it can follow
            // the fixed "where ( 1 = 1 ) and b.trade_type = '1'" clause directly.
            StringBuilder whereSql = new StringBuilder();

            // The branch_no filter is added here against b.branch_no and again later against
            // pc.branch_no. Both fragments bind to the single @branch_no parameter created in
            // GetParams.
            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.AppendFormat(" and b.branch_no like @branch_no ");
            }

            #endregion

            #region 语句

            StringBuilder selectSql = new StringBuilder();

            // Inner joins drop price rows without a status '1' self-purchase record, a branch of
            // trade_type '1', or a supplier flagged 'S'. The sale-way name, class and brand joins
            // are left joins, so a missing code or name yields NULL rather than removing the row.
            selectSql.Append(@"select 
							pc.branch_no, b.branch_name, pc.item_no, i.item_subno, i.item_name, i.unit_no, pc.supcust_no, s.sup_name as supcust_name, 
							sw.code_name as sale_wayname, pc.sup_rate, i.item_clsno, cls.item_clsname ,
							i.item_brand, brand.item_brandname  
							from 
								t_pc_branch_price as pc  
							inner join t_bd_item_self as si on si.status ='1' and pc.item_no = si.item_no and pc.branch_no = si.branch_no 
							inner join t_bd_branch_info as b on b.branch_no = pc.branch_no 
							inner join t_bd_supcust_info as s on s.supcust_flag = 'S' and s.supcust_no = pc.supcust_no 
							inner join t_bd_item_info as i on i.item_no = pc.item_no 
							left join (select code_id,code_name from t_bd_base_code where type_no = 'SW') as sw on sw.code_id = s.sale_way 
							left join t_bd_item_cls as cls on cls.item_clsno = i.item_clsno 
							left join t_bd_item_brand as brand on brand.item_brand = i.item_brand 
							where ( 1 = 1 ) and b.trade_type = '1' {0}
					");

            #endregion

            #region 查询条件
            // The patterns used by these LIKE tests are built in GetParams. item_no matches
            // anywhere in the value, while the other fields match by prefix.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND pc.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND i.item_subno like @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND i.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND i.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND  (pc.supcust_no like @supcust_no)");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND  (pc.branch_no like @branch_no)");
            }
            #endregion

            string grantbranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Branch scoping is skipped entirely for operator id "1001". For other operators it
            // depends on the login branch and on the grant string from GetGrantBranch. Wherever
            // the grant string is empty, " AND 1=2" is appended, so the report returns no rows
            // instead of unscoped data.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        if (IsBranchHeader(currentBranchNo))//当前登录是总店，可以查看授权总店底下所有门店需授权单据
                        {
                            whereSql.Append(" AND pc.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranch + " or (trade_type = '1' and branch_no =" + grantbranch + ") )");
                        }
                        else
                        {
                            whereSql.Append(" AND pc.branch_no=" + grantbranch);
                        }
                    }
                    else//门店没有授权任何门店
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        whereSql.Append(" AND pc.branch_no IN(" + grantbranch + ")");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//自己是总店，查看所有门店的需授权单据
                {
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        whereSql.Append(" AND pc.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
            }

            DataRightType dataright;

            string value;

            // When price data authorization is on, an operator without a data grant gets no rows.
            // With a grant, brand or category rights narrow the items, and any other right type
            // adds no item filter.
            bool usePriceDataAuthorization = this.UsePriceDataAuthorization();

            bool checkDataGrant = CheckDataGrant(currentOperId, out dataright, out value);

            if (usePriceDataAuthorization)
            {
                if (checkDataGrant)
                {
                    if (dataright == DataRightType.Brand)
                    {
                        // With the setting at "1", brands must match the granted list exactly.
                        // Otherwise the first two or the first one character must match. For
                        // example, brand "A1B2" passes when the list holds 'A1' or 'A'.
                        string _brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (_brand_one_level_6bit == "1")
                        {
                            whereSql.AppendFormat(" AND (i.item_brand IN({0})) ", value);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", value);
                        }
                    }
                    else if (dataright == DataRightType.Caterory)
                    {
                        // Categories always use the 2-or-1-character prefix test. For example,
                        // class "0305" passes when the list holds '03' or '0'.
                        whereSql.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", value);
                    }
                    //门店不处理
                }
                else
                {
                    whereSql.Append(" AND 1=2");
                }
            }
            //整合SQL
            string SqlString = string.Format(selectSql.ToString(), whereSql.ToString());

            return SqlString;


        }
        /// <summary>
        /// Creates one parameter per non-blank condition, using the same keys and trim test as
        /// GetSqlString. Values are trimmed before wildcards are added.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // item_no is wrapped on both sides. For example, "123" becomes "%123%", which
                // matches "A1234".
                paramList.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only a trailing wildcard is added here. For example, "01" becomes "01%", which
                // matches branches "010" and "0101" but not "101".
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
    }
}
