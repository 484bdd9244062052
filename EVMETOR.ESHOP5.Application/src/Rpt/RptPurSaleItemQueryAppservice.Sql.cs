/*
 * Produces the SQL and parameters for a report of purchase and sale amounts per item per day, from
 * t_da_jxc_daysum joined to item and branch data. GetSqlString places AND fragments into the {0}
 * slot of the WHERE clause. These fragments are built from the optional conditions, the operator's
 * branch scope and the price data rights. GetParams binds the dates and the prefix or equality
 * values named in those fragments. Each optional condition uses the same key-present, non-empty
 * test in both methods, which keeps SQL names and parameters matched.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptPurSaleItemQueryAppservice : BaseReportAppService<RptPurSaleItemQueryDTO>
    {
        /// <summary>
        /// Every fragment must begin with AND, because the template already ends its WHERE with the
        /// date test before {0}.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows are grouped by item, name, picture and day, so one item yields one row per
            // date. diff_amt subtracts the purchase sum from the sale sum: sale 140 against
            // purchase 80 shows 60. Nulls in each amount are read as 0. CONVERT style 20 cut to 10
            // characters compares oper_date by its yyyy-mm-dd part only.
            string queryBaseSql = @"SELECT Convert(datetime,A.oper_date) as oper_date,A.item_no as item_no,B.item_name as item_name,item_picture=(B.item_picture),
                             sum(isnull(A.pi_amt,0) +  isnull(A.di_amt,0) +  isnull(A.mi_amt ,0))  as pur_amt,
                             sum(isnull(A.so_amt,0)+  isnull(A.do_amt,0) +  isnull(A.pos_amt,0) -  isnull(A.pos_ret_amt ,0))  as sale_amt,
                             sum(isnull(A.so_amt,0)+  isnull(A.do_amt,0) +  isnull(A.pos_amt,0) -  isnull(A.pos_ret_amt ,0))-sum(isnull(A.pi_amt,0) +  isnull(A.di_amt,0) +  isnull(A.mi_amt ,0)) as diff_amt,
                             sum(isnull(A.oo_amt ,0)) as oo_amt,sum(isnull(dc_amt,0)) as dc_amt
                        FROM t_da_jxc_daysum A
                             left join t_bd_branch_info C on C.branch_no = A.branch_no
                             left join t_bd_item_info B on B.item_no=A.item_no  
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                               {0}
                        GROUP BY A.item_no,B.item_name,B.item_picture,A.oper_date";
         
            // When nothing is appended, {0} becomes empty and only the date range filters rows.
            StringBuilder queryWhereSql = new StringBuilder();
            // A blank or whitespace value is treated as no condition, and GetParams skips its
            // parameter by the same test.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                queryWhereSql.Append(" AND A.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                queryWhereSql.Append(" AND A.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Filters on the item table, so rows whose item has no match in t_bd_item_info
                // fail this test.
                queryWhereSql.Append(" AND B.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("day_clear") && !string.IsNullOrEmpty(conditions["day_clear"].ToObject<string>().Trim()))
            {
                // A null item_day_clear is treated as '0' before the exact comparison.
                queryWhereSql.Append(" AND isnull(B.item_day_clear,'0') = @day_clear");
            }
            #region 分支机构
            // The returned grant text is concatenated straight into SQL below. An empty value
            // means the operator has no branch grant.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,true);

            // For operator "1001" no branch fragment is added at all.
            if (currentOperId != "1001")
            {
                //4-总部  1-直营店  2-加盟店    currentBranchTradeType 当前登录分支机构经营业态信息
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //如果登录分支机构是总店，则显示加盟店
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, the first four characters of branch_no must
                            // name a branch headed by grantBranch. They may also name grantBranch
                            // itself when its trade_type is '1'.
                            queryWhereSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            //如果是登录是直营店【只能查看当前分支】, 加盟店   
                            queryWhereSql.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // Appending 1=2 makes the WHERE false, so no grant means no rows.
                        queryWhereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Rows must lie in the granted list. The following fragment also drops
                        // branches with trade_type '1'.
                        queryWhereSql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");

                        //总部的统计要排除 总部直营店{总部的一级是0000}
                        queryWhereSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        queryWhereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Without area login, the grant text is only checked for emptiness. The
                    // exclusion subquery removes branches with a header other than '0000' or with
                    // trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //总部的统计要排除 总部直营店{总部的一级是0000}
                        queryWhereSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        queryWhereSql.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            #region 价格数据权限

            // Both values are replaced by CheckDataGrant's out arguments before any use.
            var dataRightType = DataRightType.Brand;
            string dataRigths = string.Empty;
            var usePriceDataAuthorization = UsePriceDataAuthorization();
            //检测登录账号是否有商品采购价或商品售价的数据权限,true有权限,false没有权限; dataRigths-物品的品牌或物品类型
            bool dataRight = CheckDataGrant(currentOperId, out dataRightType, out dataRigths);
            if (usePriceDataAuthorization)
            {
                if (dataRight)
                {
                    //商品品牌权限
                    if (dataRightType == DataRightType.Brand)
                    {
                        // The setting decides the brand match. "1" requires an exact match.
                        // Anything else, default "0" included, accepts a match on the first two or
                        // the first one characters.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            queryWhereSql.AppendFormat(" AND (B.item_brand IN({0})) ", dataRigths);
                        }
                        else
                        {
                            // The same list fills both {0} slots, so brand 0105 passes with 01 or
                            // with 0 in the list.
                            queryWhereSql.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", dataRigths);
                        }
                    }
                    //商品分类权限
                    else if (dataRightType == DataRightType.Class)
                    {
                        // Category rights use the same prefix test on item_clsno. Other right
                        // types add nothing.
                        queryWhereSql.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", dataRigths);
                    }
                }
                else
                {
                    // When price authorization is on but no right is granted, the report comes
                    // back empty.
                    queryWhereSql.Append(" AND 1=2");
                }
            }
            #endregion
            // The builder's text replaces {0} in the template.
            string resultSql = string.Format(queryBaseSql, queryWhereSql);
            return resultSql;
        }

        /// <summary>
        /// Binds the dates and the values for the optional LIKE and equality fragments that
        /// GetSqlString emitted.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var param = new List<SqlParameter>();

            // These bounds stand when no usable date arrives, making that side of the range open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDateval = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDateval.HasValue)
                {
                    beginDate = beginDateval.Value;
                }
            }
            param.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDateval = conditions["endDate"].ToObject<DateTime?>();
                if (endDateval.HasValue)
                {
                    //查询时间如果大于等于当前日期,则时间改为当前时间
                    if (DateTime.Compare(endDateval.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the end moves to 23:59:59 on the chosen date, covering that
                        // whole day.
                        endDate = endDateval.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            param.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended % gives prefix matching; item_no and item_clsno below work the same
                // way.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("day_clear") && !string.IsNullOrEmpty(conditions["day_clear"].ToObject<string>().Trim()))
            {
                // Trimmed but without %, since day_clear is compared with =.
                param.Add(new SqlParameter("@day_clear", conditions["day_clear"].ToObject<string>().Trim()));
            }

            return param;
        }
        

    }
}
