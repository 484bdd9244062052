/*
 * Builds the SQL and parameters for the historical stock report from the daily stock summary table
 * t_da_jxc_daysum. GetSqlString produces one query per item and branch: an opening quantity from
 * rows dated before the start, the movements inside the period, and a derived closing quantity.
 * GetParams creates @beginDate, @endDate and the filter parameters from the same condition keys
 * that GetSqlString tests, so the two must be changed together. GetSqlString5 is a second query
 * form that takes opening and closing figures from stored daily snapshots, and FixJXCData runs a
 * database procedure for one item and branch over a date range.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptHistoricalStockAppService : BaseReportAppService<RptHistoricalStockDTO>
    {
        /// <summary>
        /// Assembles a composite-format SQL template, builds a WHERE fragment from the conditions
        /// and the operator's branch and data grants, and fills the template with string.Format.
        /// The {0} slot receives the WHERE clause, and {1} and {2} receive the SQL expressions for
        /// the opening and closing cost price.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // The template is later passed through string.Format, so a literal brace added to this
            // SQL must be written doubled or the format call throws. Subquery a gives one row for
            // each item and branch pair that ever appears in t_da_jxc_daysum. bb sums the
            // movements between @beginDate and @endDate, both cut to their yyyy-mm-dd text by
            // style 120. initStock nets every movement dated before @beginDate into an opening
            // quantity. settle_qty is opening plus pi, pos_ret, mi and oo, minus so, pos and mo:
            // 10 opening, 5 pi, 2 so, 3 pos, 1 pos_ret, 4 mo gives 7. Every movement is wrapped in
            // ISNULL, so a pair with no movements reads as 0, not NULL.
            sb.Append(@"SELECT	a.branch_no,   
	                             a.item_no,
	                             item_picture=b.item_picture,
	                             b.item_subno AS item_subno,   
	                             c.branch_clsno as branch_clsno,
	                             d.branch_clsname as branch_clsname,
	                             b.item_name as item_name, 
	                             b.item_clsno AS item_clsno,
	                             b.item_brand AS item_brand,
	                             b.main_supcust as main_supcust,
	                             sn.season_name,
	                             b.year_no,
	                             item_sup_flag = (case (b.item_sup_flag) when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'E' then '自产' when 'F' then '扣率代销' else '购销' end),
	                             cost_price=0.00, 
	                             init_qty=ISNULL(initStock.stock_qty,0.00), 
	                             ISNULL(initStock.stock_qty,0.00) * isnull(a.init_costprice,0.00) as init_amt,
	                             init_amt2=0.00, 
	                             ISNULL(bb.pi_qty,0.00) as pi_qty,
	                             ISNULL(bb.pi_amt,0.00) as pi_amt,
	                             ISNULL(bb.so_qty,0.00) as so_qty,
	                             ISNULL(bb.so_amt,0.00) as so_amt,
	                             ISNULL(bb.pos_qty,0.00) as pos_qty, 
	                             ISNULL(bb.pos_amt,0.00) as pos_amt,
                                 ISNULL(bb.pos_ret_qty,0.00) as pos_ret_qty, 
	                             ISNULL(bb.pos_ret_amt,0.00) as pos_ret_amt,
	                            ISNULL(bb.mi_qty,0.00) as mi_qty,   
	                            ISNULL(bb.mi_amt,0.00) as mi_amt ,
	                            ISNULL(bb.mo_qty,0.00) as mo_qty,   
	                            isnull(bb.mo_amt,0.00) as mo_amt ,  
	                            ISNULL(bb.oo_qty,0.00) as oo_qty,   
	                            isnull(bb.oo_amt,0.00) as oo_amt ,  

                                isnull(bb.mo_qty,0.00) *  isnull(a.init_costprice,0.00) as  mo_cost_amt,                            

	                            ISNULL(bb.avg_cost_amt,0.00) as avg_cost_amt ,   
	                            ISNULL(bb.avg_profit_amt,0.00) as  avg_profit_amt, 
	                            settle_qty=ISNULL(initStock.stock_qty,0.00) + ISNULL(bb.pi_qty,0.00) - ISNULL(bb.so_qty,0.00) 
			                            - ISNULL(bb.pos_qty,0.00) + ISNULL(bb.pos_ret_qty,0.00) + ISNULL(bb.mi_qty,0.00)
			                            - ISNULL(bb.mo_qty,0.00) + ISNULL(bb.oo_qty,0.00),  
                                (ISNULL(initStock.stock_qty,0.00) + ISNULL(bb.pi_qty,0.00) - ISNULL(bb.so_qty,0.00) 
			                            - ISNULL(bb.pos_qty,0.00) + ISNULL(bb.pos_ret_qty,0.00) + ISNULL(bb.mi_qty,0.00)
			                            - ISNULL(bb.mo_qty,0.00) + ISNULL(bb.oo_qty,0.00))*isnull(a.settle_costprice,0.00) as settle_amt, 
	                            settle_amt2=0.00,   
	                            compute_settle_amt=0.00,
	                             e.sup_name as sup_name,
	                             g.item_clsname as item_clsname,
	                             f.item_brandname as brand_name,
	                             c.branch_name as branch_name   
                            FROM (SELECT daysum.item_no,daysum.branch_no,
                                    init_costprice={1}, 
                                    settle_costprice={2} 
		                            FROM t_da_jxc_daysum daysum WITH(NOLOCK)
                                 -- left join t_pc_branch_price bp on daysum.item_no = bp.item_no and daysum.branch_no = bp.branch_no
	                            -- where isnull(bp.sale_flag,'0') <> '2'
		                            GROUP BY daysum.item_no,daysum.branch_no ) a
                            LEFT JOIN (SELECT a.item_no,a.branch_no,
				                            sum(a.pi_qty ) as pi_qty,
				                            sum(a.pi_amt ) as pi_amt,
				                            sum(a.so_qty) as so_qty,
				                            sum(a.so_amt) as so_amt,
				                            sum(a.pos_qty + a.pos_send_qty) as pos_qty, 
				                            sum(pos_amt) as pos_amt,
                                            sum(a.pos_ret_qty) as pos_ret_qty, 
				                            sum(a.pos_ret_amt) as pos_ret_amt,
				                            sum(mi_qty + di_qty) as  mi_qty,   
				                            sum(mi_amt + di_amt) as mi_amt ,
				                            sum(mo_qty + do_qty) as  mo_qty,   
				                            sum(mo_amt + do_amt) as mo_amt , 
				                            sum(a.oo_qty) as  oo_qty,   
				                            sum(a.oo_amt) as oo_amt ,  
				                            sum(a.avg_cost_amt) as avg_cost_amt ,   
				                            sum(a.avg_profit_amt) as  avg_profit_amt
			                            FROM t_da_jxc_daysum a WITH(NOLOCK)
			                            WHERE a.oper_date>=convert(varchar(10),@beginDate,120) 
			                            AND a.oper_date<=convert(varchar(10),@endDate,120)
			                            GROUP BY a.item_no,a.branch_no
		                            ) bb ON a.item_no = bb.item_no AND a.branch_no = bb.branch_no
                            LEFT JOIN (SELECT item_no,branch_no,
				                            SUM(a.pi_qty -  a.so_qty - a.pos_qty-  a.pos_send_qty +a.pos_ret_qty +mi_qty + di_qty - mo_qty - do_qty + oo_qty) stock_qty
                                            FROM t_da_jxc_daysum a
                                            WHERE oper_date < convert(varchar(10),@beginDate,120) 
                                            group by item_no,branch_no
                                    ) initStock ON a.branch_no = initStock.branch_no AND a.item_no = initStock.item_no
                            left join t_bd_item_info b on a.item_no=b.item_no
                            left join t_bd_branch_info c on a.branch_no=c.branch_no
                            left join t_bd_branch_area d on c.branch_clsno=d.branch_clsno
                            left join t_bd_supcust_info e on (e.supcust_no=b.main_supcust and e.supcust_flag='S')
                            left join t_bd_item_brand f on f.item_brand=b.item_brand
                            left join t_bd_item_cls g on g.item_clsno=b.item_clsno
                            left join t_bd_season_code sn ON sn.season_id=b.season_no
                            {0}
                         ");
            StringBuilder whereBuilder = new StringBuilder();

            // The noItemStock flag only narrows the result, to items whose item_stock is '1'. When
            // the key is missing or false, no item_stock filter is added.
            if (conditions.ContainsKey("noItemStock") && conditions["noItemStock"].ToObject<bool>())
            {
                whereBuilder.Append(" AND b.item_stock ='1' ");
            }
            // Always appended, so the WHERE clause is never empty. It drops item and branch pairs
            // whose opening quantity and every period movement are all zero. A pair with a nonzero
            // opening and no movements is still kept.
            whereBuilder.Append(@" and (ISNULL(initStock.stock_qty,0.00) <> 0 or ISNULL(bb.pi_qty,0.00) <>0 or ISNULL(bb.so_qty,0.00) <> 0 or ISNULL(bb.pos_qty,0.00) <>0 or ISNULL(bb.pos_ret_qty,0.00) <> 0
                                   or ISNULL(bb.mi_qty,0.00) <> 0 or ISNULL(bb.mo_qty,0.00) <> 0 or ISNULL(bb.oo_qty,0.00) <> 0)");

            // Each text filter is added only when its key exists and holds a non-blank value after
            // trimming. The same test appears in GetParams, which adds the matching @ parameter
            // with a trailing '%', so LIKE does a prefix match. For example, "01" matches branch
            // numbers starting with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND  b.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.item_no like @item_no");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND b.main_supcust like @sup_no");
            }
            // branch_area is matched against the branch's class number from t_bd_branch_info
            // (alias c), not against a column of the summary rows.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND c.branch_clsno like @branch_area");
            }
            // year_no is compared with LIKE, so with the '%' added in GetParams, a value such as
            // "20" matches every year_no starting with those characters.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND  (b.year_no like @year_no)");
            }

            // season_id is the only filter compared with '=', and GetParams passes it without a
            // wildcard, so it must equal b.season_no exactly.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND  (b.season_no = @season_id)");
            }


            // The grant string is placed directly into the SQL text below, both as a single value
            // after '=' and as a list inside IN(...). Its format therefore has to fit both uses.
            string grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // For operator "1001" none of the branch filters in this block or the next are added.
            // For any other operator, both blocks apply, and because each adds its own AND terms,
            // a row must pass both.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        // For an operator whose branch is not "0000", the first four characters of
                        // the branch number must equal the grant value.
                        whereBuilder.AppendFormat(" AND left(a.branch_no,4)={0}", grantBranchNo);
                    }
                    else
                    {
                        // An empty grant adds the always-false "1=2", so the query returns no rows
                        // instead of running without a branch limit.
                        whereBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // With branch "0000", this first block limits rows only for an area login. A
                    // non-area "0000" login is handled solely by the third case of the next block.
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranchNo))
                        {
                            // For an area login the grant string is used as an IN list, so each
                            // granted branch matches by its four-character prefix.
                            whereBuilder.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantBranchNo);
                        }
                        else
                        {
                            whereBuilder.Append(" AND 1=2");
                        }
                    }
                }


            }

            // The second branch block narrows the same rows further. Branch headers see their own
            // branch and the branches that list them as branch_header. Other branches see only
            // their own branch number. "0000" logins are limited by the grant list or by the
            // header rule below.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        // IsBranchHeader decides between the subquery form, which admits every
                        // branch whose branch_header equals the grant plus the granted branch
                        // itself when its trade_type is '1', and an exact match on the grant.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereBuilder.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                        }
                        else
                        {
                            whereBuilder.Append(" AND a.branch_no=" + grantBranchNo);
                        }
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        whereBuilder.Append(" AND a.branch_no IN(" + grantBranchNo + ")");
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // For a non-area "0000" login with a non-empty grant, only branches not
                    // assigned to a header other than '0000' in t_bd_branch_info remain. The grant
                    // value itself is not placed in the SQL here, only tested for emptiness.
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        whereBuilder.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                    }
                }
            }


            // The item data-right filter is also skipped for operator "1001". It runs only when
            // UsePriceDataAuthorization is on.
            if (currentOperId != "1001")
            {
                DataRightType dataRightType;
                string dataGrant;

                bool useItemDataAuthorization = UsePriceDataAuthorization();
                // CheckDataGrant is called even when authorization is off, but its outcome, the
                // right type and the grant list are used only inside the check below.
                bool result = CheckDataGrant(currentOperId, out dataRightType, out dataGrant);
                if (useItemDataAuthorization)
                {
                    if (result)
                    {
                        if (dataRightType == DataRightType.BRAND)
                        {
                            //品牌一级6位
                            string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                            // When the system value brand_one_level_6bit is "1", brands match the
                            // grant list exactly. Otherwise an item's brand passes when its first
                            // two or its first one character is in the list, so a grant of '1'
                            // admits every brand starting with 1.
                            if (brand_one_level_6bit == "1")
                            {
                                whereBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", dataGrant);
                            }
                            else
                            {
                                whereBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataGrant);
                            }
                        }
                        else if (dataRightType == DataRightType.CLASS)
                        {
                            // Class rights match the first two or the first one character of
                            // item_clsno against the grant list, in the same way as the prefix
                            // brand check.
                            whereBuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataGrant);
                        }
                    }
                    else
                    {
                        // When authorization is on but CheckDataGrant fails, "1=2" hides every
                        // row. Any right type other than BRAND or CLASS adds no item filter at
                        // all.
                        whereBuilder.Append(" AND 1=2");
                    }
                }
            }

            // These stay "0.00" unless the database setting init_settle_price is "1". In that case
            // init_amt and settle_amt in the template come out as zero, since each is a quantity
            // multiplied by 0.00.
            string init_settle_price = "0.00";
            string settle_settle_price = "0.00";
            if (ConfigManager.GetDBConfig<string>("init_settle_price", "0") == "1")
            {
                // Opening cost price is the cost_price of the latest summary row strictly before
                // @beginDate for the same item and branch. If no earlier row exists the subquery
                // yields NULL, which the template's isnull turns into 0.00.
                init_settle_price = "(select top 1 cost_price from t_da_jxc_daysum where item_no=daysum.item_no and branch_no=daysum.branch_no and oper_date<@beginDate order by oper_date desc)";
                // Closing cost price is taken from the latest row on or before @endDate. Unlike
                // the bb and initStock subqueries, these two compare oper_date with the full
                // parameter values rather than their date-only text.
                settle_settle_price = "(select top 1 cost_price from t_da_jxc_daysum where item_no=daysum.item_no and branch_no=daysum.branch_no and oper_date<=@endDate order by oper_date desc)";
            }
            string whereStr = whereBuilder.Length > 0 ? string.Format("Where 1=1 {0}", whereBuilder.ToString()) : "";
            // The argument order fixes the slots: whereStr fills {0}, init_settle_price fills {1}
            // and settle_settle_price fills {2} in the template.
            string sql = string.Format(sb.ToString(), whereStr, init_settle_price, settle_settle_price);
            return sql;
        }

        /// <summary>
        /// Builds a UNION ALL of two grouped queries over t_da_jxc_daysum. The first part covers
        /// item and branch pairs with rows inside the date range. The second part covers pairs
        /// whose rows all fall before the range and that have no row inside it. The first part's
        /// WHERE clause fills {0} and the second part's fills {1}. The year_no and season_id
        /// filters are not applied in this form, and the item data-right filter here is not limited
        /// to operators other than "1001".
        /// </summary>
        protected string GetSqlString5(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // Opening values (init_qty, init_amt, init_amt2) come from the row at the group's
            // earliest oper_date. Closing values and cost_price come from the row at its latest
            // oper_date. Movements are summed across the group. settle_amt_notax divides the
            // closing amount by one plus purchase_tax, so 113 with a tax of 0.13 gives 100.
            // b.purchase_tax is in the GROUP BY so it can appear outside an aggregate.
            sb.Append(@"SELECT a.branch_no,   
                         a.item_no,   
                         max(b.item_picture) as item_picture,
                         max(b.item_subno)as item_subno,   
                         max(c.branch_clsno) as branch_clsno,
                         max(d.branch_clsname) as branch_clsname,
                         max(b.item_name) as item_name, 
                         max(b.item_clsno) as item_clsno,
                         max(b.main_supcust) as main_supcust,
                         max(sn.season_name) as season_name,
			             max(b.year_no) as year_no,
                         item_sup_flag = (case max(b.item_sup_flag) when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'E' then '自产' when 'F' then '扣率代销' else '购销' end),
                         cost_price=(select cost_price from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)), 

                        mo_cost_amt = (select cost_price from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)) 
					                    * sum(mo_qty + do_qty),

                         init_qty=(select init_qty from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=min(a.oper_date)), 
                         init_amt=(select init_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=min(a.oper_date)), 
                         init_amt2=(select init_amt2 from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=min(a.oper_date)), 
                         sum(a.pi_qty ) as pi_qty,
                         sum(a.pi_amt ) as pi_amt,
                         sum(a.so_qty) as so_qty,
                         sum(a.so_amt) as so_amt,
	                 	sum(mi_qty + di_qty) as  mi_qty,   
	                 	sum(mi_amt + di_amt) as mi_amt ,
	                 	sum(a.oo_qty) as  oo_qty,   
	                 	sum(a.oo_amt) as oo_amt ,  
	                 	sum(a.avg_cost_amt) as avg_cost_amt ,   
	                 	sum(a.avg_profit_amt) as  avg_profit_amt, 
                        settle_qty=(select settle_qty from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),  
                        settle_amt=(select settle_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),  
                        settle_amt2=(select settle_amt2 from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),   
	  	                settle_amt_notax=(select settle_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date))/(1+isnull(b.purchase_tax,0)),

                         sum(mo_qty + do_qty) as  mo_qty,   
	                 	 sum(mo_amt + do_amt) as mo_amt ,  

                         sum(a.pos_qty ) as pos_qty, 
                         sum(pos_amt ) as pos_amt,

                        sum(pos_ret_qty) as pos_ret_qty, 
	                    sum(pos_ret_amt) as pos_ret_amt,

	                     adj_amt = sum(a.cost_change_amt),
                        compute_settle_amt=sum(a.settle_amt- (a.init_amt + a.pi_amt +(a.mi_amt+a.di_amt) + a.oo_amt - a.avg_cost_amt - (mo_cost_amt))),
                         max(e.sup_name) as sup_name,
                         max(g.item_clsname) as item_clsname,
                         max(f.item_brandname) as brand_name,
                         max(c.branch_name) as branch_name   
                        FROM t_da_jxc_daysum a
                        left join t_bd_item_info b on a.item_no=b.item_no
	                    left join t_bd_branch_info c on a.branch_no=c.branch_no
	                    left join t_bd_branch_area d on c.branch_clsno=d.branch_clsno
	                    left join t_bd_supcust_info e on (e.supcust_no=b.main_supcust and e.supcust_flag='S')
	                    left join t_bd_item_brand f on f.item_brand=b.item_brand
	                    left join t_bd_item_cls g on g.item_clsno=b.item_clsno
                        left join t_bd_season_code sn ON sn.season_id=b.season_no
                        {0} ");
            // The second part reports a pair with no activity in the range. The latest pre-range
            // snapshot supplies both the opening and the closing figures, and every movement
            // column is a literal 0.00. Its column list and order must match the first part for
            // UNION ALL to line up.
            sb.Append(@"  union all SELECT a.branch_no,   
                        a.item_no,   
                        max(b.item_picture) as item_picture,
                        max(b.item_subno)as item_subno,   
                        max(c.branch_clsno) as branch_clsno,
                        max(d.branch_clsname) as branch_clsname,
                        max(b.item_name) as item_name, 
                        max(b.item_clsno) as item_clsno,
                        max(b.main_supcust) as main_supcust,
                        max(sn.season_name) as season_name,
			            max(b.year_no) as year_no,
                        item_sup_flag = (case max(b.item_sup_flag) when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'E' then '自产' when 'F' then '扣率代销' else '购销' end),
                        cost_price=(select cost_price from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)), 
                        mo_cost_amt = 0.00 ,
                        init_qty=(select settle_qty from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)), 
                        init_amt=(select settle_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)), 
                        init_amt2=(select settle_amt2 from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)), 
                        0.00 as pi_qty,
                        0.00 as pi_amt,
                        0.00 as so_qty,
                        0.00 as so_amt,
	  	                0.00 as  mi_qty,   
	  	                0.00 as mi_amt ,
	  	                0.00 as  oo_qty,   
	  	                0.00 as oo_amt ,  
	  	                0.00 as avg_cost_amt ,   
	  	                0.00 as  avg_profit_amt, 
                        settle_qty=(select settle_qty from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),  
                        settle_amt=(select settle_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),  
                        settle_amt2=(select settle_amt2 from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date)),   
	  	                settle_amt_notax=(select settle_amt from t_da_jxc_daysum where item_no=a.item_no and branch_no=a.branch_no and oper_date=max(a.oper_date))/(1+isnull(b.purchase_tax,0)),
                        0.00 as  mo_qty,   
	  	                0.00 as mo_amt ,  

                        0.00 as pos_qty, 
                        0.00 as pos_amt,
                        0.00 as pos_ret_qty, 
	                    0.00 as pos_ret_amt,

	                    adj_amt = 0.00,
                        compute_settle_amt=0.00,
                        max(e.sup_name) as sup_name,
                        max(g.item_clsname) as item_clsname,
                        max(f.item_brandname) as brand_name,
                        max(c.branch_name) as branch_name   
                        FROM t_da_jxc_daysum a
                        left join t_bd_item_info b on a.item_no=b.item_no
	                    left join t_bd_branch_info c on a.branch_no=c.branch_no
	                    left join t_bd_branch_area d on c.branch_clsno=d.branch_clsno
	                    left join t_bd_supcust_info e on (e.supcust_no=b.main_supcust and e.supcust_flag='S')
	                    left join t_bd_item_brand f on f.item_brand=b.item_brand
	                    left join t_bd_item_cls g on g.item_clsno=b.item_clsno
                        left join t_bd_season_code sn ON sn.season_id=b.season_no
                        {1}");

            // whereBuilder filters the first part, whereBuilder2 filters the second part, and
            // whereBuilder1 forms the WHERE of the NOT EXISTS subquery that ties table j to the
            // outer row a.
            StringBuilder whereBuilder = new StringBuilder();
            StringBuilder whereBuilder1 = new StringBuilder();
            StringBuilder whereBuilder2 = new StringBuilder();
            // These two join terms are always present, so whereStr1 is never empty and the NOT
            // EXISTS check always compares j with the same item and branch.
            whereBuilder1.Append(" AND a.item_no=j.item_no");
            whereBuilder1.Append(" AND a.branch_no=j.branch_no");
            // A begin date limits the first part to rows from @beginDate on and the second part to
            // rows before it. If beginDate is absent, the second part has no date bound of its
            // own.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.oper_date>=@beginDate");
                whereBuilder1.Append(" AND j.oper_date >= @beginDate");
                whereBuilder2.Append(" AND a.oper_date < @beginDate");
            }
            // The end date bounds only the first part and the NOT EXISTS probe, so the second part
            // may still read rows dated before @beginDate regardless of @endDate.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.oper_date<=@endDate");
                whereBuilder1.Append(" AND j.oper_date<=@endDate");
            }

            // Each text filter goes to both parts, so the in-range and the before-range rows are
            // narrowed by the same conditions.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.branch_no like @branch_no");
                whereBuilder2.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND  b.item_clsno like @item_clsno");
                whereBuilder2.Append(" AND  b.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.item_no like @item_no");
                whereBuilder2.Append(" AND a.item_no like @item_no");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND b.main_supcust like @sup_no");
                whereBuilder2.Append(" AND b.main_supcust like @sup_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND c.branch_clsno like @branch_area");
                whereBuilder2.Append(" AND c.branch_clsno like @branch_area");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND  b.item_brand like @item_brand");
                whereBuilder2.Append(" AND  b.item_brand like @item_brand");
            }

            // Same grant lookup and branch rules as GetSqlString, with each term written to both
            // builders so the two union parts see the same branches.
            string grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // For operator "1001" neither branch block adds anything. For others, the prefix rule
            // here and the header or exact rule below both apply to each part.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        whereBuilder.AppendFormat(" AND left(a.branch_no,4)={0}", grantBranchNo);
                        whereBuilder2.AppendFormat(" AND left(a.branch_no,4)={0}", grantBranchNo);
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                        whereBuilder2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranchNo))
                        {
                            whereBuilder.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantBranchNo);
                            whereBuilder2.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantBranchNo);
                        }
                        else
                        {
                            whereBuilder.Append(" AND 1=2");
                            whereBuilder2.Append(" AND 1=2");
                        }
                    }
                }


            }

            // Second branch block, mirroring GetSqlString. An empty grant in any handled case adds
            // "1=2" to both parts.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereBuilder.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                            whereBuilder2.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                        }
                        else
                        {
                            whereBuilder.Append(" AND a.branch_no=" + grantBranchNo);
                            whereBuilder2.Append(" AND a.branch_no=" + grantBranchNo);
                        }
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                        whereBuilder2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        whereBuilder.Append(" AND a.branch_no IN(" + grantBranchNo + ")");
                        whereBuilder2.Append(" AND a.branch_no IN(" + grantBranchNo + ")");
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                        whereBuilder2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchNo))
                    {
                        whereBuilder.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                        whereBuilder2.Append(" AND a.branch_no NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                        whereBuilder2.Append(" AND 1=2");
                    }
                }
            }


            // This data-right block has no operator check around it, so it runs for every operator
            // whenever UsePriceDataAuthorization is on.
            DataRightType dataRightType;
            string dataGrant;
            bool useItemDataAuthorization = UsePriceDataAuthorization();
            bool result = CheckDataGrant(currentOperId, out dataRightType, out dataGrant);
            if (useItemDataAuthorization)
            {
                if (result)
                {
                    if (dataRightType == DataRightType.BRAND)
                    {
                        //品牌一级6位
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            whereBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", dataGrant);
                            whereBuilder2.AppendFormat(" AND (b.item_brand IN({0})) ", dataGrant);
                        }
                        else
                        {
                            whereBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataGrant);
                            whereBuilder2.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataGrant);
                        }
                    }
                    else if (dataRightType == DataRightType.CLASS)
                    {
                        whereBuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataGrant);
                        whereBuilder2.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataGrant);
                    }
                }
                else
                {
                    whereBuilder.Append(" AND 1=2");
                    whereBuilder2.Append(" AND 1=2");
                }
            }

            // GROUP BY is appended to the filter text itself, so whereStr ends with the grouping
            // and nothing else can follow the WHERE terms.
            whereBuilder.Append(" group by a.item_no,a.branch_no,b.purchase_tax ");
            // Always non-empty because of the two join terms added at the start.
            string whereStr1 = whereBuilder1.Length > 0 ? string.Format("Where 1=1 {0}", whereBuilder1.ToString()) : "";
            // Keeps a before-range pair only when no row for the same item and branch falls inside
            // the range. This stops a pair from appearing in both union parts.
            whereBuilder2.Append(" AND not exists(select top 1 1 from t_da_jxc_daysum j  " + whereStr1 + " )");
            // The grouping is added after NOT EXISTS so the second part's WHERE terms, including
            // the subquery, all come before GROUP BY.
            whereBuilder2.Append(" group by a.item_no,a.branch_no,b.purchase_tax ");

            // Both builders always hold at least a GROUP BY by now, so each clause starts with
            // "Where 1=1".
            string whereStr = whereBuilder.Length > 0 ? string.Format("Where 1=1 {0}", whereBuilder.ToString()) : "";
            string whereStr2 = whereBuilder2.Length > 0 ? string.Format("Where 1=1 {0}", whereBuilder2.ToString()) : "";


            // whereStr fills {0} after the first part and whereStr2 fills {1} after the second
            // part.
            string sql =
                string.Format(sb.ToString(),
                whereStr, whereStr2);
            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters
                  = new List<SqlParameter>();
            // Defaults are a far-past start and a far-future end, so a missing or null date leaves
            // that side effectively unbounded.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A blank string skips parsing. A value that converts to a null DateTime? keeps the
            // default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null)
                {
                    beginDate = date.Value;
                }
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                if (date != null)
                {
                    // When the end date is today or later and a time was supplied, that time
                    // becomes the end. Otherwise the given day is extended to 23:59:59, so an end
                    // date at midnight covers that whole day.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time != null)//大于等于
                    {
                        endDate = time.Value;
                    }
                    else//小于
                    {
                        // Adds 23 hours, 59 minutes and 59 seconds to the given value. A value
                        // that already has a time of day moves past that day by the same amount.
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed value plus '%' makes the LIKE in the SQL a prefix match on branch_no.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            // No wildcard is added because the SQL compares season_no with '=' for this parameter.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return parameters;
        }

        /// <summary>
        /// Runs the procedure pr_da_jxc_rebuild with the item, branch and begin and end dates,
        /// passed as the given strings without parsing. The returned response is a freshly created
        /// ResultResponse and does not carry the command's result. Repository must be a DbContext
        /// at run time, or the cast throws InvalidCastException.
        /// </summary>
        public ResultResponse<int> FixJXCData(string begin_date, string end_date, string item_no, string branch_no)
        {
            ResultResponse<int> result = new ResultResponse<int>();
            IList<SqlParameter> parameters = new List<SqlParameter>();
            // The parameter order must match the order in which the EXEC text lists @item_no,
            // @branch_no, @begin_date and @end_date.
            parameters.Add(new SqlParameter("@item_no", item_no));
            parameters.Add(new SqlParameter("@branch_no", branch_no));
            parameters.Add(new SqlParameter("@begin_date", begin_date));
            parameters.Add(new SqlParameter("@end_date", end_date));

            ((DbContext)Repository).Database.ExecuteSqlCommand("exec pr_da_jxc_rebuild @item_no,@branch_no,@begin_date,@end_date", parameters.ToArray());
            // No field of the response is set, so callers receive its default values whatever the
            // procedure did.
            return result;
        }

    }
}
