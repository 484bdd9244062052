/*
 * Builds the T-SQL text and parameters for a per-item sales and profit report. The rows come from
 * the daily stock/sales summary joined to item and category data, and are ranked by average
 * profit. GetSqlString writes one query template with two placeholders. {0} receives the WHERE
 * filters, taken from the conditions plus login scope and data-grant rules. {1} narrows the stock
 * subquery by branch. GetParams binds the @-named values those filters reference, using the same
 * condition keys, so a filter is only added where its matching parameter is also added. The DTO
 * adds columns beyond the base report DTO.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptGoodSalesProfitAppService : Application.Core.BaseReportAppService<RptGoodSalesProfitDTO>
    {
        /// <summary>
        /// Returns a composite format string whose {0} and {1} are filled at the end. The query
        /// text itself must therefore contain no other curly braces, or String.Format would fail.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder builder = new StringBuilder();            

            string strTopSql = string.Empty;
            // 取前几行数据
            int topCount;
            // Only a trimmed, non-negative integer is accepted. For example, "20" gives top 20 and
            // "0" gives top 0, which returns no rows. A missing key, "abc" or "-5" all fall back
            // to 100.
            if (conditions.ContainsKey("top") && int.TryParse(conditions["top"].ToObject<string>().Trim(), out topCount) && topCount >= 0)
            {
                strTopSql = topCount.ToString();
            }
            else
            {
                strTopSql = "100";
            }

            builder.Append($"SELECT  top {strTopSql} ");
            // The {1} placeholder sits inside the stock subquery, and {0} sits in the WHERE
            // clause. avg_saleprice divides net sales amount by net sales quantity, so 300 over 12
            // gives 25, and a zero quantity yields 0 instead of a division error. avg_rate is
            // profit over amount, so 60 over 300 gives 0.2. p_item_clsno is the first two
            // characters of the class code, so "010203" gives "01". The branch_no column just
            // echoes @branch_no_ser.
            builder.Append(@"
			                     t_bd_item_info.item_clsno,item_clsname,item_brand,item_size,unit_no,t_da_jxc_daysum.item_no,item_subno,item_name,main_supcust,left(t_bd_item_info.item_clsno,2) as p_item_clsno,item_picture=max(t_bd_item_info.item_picture),
                                (select top 1 item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,2)) as p_item_clsname,
                                (select sum(isnull(stock_qty,0)) from t_im_branch_stock where t_im_branch_stock.item_no=t_da_jxc_daysum.item_no  {1} ) as stock_qty,
			                        (case sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) when 0 
			                        then 0 else  sum(so_amt + pos_amt - pos_ret_amt)  /  sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) end) as avg_saleprice,   
			                        sum(so_qty + pos_qty - pos_ret_qty + pos_send_qty) sale_qty,   
			                        sum(so_amt + pos_amt - pos_ret_amt) sale_amt,
			                        sum(avg_cost_amt) avg_costamt,@branch_no_ser as branch_no,
			                        sum(avg_profit_amt) avg_profitamt,
                                    (case sum(so_amt + pos_amt - pos_ret_amt) when 0 then 0 else sum(avg_profit_amt) /sum(so_amt + pos_amt - pos_ret_amt) end) as avg_rate,
			                        brand_name=(select top 1 item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand=t_bd_item_info.item_brand),
			                        (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
			                        and code_id=t_bd_item_info.pro_code1) as pro_code1,
			                        (select code_name from dbo.t_bd_base_code where type_no = 'S2'
			                        and code_id=t_bd_item_info.pro_code2) as pro_code2,  
			                        (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
			                        and code_id=t_bd_item_info.pro_code3) as pro_code3,  
			                        (select code_name from dbo.t_bd_base_code where type_no = 'S4'
			                        and code_id=t_bd_item_info.pro_code4) as pro_code4,  
			                        (select code_name from dbo.t_bd_base_code where type_no = 'S5'
			                        and code_id=t_bd_item_info.pro_code5) as pro_code5,  
			                        (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
			                        and code_id=t_bd_item_info.pro_code6) as pro_code6,
                                t_bd_item_info.year_no, t_bd_item_info.season_no, 
                                ( CASE WHEN t_bd_item_info.season_no IS NULL
                                            OR t_bd_item_info.season_no = '' THEN ''
                                       ELSE ( SELECT TOP 1
                                                        t_bd_season_code.season_name
                                              FROM      t_bd_season_code
                                              WHERE     t_bd_season_code.season_id = t_bd_item_info.season_no
                                            )
                                  END ) AS season_name,CONVERT(VARCHAR(15), t_bd_item_info.build_date, 23) AS build_date
                        FROM     t_da_jxc_daysum,
                                 t_bd_item_cls,
                                 t_bd_item_info
                        WHERE (t_da_jxc_daysum.item_no = t_bd_item_info.item_no) and
                              (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno) and
                              ( t_da_jxc_daysum.oper_date between @beginDate and @endDate ) {0} and 
                              (t_da_jxc_daysum.pos_qty <> 0 or t_da_jxc_daysum.pos_ret_qty<>0 or t_da_jxc_daysum.so_qty<>0 or t_da_jxc_daysum.pos_send_qty <> 0 or t_da_jxc_daysum.avg_profit_amt<>0) 
                         ");
            // Every non-aggregated item column in the select list appears here. item_picture is
            // wrapped in max() because it is not grouped. Adding a new plain column to the select
            // list needs a matching GROUP BY entry.
            builder.Append(@"GROUP BY t_bd_item_info.item_clsno,
                                 t_bd_item_cls.item_clsname,
                                 --substring(t_bd_item_info.item_clsno,1,2)  ,
                                 t_da_jxc_daysum.item_no ,   
                                 --t_da_jxc_daysum.branch_no , 
                                 t_bd_item_info.item_size,
                                 t_bd_item_info.unit_no,  
                                 t_bd_item_info.item_subno ,   
                                 t_bd_item_info.item_name,
                                 t_bd_item_info.item_brand,  
                                 t_bd_item_info.main_supcust,
                                 t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,
                                 t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6,
                                 t_bd_item_info.year_no, t_bd_item_info.season_no,t_bd_item_info.build_date
                               order by avg_profitamt desc");

            // sb collects every filter that goes into {0}. Each piece begins with " AND" so it can
            // follow the preceding WHERE condition directly.
            StringBuilder sb = new StringBuilder();

            // 门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //条件中含有门店关键字，则取当前查询门店，否则取输入或登录门店
                sb.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
            }

            // 商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The LIKE patterns rely on GetParams appending "%" to these values, which turns
                // them into prefix matches.
                sb.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            // 商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_brand like @item_brand ");
            }

            // 地区
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the summary branch number are compared against
                // branches whose class code starts with the given area value.
                sb.Append(" AND  left(t_da_jxc_daysum.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area ) ");
            }
            // 商品货号
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_subno like @as_item_subno ");
            }

            // 年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (t_bd_item_info.year_no like @year_no)");
            }

            // 季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is an exact match, because its parameter gets no "%" appended.
                sb.Append(" AND  (t_bd_item_info.season_no = @season_id)");
            }

            // 门店
            StringBuilder sb1 = new StringBuilder();
            // This repeats the branch_no test above, so the stock subquery is narrowed only when
            // the main rows are also narrowed by branch.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The column here is unqualified inside the stock subquery. It reuses the same
                // @branch_no prefix pattern.
                sb1.Append(" AND branch_no like @branch_no");
            }

            //总部录入数据，所有登录账号都看到销售额
            string str_goods_sale_show_allbranch = this._sysSetSrv.GetSystemValByVarId("goods_sale_show_allbranch", "0");
            //当前操作人授权门店，用来取授权门店销售额数据
            string str_branch_no = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            // 不是管理员账号 且 未开启“所有登陆账号都能看到总部销售额“
            if (currentOperId != "1001" && str_goods_sale_show_allbranch == "0")
            {
                //总店账号为第3级(总部录入数据):显示经营方式为贸易的单据信息
                if (currentBranchNo != "0000")
                {
                    // 门店用户登陆过滤其授权门店数据
                    if (!string.IsNullOrEmpty(str_branch_no))
                    {
                        // 门店账号为单店时：
                        // 单店账户为第一层用户(门店)才有汇总业绩权限
                        if ((isAreaLogin == false || IsBranchHeader(currentBranchNo) == true) && currentBranchNo != "0000")
                        {
                            // str_branch_no is inserted as raw SQL text, both after "=" and inside
                            // IN(...). It must therefore already be a valid SQL literal or list.
                            // This branch covers non-area logins and branch headers. It includes
                            // branches headed by the granted value, plus the granted branch itself
                            // when its trade type is '1'.
                            sb.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", str_branch_no);
                        }
                        else
                        {
                            // An area login that is not a branch header sees only rows whose first
                            // four branch characters equal the grant.
                            sb.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", str_branch_no);
                        }
                    }
                    else
                    {
                        // "1=2" makes the whole query return no rows when the login has no granted
                        // branch.
                        sb.Append(" AND 1=2");
                    }
                }
                else
                {
                    // 地区账户为第二层用户，且地区不为总部时：地区账户只查看地区领导下属的单店的数据
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        // Reached only for login branch "0000" with an area login.
                        if (!string.IsNullOrEmpty(str_branch_no))
                        {
                            // Rows are limited to the granted branches. Branches of trade type '1'
                            // are then excluded.
                            sb.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", str_branch_no);

                            // 非商贸类型的单店账号不区分地区权限
                            sb.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            sb.Append(" AND 1=2");
                        }
                    }
                    // 总经理账户
                    else if (currentBranchNo == "0000")
                    {
                        // Reached for login branch "0000" without an area login.
                        if (!string.IsNullOrEmpty(str_branch_no))
                        {
                            // This excludes branches whose header is not "0000" and all trade type
                            // '1' branches. The result keeps only branches directly under "0000".
                            sb.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                        {
                            sb.Append(" AND 1=2");
                        }
                    }
                }
            }

            //  数据授权
            DataRightType lDataRightType;
            string lPriceDataAccessKo;

            // When this is false, no data-grant filter is added at all, whatever the account's
            // grant.
            var isPriceDataGrant = this.UsePriceDataAuthorization();                           //是否开启 品牌数据的授权 ( true 开启  false 不开启)

            // The out parameters give the grant kind and the SQL text of the allowed codes. These
            // are used only when price data authorization is on.
            var result = this.CheckDataGrant(currentOperId, out lDataRightType, out lPriceDataAccessKo); // result:是否该账号 得到授权(true 是  false 不是)
            if (isPriceDataGrant)
            {
                if (result)
                {
                    if (lDataRightType == DataRightType.Brand)
                    {
                        // The "brand_one_level_6bit" setting chooses between matching full brand
                        // codes and matching code prefixes.
                        string S6=_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (S6 == "1")
                        {
                            // lPriceDataAccessKo is formatted in unchanged, so it must already be
                            // a SQL value list.
                            sb.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", lPriceDataAccessKo);
                        }
                        else
                        {
                            // The same list is matched against both the first two and the first
                            // one characters of the brand code. A granted code of either length
                            // therefore admits all brands under it.
                            sb.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", lPriceDataAccessKo)
                            ;
                        }                     
                    }
                    else if (lDataRightType == DataRightType.JoinCategory)
                    {
                        // Category grants use the same one- or two-character prefix match on the
                        // item class code. Grant kinds other than Brand and JoinCategory add no
                        // filter.
                        sb.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", lPriceDataAccessKo);
                    }
                }
                else
                {
                    // An account without a grant sees nothing while authorization is enabled.
                    sb.Append(" AND 1=2");
                }
            }
            //  数据授权

            string strSQL = String.Format(builder.ToString(), sb, sb1);
            return strSQL;
        }

        /// <summary>
        /// 获取默认的排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // This matches the ORDER BY already written into the query.
            return "avg_profitamt desc";
        }

        /// <summary>
        /// 获取自动填充的查询条件参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> para = new List<SqlParameter>();

            // The wide defaults mean a missing or null date leaves that side of the BETWEEN
            // effectively open.
            DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
            DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
            // 日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-empty value that converts to null keeps the default date.
                DateTime? beginTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (beginTemp != null)
                    beginDate = (DateTime)beginTemp;
            }
            // @beginDate and @endDate are always added, because the query text always references
            // them.
            para.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTemp = conditions["endDate"].ToObject<DateTime?>();
                // If the end date is today or later and a time was passed in, that time becomes
                // the upper bound. Otherwise the bound is the end date at 23:59:59, so an end date
                // of yesterday covers that whole day. If the date is today but time is null, the
                // bound is today at 23:59:59.
                if (endTemp != null)
                {
                    //当结束日期为今天或结束日期大于今天，并且运营分析中存在晚上24点的数据,将结束日期改为当前系统时间
                    if (DateTime.Compare((DateTime)endTemp, DateTime.Now.Date) >= 0 && time != null)
                        endDate = (DateTime)time;
                    else
                        endDate = ((DateTime)endTemp).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            para.Add(new SqlParameter("@endDate", endDate));


            // 门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A "%" is appended, so "0101" matches every branch number starting with "0101".
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // This parameter is always added because the select list always references it. It
            // holds the trimmed value without a wildcard, or an empty string when the key is
            // absent.
            para.Add(new SqlParameter("@branch_no_ser", conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>().Trim() : ""));

            // 品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Each of these optional parameters is added under exactly the same key-present,
                // non-empty test that GetSqlString uses to add its LIKE clause. Changing one test
                // without the other leaves a parameter unbound or unused.
                para.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            // 品类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            // 地区
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            // 款号
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // The parameter is named @as_item_subno, which matches the name used in the
                // item_subno clause rather than the key name.
                para.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            // 年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            // 季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // There is no wildcard here, to match the "=" comparison on season_no.
                para.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return para;
        }
    }

    public partial class RptGoodSalesProfitDTO : Application.Core.BaseReportDTO
    {

        //商品大类名称
        public string item_clsname { get; set; }
        //商品中类编码
        public string p_item_clsno { get; set; }
        //商品中类名称
        public string p_item_clsname { get; set; }
        // 门店商品库存
        public decimal? stock_qty { get; set; }

        //公司规格 item_size  单位 unit_no 年份和季节 year_no season_no season_name
        public string item_size { get; set; }

    }
}
