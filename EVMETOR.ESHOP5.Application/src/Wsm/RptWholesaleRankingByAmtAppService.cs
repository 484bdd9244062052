/*
 * Builds the SQL for a wholesale customer ranking. Approved SO and RI sheets are summed per
 * customer into sales, returns, gifts, cost, gross profit, tax-free amount and tax, and the rows
 * are ordered by net amount, largest first. GetSqlString puts the grouped totals in a derived
 * table. It completes that table with a WHERE built from fixed filters, optional date, branch and
 * customer filters, branch permissions and brand or item-class data rights. GetSumSqlString gives
 * the totals row, and the two export hooks turn the text margin, in the rows and in the total,
 * into percentage text.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// （批发）客户金额排行
    /// </summary>
    public partial class RptWholesaleRankingByAmtAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptWholesaleRankingByAmtDTO>
    {
        /// <summary>
        /// The inner query totals per customer. The outer query adds profit_per as text rounded to
        /// two places, e.g. avg_amt 25 on sml_amt 200 gives '0.13'. Zero sales give '0'.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            #region v1.0.0.0
            // sub_amt and real_qty count SO only, while sml_amt and sub_qty are net of returns,
            // and profit_per divides net avg_amt by net sml_amt. cost_amt falls back to
            // fn_get_avg_cost when cost_price is null, while avg_amt uses 0 there. Cost quantity
            // is divided by tr1.item_qty to convert split units into combination units. Example:
            // sub_amt_tax for 113 at tax 0.13 is 100, and total_tax is 13.
            string sql = @" 
select * , 
           case sml_amt when 0 then '0'
            else convert(varchar,Round(convert(float,avg_amt)/convert(float,sml_amt),2)) end 
             as profit_per
           from ( 
                   SELECT c.supcust_no,  --客户编码 
                          a.sup_name,  --客户名称
                          sum(case c.trans_no when 'SO' then b.real_qty else 0 end) as real_qty,  --销售数量 
                          sum(case c.trans_no when 'RI' then b.real_qty else 0 end)*-1 as return_qty,  --退货数量
                          sum(case c.trans_no when 'SO' then b.real_qty * valid_price else 0 end ) as sub_amt,  --销售金额
                          sum(case c.trans_no when 'RI' then b.real_qty * valid_price else 0 end )*-1 as return_amt  ,--退货金额
                          sum(case c.trans_no when 'SO' then (isnull((b.cost_price),dbo.fn_get_avg_cost(b.item_no,c.branch_no)) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) when 'RI' then -(isnull((b.cost_price),dbo.fn_get_avg_cost(b.item_no,c.branch_no)) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                          sum((case c.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (b.sub_amt - isnull((b.cost_price),0) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                         --- profit_per='0.00%',---毛利率

                          sum((case c.trans_no when 'RI' then -1 else 1 end)* isnull(b.send_qty,0)) as send_qty,  
                 	     sum((case c.trans_no when 'RI' then -1 else 1 end)* isnull(b.send_qty * valid_price,0)) as send_amt,
                          sum(case when c.trans_no ='SO' then b.real_qty * b.valid_price / (1 + b.tax)
                 						when c.trans_no ='RI' then b.real_qty * b.valid_price / (1 + b.tax) * -1
                 						else 0 end) as sub_amt_tax,  
                          sum(case c.trans_no when 'SO' then (b.real_qty + isnull(b.send_qty,0)) else -(b.real_qty + isnull(b.send_qty,0)) end) as sub_qty, --小计数量
                          sum(case c.trans_no when 'SO' then b.real_qty else -b.real_qty end * b.valid_price) as sml_amt ,--小计金额
                         (sum(case c.trans_no when 'SO' then b.real_qty else -b.real_qty end * b.valid_price) - 
                          sum(case when c.trans_no ='SO' then b.real_qty * b.valid_price / (1 + b.tax)
                 						when c.trans_no ='RI' then b.real_qty * b.valid_price / (1 + b.tax) * -1
                 						else 0 end)) as total_tax 
                  FROM t_bd_supcust_info a   
                 inner join t_wm_sheet_detail b on 1=1
                 inner join t_wm_sheet_master c on b.sheet_no = c.sheet_no and c.supcust_no = a.supcust_no
	        	 inner join t_bd_item_info	d on b.item_no = d.item_no
                 outer apply ( select top 1 tc.item_qty 
                            from t_bd_item_info ti 
                            join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                            where ti.combine_sta='4' and tc.item_no=b.item_no
                            ) as tr1 
                  {0}";
            #endregion

            // The WHERE text goes into the inner query ahead of its GROUP BY, so it filters detail
            // lines, not customer totals.
            StringBuilder pubWhere = new StringBuilder();
            // Only customer records (supcust_flag 'C') are ranked. The join on c.supcust_no ties
            // each sheet to one of them.
            pubWhere.Append(" AND a.supcust_flag = 'C'");
            // sub_qty and sml_amt negate every non-SO line, while send_qty and send_amt negate
            // only RI. Limiting trans_no to these two types keeps those columns consistent with
            // each other.
            pubWhere.Append(" AND (c.trans_no = 'SO' or c.trans_no = 'RI')");
            // Sheets that are not approved are ignored.
            pubWhere.Append(" AND c.approve_flag='1'");


            #region 查询条件
            // begin_date 
            if (conditions.ContainsKey("beginDate") && (!String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                // Both date bounds on c.work_date are inclusive.
                pubWhere.Append(" AND c.work_date >= @beginDate ");
            }
            // end_date
            if (conditions.ContainsKey("endDate") && (!String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                pubWhere.Append(" AND c.work_date <= @endDate ");
            }
            // 门店编码
            if (conditions.ContainsKey("branch_no") && (!String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // branch_no and supcust_no are matched with LIKE, so the bound values may contain
                // wildcards.
                pubWhere.Append(" AND c.branch_no like @branch_no");
            }
            // 客户编码
            if (conditions.ContainsKey("supcust_no") && (!String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim())))
            {
                pubWhere.Append(" AND c.supcust_no like @supcust_no");
            }
            #endregion

            //添加门店权限 
            var GrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 has no branch restriction. For everyone else, an empty GrantBranch
            // adds 1=2, so no rows come back.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(GrantBranch))
                    {
                        // A branch header sees branches whose branch_header equals GrantBranch,
                        // plus the trade_type '1' branch with that code. Other branches see only
                        // sheets whose four-character prefix equals GrantBranch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            pubWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + GrantBranch + " or (trade_type = '1' and branch_no =" + GrantBranch + ") )");
                        }
                        else
                        {
                            pubWhere.Append(" AND left(c.branch_no,4)=" + GrantBranch);
                        }
                    }
                    else
                    {
                        pubWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Area login at head office: GrantBranch is used as an IN list, and trade_type
                    // '1' branches are dropped.
                    if (!string.IsNullOrEmpty(GrantBranch))
                    {
                        pubWhere.Append(" AND left(c.branch_no,4) IN(" + GrantBranch + ")");
                        pubWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        pubWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Head office without area login: GrantBranch is only tested for emptiness.
                    // Branches with a header other than '0000', and trade_type '1' branches, are
                    // dropped.
                    if (!string.IsNullOrEmpty(GrantBranch))
                    {
                        pubWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        pubWhere.Append(" AND 1=2");
                    }
                }
            }
            #region 增加按商品 分类 品牌权限限制

            // When this setting is on, CheckDataGrant decides what is shown. False hides every
            // row; true with level Brand or Item filters the item table d by classrights; any
            // other level adds nothing.
            var isHavaRights = UsePriceDataAuthorization();//控制 系统设置中 价格类是否按 区域授权  检查授权级别
            Domain.Admin.Contract.DataRightType level;
            string classrights;
            bool isAdmin = CheckDataGrant(currentOperId, out level, out classrights);

            if (isHavaRights)
            {
                if (isAdmin)
                {
                    if (level == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Brand)  //品牌
                    {
                        // Only the value '1' compares the full brand code. Anything else,
                        // including the default '0', accepts brands whose first one or two
                        // characters are in classrights.
                        var isOne = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");//是否是一笔6位分类  “1” 是 ，“2” 否
                        if (isOne == "1")
                        {
                            pubWhere.AppendFormat(" AND (d.item_brand IN({0})) ", classrights);
                        }
                        else
                        {
                            pubWhere.AppendFormat(" AND (left(d.item_brand,2) IN({0}) OR  left(d.item_brand,1) IN({0})) ", classrights);
                        }
                    }
                    else if (level == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Item)
                    {
                        // e.g. class 0305 passes for a right of '03' or '0'.
                        pubWhere.AppendFormat(" AND (left(d.item_clsno,2) IN({0}) OR left(d.item_clsno,1) IN({0})) ", classrights);
                    }
                }
                else
                {
                    pubWhere.Append(" AND 1=2");
                }
            }
            #endregion

            // Appended last on purpose: it ends the WHERE, groups by customer code and name, and
            // closes the derived table as a, which the outer select reads to add profit_per.
            pubWhere.Append("    group by c.supcust_no,sup_name )a");

            // pubWhere is never empty at this point. WHERE 1=1 lets each piece begin with AND.
            string strWhere = pubWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", pubWhere.ToString()) : "";
            string rptSQL = string.Format(sql, strWhere);
            return rptSQL;
        }


        /// <summary>
        /// Each column is a plain sum over the customer rows. For example, two customers with
        /// avg_amt 30 and 60 on sml_amt 200 and 400 give '0.15', not the sum of their own margins.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The total margin divides summed avg_amt by summed sml_amt and is returned as text,
            // '0' when sales are zero.
            return @"SUM(sub_qty) AS sub_qty,SUM(sml_amt) AS sml_amt,SUM(sub_amt_tax) AS sub_amt_tax,SUM(total_tax) AS total_tax,SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, 
                     case SUM(sml_amt) when 0 then '0'
                        else 
                            convert(varchar,Round(convert(float,SUM(avg_amt))/convert(float,SUM(sml_amt)),2)) end
                     as profit_per ";
        }

        /// <summary>
        /// Ranks customers by net amount, highest first. Returns lower sml_amt, so a customer with
        /// large returns ranks lower.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sml_amt desc";
        }

        #region v1.0.0.0 导出的时候对毛利率单独处理

        /// <summary>
        /// Runs only for exported rows. Each profit_per text from the query is parsed and rewritten
        /// with the 'p' format, which multiplies by 100 and adds the current culture's percent
        /// sign; e.g. '0.13' becomes 13.00 and '0' becomes 0.00. Parsing also follows the current
        /// culture.
        /// </summary>
        protected override void HandleExportDatas(List<RptWholesaleRankingByAmtDTO> lst)
        {
            lst.ForEach(p =>
            {
                var profit_per = decimal.Parse(p.profit_per).ToString("p");
                p.profit_per = profit_per;
            });
        }

        #endregion

        #region v1.0.0.0 导出的时候对毛利率单独处理

        protected override void HandleExportSumDatas(RptWholesaleRankingByAmtDTO sum)
        {
            // The totals row gets the same rewriting, but a null profit_per stays null instead of
            // being parsed.
            var profit_per = sum.profit_per == null ? null : decimal.Parse(sum.profit_per).ToString("p");
            sum.profit_per = profit_per;
        }

        #endregion





    }
    /// <summary>
    /// profit_per is a string because the query returns it as varchar rounded to two places, and
    /// export replaces it with percentage text.
    /// </summary>
    public class RptWholesaleRankingByAmtDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {

        /// <summary>
        /// 客户编号
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 小计数量
        /// </summary>
        public decimal? sub_qty { get; set; }

        /// <summary>
        /// 小计金额
        /// </summary>
        public decimal? sml_amt { get; set; }

        /// <summary>
        /// 金额(不含税)
        /// </summary>
        public decimal? sub_amt_tax { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? total_tax { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? avg_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public string profit_per { get; set; }


    }

}
