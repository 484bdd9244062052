/*
 * Builds the SQL for the breakage summary split by reason. Approved JO sheets in the @beginDate to
 * @endDate range are grouped by item and by the master reason_no, so one item yields one row per
 * reason. Filters are built as in the per-item summary: LIKE conditions, then branch scope by
 * login, then brand or category data rights, all placed into the {0} slot. GetSumDictionary names
 * the SUM expressions for the quantity and amount totals.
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

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptBreakageQuerySumGroupAppService : BaseGroupReportAppService<RptBreakageQuerySumDTO>
    {


        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // The reason subquery treats a null reason_no as '' and shows 无 when no code of type
            // 'oo' matches. Example: an item with '-' lines of qty 2 under one reason and qty 3
            // under another gives two rows, 2 and 3.
            sb.Append(@"SELECT 
                        a.item_no,b.item_name,b.item_subno,b.item_size,b.unit_no,
                        SUM(case when m.db_no='-' then (a.real_qty) else 0 end) as real_qty, --出库数量
                        SUM(case when m.db_no='-' then (a.real_qty*a.valid_price) else 0 end) as sub_amt, --出库金额
                        reason=isnull((select code_name from t_bd_base_code where type_no='oo' and code_id=isnull(m.reason_no,'')),'无')
                        FROM 
                        t_im_sheet_detail a,
                        t_im_sheet_master m,
                        t_bd_item_info b,
                        t_bd_branch_info h
                        WHERE a.item_no = b.item_no and  
	                          a.sheet_no = m.sheet_no and
                              left(m.branch_no,4)= h.branch_no and 
                              m.approve_flag = 1 and
	                          m.trans_no = 'JO' and
	                          m.work_date between @beginDate and @endDate 
                              {0}
                              group by A.item_no,B.item_name,B.item_subno,B.item_size,B.unit_no,m.reason_no ");
            //{0}数据权限标记

            StringBuilder sbFilter = new StringBuilder();

            // Keep these guards identical to those in GetParams. A fragment whose parameter was
            // not added, or the reverse, breaks the query. A JSON null value under a present key
            // adds no filter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // No % is added here, so partial matching depends on the bound value.
                sbFilter.Append(" AND m.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND a.item_no like @item_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND m.order_man like @order_man ");
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND b.item_clsno like @item_clsno ");
            }


            // Only the area-login case uses this result, pasted verbatim inside IN(...).
            string grantBranchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubles single quotes so the branch fits a quoted literal; null becomes empty.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");

            // Operator 1001 skips branch scope. Others get the first matching case in order, so an
            // area login wins over branch 0000.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)//区域登录只能查询本区域的数据
                {
                    sbFilter.Append(" AND left(m.branch_no,4) IN(" + grantBranchNos + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else if (currentBranchNo == "0000")
                {
                    sbFilter.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                }
                else if (this.IsBranchHeader(currentBranchNo)) //查询当前往来单位的数据
                {
                    // Includes branches headed by the current one, plus the current branch when
                    // its trade_type is '1'.
                    sbFilter.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                }
                else
                {
                    sbFilter.Append(" and left(m.branch_no,4) = '" + safeBranchNo + "' ");
                }
            }

            //数据权限过滤
            DataRightType dataRightType;
            string brandOrCats;
            bool userPriceDataAuth = UsePriceDataAuthorization();
            bool hasDataAuth = CheckDataGrant(currentOperId, out dataRightType, out brandOrCats);
            if (userPriceDataAuth)
            {
                if (hasDataAuth)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId(Admin.Contract.SysArgument.brand_one_level_6bit.ToString(), "0");
                        if (brand_one_level_6bit == "1")
                            sbFilter.AppendFormat(" AND (b.item_brand IN({0})) ", brandOrCats);
                        else
                       {
                            // Compares one- and two-character brand prefixes, so granted code 1
                            // covers every brand starting with 1.
                            sbFilter.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", brandOrCats);
                        }

                     
                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        sbFilter.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", brandOrCats);
                    }
                }
                else
                {
                    // An operator without a grant sees nothing while price data authorization is
                    // on.
                    sbFilter.Append(" AND 1=2");
                }
            }
            // The filter text replaces {0}, and each fragment opens with AND so it chains onto the
            // WHERE.
            string sql = string.Format(sb.ToString(), sbFilter);

            return sql;
        }
        /// <summary>
        /// Maps the real_qty and sub_amt columns to SUM expressions over the report's rows; rows
        /// with real_qty 2 and 3 give 5.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"real_qty",new SumExpression("SUM(real_qty)")},       
                {"sub_amt",new SumExpression("SUM(sub_amt)")}  
            };
        }

        
    }
}
