/*
 * Builds the query and parameters for a branch-pair summary of approved sheets: DY sheets from the
 * t_pm tables and AP sheets from the t_im tables. GetSqlString fills three placeholders in a union
 * query. Two are per-arm WHERE clauses built from the same join, status, item, date, branch and
 * price-permission conditions. The third is an outer filter on the login branch. GetParams
 * supplies the @ values those clauses name, under the same presence tests, so the two methods must
 * change together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptReplenishTraceStoreBranchAppService : BaseReportAppService<RptReplenishTraceStoreBranchDTO>
    {

        /// <summary>
        /// Returns the query text. User filters appear only as @ names, while the login branch
        /// code, the granted-branch list and the permitted brand or category codes are written
        /// straight into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId
            , string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} and {1} are the WHERE clauses of the DY and AP arms, and {2} filters the
            // combined set aa. Each arm groups by branch_no, d_branch_no and trans_no, giving one
            // row per branch pair per sheet type. The AP arm swaps branch_no and d_branch_no in
            // its output. UNION drops rows that are identical across arms. tax_amt takes the tax
            // out of a tax-inclusive amount: qty 2 at 113 with tax 0.13 gives 226 × 0.13 / 1.13 =
            // 26.
            var SqlStr = @" 
SELECT  branch_no,branch_name ,d_branch_no,d_branch_name , 
                           real_qty, real_amt,order_qty,order_amt,tax_amt,trans_no
                    FROM 
                    ((SELECT  b.branch_no, --要货分店
                            branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.branch_no), ---要货分店名称
                            b.d_branch_no,  -- 发货分店编码
                            d_branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.d_branch_no),--发货分店名称  
                            isnull(sum(a.real_qty),0) as real_qty,--要货数量
                            isnull(sum(a.real_qty*a.valid_price),0) as real_amt, --要货金额
                            isnull(sum(a.order_qty),0) as order_qty, --调出数量
		                    isnull(sum(a.order_qty*a.valid_price),0) as order_amt, --调出金额
		                    isnull(sum(a.real_qty * a.valid_price * a.tax / (1 + a.tax)),0) as tax_amt,--税额
                            b.trans_no
                    FROM t_pm_sheet_detail a,   
                         t_pm_sheet_master b,   
                         t_bd_item_info c 
                    {0}
                           
                    GROUP BY    
                             b.branch_no ,
                             b.d_branch_no,
                             b.trans_no)
                    union
                    (SELECT  
                            b.d_branch_no as branch_no, --要货分店
                            branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.d_branch_no), ---要货分店名称
                            b.branch_no as d_branch_no,  -- 发货分店编码
                            d_branch_name = (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = b.branch_no),--发货分店名称 
                            isnull(sum(a.real_qty),0) as real_qty,--要货数量
                            isnull(sum(a.real_qty*a.valid_price),0) as real_amt, --要货金额
                            isnull(sum(a.order_qty),0) as order_qty, --调出数量
		                    isnull(sum(a.order_qty*a.valid_price),0) as order_amt, --调出金额
		                    isnull(sum(a.real_qty * a.valid_price * a.tax / (1 + a.tax)),0) as tax_amt,--税额
                            b.trans_no
                    FROM t_im_sheet_detail a,   
                         t_im_sheet_master b,   
                         t_bd_item_info c
                    {1}
                    GROUP BY    
                             b.branch_no ,
                             b.d_branch_no,
                             b.trans_no)
                     )aa 
{2}";
            // ptstr collects the DY arm's conditions and istr the AP arm's; most filters go into
            // both so the arms stay in step.
            System.Text.StringBuilder ptstr = new System.Text.StringBuilder();
            System.Text.StringBuilder istr = new System.Text.StringBuilder();
            // Each arm uses comma joins, so these equalities are the join; without them detail,
            // master and item rows would cross-multiply.
            ptstr.Append(" AND a.sheet_no = b.sheet_no");
            ptstr.Append(" AND a.item_no = c.item_no");
            ptstr.Append(" AND b.trans_no = 'DY'");
            // ISNULL lets a master with a null order_status pass, where a bare <> against NULL
            // would drop it.
            ptstr.Append(" AND ISNULL(b.order_status, '') <> '5'");
            ptstr.Append(" AND b.approve_flag = '1'");
            ptstr.Append(" AND ISNULL(b.order_status, '') <> '3'");
            istr.Append(" AND a.sheet_no = b.sheet_no");
            istr.Append(" AND a.item_no = c.item_no");
            istr.Append(" AND b.trans_no = 'AP'");
            istr.Append(" AND ISNULL(b.order_status, '') <> '5'");
            istr.Append(" AND b.approve_flag = '1'");
            istr.Append(" AND ISNULL(b.order_status, '') <> '3'");
            System.Text.StringBuilder sbitem = new System.Text.StringBuilder();
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {

                // GetParams appends % to year_no, making this a prefix match; season_id is matched
                // exactly.
                sbitem.Append(" AND  (c.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {

                sbitem.Append(" AND  (c.season_no = @season_id)");
            }
            ptstr.Append(sbitem.ToString());
            istr.Append(sbitem.ToString());
            // A condition is added only when its key is present and non-blank after trimming, the
            // same test GetParams uses to add the parameter; if the tests differed, the query
            // would name an undeclared @ variable.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {



                ptstr.Append(" AND b.work_date >= @beginDate ");
                istr.Append(" AND b.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {


                // @endDate carries the end of that day or a supplied time (see GetParams), so <=
                // keeps sheets dated later that day.
                ptstr.Append(" AND b.work_date <= @endDate ");
                istr.Append(" AND b.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {


                // The AP arm tests b.d_branch_no because it outputs that column as branch_no, so
                // both arms filter the code that ends up in aa.branch_no.
                ptstr.Append(" AND b.branch_no LIKE @branch_no");
                istr.Append(" AND b.d_branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {

                // GetParams gives item_no, item_clsno and item_brand a trailing %, so '01' matches
                // '0123'.
                ptstr.Append(" AND a.item_no LIKE @item_no");
                istr.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {


                ptstr.Append(" AND c.item_clsno LIKE @item_clsno");
                istr.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {

                ptstr.Append(" AND c.item_brand LIKE @item_brand");
                istr.Append(" AND c.item_brand LIKE @item_brand");
            }
           


            //按品牌，类别，款号查询 数据权限
            string GrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // sbBranch becomes {2}, applied to aa after grouping, comparing the first four
            // characters of the output branch columns.
            System.Text.StringBuilder sbBranch = new System.Text.StringBuilder();
            // Single quotes are doubled so the code stays inside the quoted literals it is
            // concatenated into below; null becomes empty.
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
            // Operator "1001" gets no branch condition, leaving {2} blank.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)//区域登陆
                {
                    // GrantBranch goes into IN() as is and must already be a list of quoted codes;
                    // DY rows are tested on aa.branch_no, AP rows on aa.d_branch_no.
                    sbBranch.Append(@" AND ((trans_no='DY' and left(aa.branch_no,4) IN(" + GrantBranch + ")) or (trans_no='AP' and left(aa.d_branch_no,4) in (" + GrantBranch + ")))");
                }
                else  if (currentBranchNo == "0000")
                {
                    //总部：按款号查的时候不能查门店负责商品
                    sbBranch.Append(" " +
                        " and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP'" +
                          
                        " and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' )))  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // A row passes when the four-character prefix of the tested column is a branch
                    // whose branch_header is the login branch, or is the login branch itself with
                    // trade_type '1'. For example, login '0102' and aa.branch_no '01020101' tests
                    // '0102'.
                    sbBranch.Append(" and ((trans_no='DY'" +
                         " and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "'" +
                            " or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (trans_no='AP'" +
                          
                          " and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "'" +
                            " or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                }
                else
                {

                    sbBranch.Append(" and ((trans_no='DY' and left(aa.branch_no,4) = '" + safeBranchNo + "')" +
                    " or (trans_no='AP' and left(aa.d_branch_no,4) = '" + safeBranchNo + "')) ");



                }
            }
            //是否走数据权限 
            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType dataRigthType = default(EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType);
            string deptNoData = null;

            bool usePriceDataAuth = UsePriceDataAuthorization();
            bool granting = CheckDataGrant(currentOperId, out dataRigthType, out deptNoData);
            //控制进价、零售价、批发价的数据权限
            if (usePriceDataAuth)
            {
                if (granting)
                {
                    // These filters go into ptstr and istr, so they narrow both arms.
                    // deptNoData is placed into IN() as is, so it must be a
                    // ready list of quoted codes.
                    if (dataRigthType == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // "1" selects a whole-code brand match; any other value uses the prefix
                        // test below.
                        string brand6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        //品牌数据权限
                        if (brand6Bit == "1")
                        {
                            ptstr.AppendFormat(" AND (c.item_brand IN({0})) ", deptNoData);
                            istr.AppendFormat(" AND (c.item_brand IN({0})) ", deptNoData);

                        }
                        else
                        {
                            // A brand passes if its first two or first one characters are listed,
                            // e.g. 'AB123' passes for 'AB' or for 'A'.
                            ptstr.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", deptNoData);
                            istr.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", deptNoData);
                        }

                    }
                    else if (dataRigthType == Domain.Admin.Contract.DataRightType.Category)
                    {
                        //类别数据权限
                        ptstr.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", deptNoData);
                        istr.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", deptNoData);
                    }
                }
                else
                {
                    // Price authorization is on but the operator has no grant, so both arms
                    // return no rows.
                    ptstr.Append(" AND 1=2");
                    istr.Append(" AND 1=2");
                }
            }


            // WHERE 1=1 lets each fragment start with AND. ptstr and istr always hold the join
            // conditions, so only strWhere3 can be empty, leaving aa unfiltered.
            string strWhere1 = ptstr.Length > 0 ? string.Format(" WHERE 1=1 {0}", ptstr.ToString()) : "";
            string strWhere2 = istr.Length > 0 ? string.Format(" WHERE 1=1 {0}", istr.ToString()) : "";
            string strWhere3 = sbBranch.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbBranch.ToString()) : "";

            string sqlString = string.Format(SqlStr, strWhere1, strWhere2, strWhere3);
            return sqlString;
        }


        /// <summary>
        /// Builds parameters matching GetSqlString's @ names; a non-null time replaces the end of
        /// day when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramsList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTemp = new DateTime(1900, 1, 1, 00, 00, 00);
                if (beginDate != null)
                {
                    beginDateTemp = beginDate.Value;
                }
                paramsList.Add(new SqlParameter("@beginDate", beginDateTemp));
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTemp = new DateTime(9999, 1, 1, 00, 00, 00);
                if (endDate != null)
                {
                    // An end date of today or later with a time given stops at that time. Any
                    // other end date gets 23:59:59 added.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateTemp = time.Value;
                    }
                    else
                    {
                        endDateTemp = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                paramsList.Add(new SqlParameter("@endDate", endDateTemp));
            }

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed and given %, e.g. ' 01 ' becomes '01%', so LIKE matches
                // codes beginning with it.
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
             
            if (conditions.ContainsKey("item_no")
                && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {

                paramsList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no")
                && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {

                paramsList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id")
                && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // No wildcard, because the query compares season_no with =.
                paramsList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim() ));
            }

            return paramsList;
        }
    }
}
