/*
 * Builds the SQL for a per-branch, per-category stock turnover report and supplies its parameters.
 * GetSqlString sums monthly stock rows from t_da_jxc_month by branch and by the category found
 * from the first four characters of each item's category code. An outer select then derives
 * average stock, average sale price and turnover figures from those sums. Branch and data-right
 * filters are added from the caller's login context. GetParams must supply every parameter the
 * chosen fragments use, and @monthdaynum on every call, because the template refers to it whatever
 * the conditions.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptStockRateClassAppService : BaseReportAppService<RptStockRateClassDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The template has two slots. {0} receives the WHERE text and {1} the GROUP BY that
            // closes derived table t. Average stock is (init + remain) / 2, so init 100 and remain
            // 300 give 200. With cost 400, c_zj and c_velocity are then 400 / 200 = 2. Each ratio
            // falls back to 0 when its divisor or cost is zero. c_velocity also does so when the
            // stock sum is negative, and c_zj also does so when sale_qty is 0.
            string var_sql = @"select 
                        t.item_clsno,           --类别编码
                        t.item_clsname,         --类别名称
                        t.sale_qty,             --销售数量
                        t.sale_amt,             --销售金额
                        c_avg_amt=case when t.init_amt+t.remain_amt=0 then 0 else (t.init_amt+t.remain_amt)/2 end,              --本月平均库存金额
                        c_sale_avgamt = case  when t.sale_amt=0 or t.sale_qty=0 then 0 else t.sale_amt/t.sale_qty end,--平均销售金额
                        c_zj= case when t.init_amt+t.remain_amt=0 or sale_qty=0 or cost_amt=0 then 0 else cost_amt/((t.init_amt+t.remain_amt)/2) end ,--类别周转率
                        t.in_qty,               --总库存数量
                        t.cost_amt,             --总销售成本金额
                        c_velocity = case when t.init_amt+t.remain_amt<=0 or cost_amt=0 then 0 else cost_amt/((t.init_amt+t.remain_amt)/2) end,--分店库存周转率 
                        c_zj_stock= case when (convert(decimal(16,4),round(case when t.init_amt+t.remain_amt=0 or cost_amt=0 or cost_amt/((t.init_amt+t.remain_amt)/2)=0 then 0 else @monthdaynum/(cost_amt/((t.init_amt+t.remain_amt)/2)) end,1) ))<0 then 0 
                        else (convert(decimal(16,4),round(case when t.init_amt+t.remain_amt=0 or cost_amt=0 or cost_amt/((t.init_amt+t.remain_amt)/2)=0 then 0 else 365/(cost_amt/((t.init_amt+t.remain_amt)/24)) end,1) )) end,--库存周转天数
                        (select e.branch_name from dbo.t_bd_branch_info e where e.branch_no=t.branch_no) as branch_name, --仓库编码
                        t.branch_no 
                        from 
                        (select a.branch_no,
                        c.item_clsno,
                        c.item_clsname,
                        sum(a.so_qty + a.pos_qty)  as sale_qty,
                        sum(a.so_amt + a.pos_amt)  as sale_amt,
                        sum(isnull(a.init_amt,0))            as init_amt,
                        sum(a.settle_amt)          as remain_amt,
                        sum(a.settle_qty ) as in_qty,
                        sum(a.avg_cost_amt)        as cost_amt 
                        from t_da_jxc_month a,
                        t_bd_item_info b,
                        t_bd_item_cls c
          {0} {1}";
            StringBuilder whereCondition = new StringBuilder();
            // These three joins are always appended, so the WHERE built at the end is never empty
            // and the FROM list is never left as a bare cross join.
            whereCondition.Append(" AND b.item_stock='1'");
            whereCondition.Append(" AND a.item_no = b.item_no");
            // The category table is keyed by a four-character prefix, so every item whose code
            // starts with the same four characters rolls up into one category row.
            whereCondition.Append(" AND c.item_clsno = substring(b.item_clsno, 1, 4) ");
            //分店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%' to the branch value, so this matches every branch number
                // that starts with the given text.
                whereCondition.Append(" AND a.branch_no like @branch_no ");
            }
            //月份
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // @month is bound without a wildcard, so LIKE here requires the first six
                // characters of oper_date's text form to equal the month value.
                whereCondition.Append(" AND (convert(varchar(6),a.oper_date) like @month)");
            }
            //查询权限
            string permissionWhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // For operator "1001" no branch restriction is added, so every branch is visible.
            if (currentOperId != "1001")
            {
                // When the login branch is not "0000" and GetGrantBranch returns nothing, "1=2" is
                // appended and the report returns no rows.
                if (currentBranchNo != "0000")
                {
                    //非总公司  
                    if (!string.IsNullOrEmpty(permissionWhere))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // permissionWhere is spliced in as SQL text, so it must already be a
                            // literal that SQL accepts. Rows come from branches headed by it, plus
                            // the trade_type '1' branch whose number equals it.
                            whereCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + permissionWhere + " or (trade_type = '1' and branch_no =" + permissionWhere + ") )");
                        }
                        else
                        {
                            whereCondition.Append(" AND left(a.branch_no,4)=" + permissionWhere);
                        }
                    }
                    else
                    {
                        whereCondition.Append(" AND 1=2");
                    }
                }
                else
                {
                    //总公司
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        //大区经理登录 仅查看本大区门店
                        if (!string.IsNullOrEmpty(permissionWhere))
                        {
                            // For the area login, rows are limited to the granted list and
                            // branches with trade_type '1' are then removed.
                            whereCondition.Append(" AND left(a.branch_no,4) IN(" + permissionWhere + ")");
                            //排除省市级经销商
                            whereCondition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            whereCondition.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo == "0000")
                    {
                        //总公司登录 查询所有门店
                        if (!string.IsNullOrEmpty(permissionWhere))
                        {
                            // permissionWhere is only tested for being non-empty here. Rows are
                            // limited to branches headed by "0000" that are not trade_type '1'.
                            whereCondition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                        {
                            whereCondition.Append(" AND 1=2");
                        }
                    }
                }
            }

            #region 数据权限

            DataRightType dataRightType;
            string dataRightData;
            // Data rights apply only when price-data authorization is on. If the operator has no
            // grant, "1=2" hides everything.
            bool isCostData = UsePriceDataAuthorization();
            bool isBrandData = CheckDataGrant(currentOperId, out dataRightType, out dataRightData);
            if (isCostData)
            {
                if (isBrandData)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // Only the system value "1" selects exact brand matching. Any other value,
                        // including the "0" default, matches on a brand's first two or first one
                        // characters.
                        var one_level_6bit_str = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (one_level_6bit_str == "1")
                        {
                            // dataRightData is placed inside IN(...) as raw text, so it must be a
                            // comma-separated list of SQL literals.
                            whereCondition.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightData);
                        }
                        else
                        {
                            whereCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightData);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemClass)
                    {
                        whereCondition.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightData);
                    }
                }
                else
                {
                    whereCondition.Append((" AND 1=2"));
                }
            }
            #endregion

            // This closes the derived table t, so it must follow the WHERE text and cannot be
            // merged into it.
            string strWhere = "  group by a.branch_no,c.item_clsno,c.item_clsname ) as t  ";

            //返回拼接处理后SQL字符串
            string sql_str = whereCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereCondition.ToString()) : "";
            // string.Format needs the template to contain no braces other than {0} and {1}.
            string sqlStr = string.Format(var_sql, sql_str, strWhere);
            return sqlStr;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ssp = new List<SqlParameter>();
            //月份
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                ssp.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
                // The year comes from characters 0–3 of the month value and the month from
                // characters 4–5 of ssp[0], which is @month only because it is added first. A
                // value shorter than six characters, non-digits, or a month outside 1–12 throws.
                ssp.Add(new SqlParameter("@monthdaynum", DateTime.DaysInMonth(Convert.ToInt32(conditions["month"].ToObject<string>().Trim().Substring(0, 4)), Convert.ToInt32(ssp[0].Value.ToString().Substring(4, 2)))));
            }
            else
            {
                // The fallback of 31 keeps @monthdaynum bound when no month is given.
                ssp.Add(new SqlParameter("@monthdaynum", 31));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ssp.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim()) + "%"));
            }
            return ssp;
        }
    }

}
