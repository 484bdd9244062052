/*
 * Builds the data behind a set of display-screen dashboards: a title and logo block, top-N sales
 * rankings, price-adjustment tracking lists, and chart series for ECharts-style widgets. Every
 * query goes through one repository instance, mostly as raw SQL with parameters, and every date
 * filter is computed from the server's current local time. The ranking methods share one pattern:
 * an inner TOP query sorted by amount, then ROW_NUMBER in the outer query to number the rows 1..N
 * and a left join to fetch display names. Several chart methods share the private
 * today's-sales-amount helper, so they agree on the daily total they compare against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Adm;

namespace EVMETOR.ESHOP5.Application.TS
{
    /// <summary>
    /// 投屏相关服务实现
    /// </summary>
    public class ToupingAppService
    {
        /// <summary>
        /// Each service instance creates its own repository, so every query made through one
        /// instance shares this one database context.
        /// </summary>
        EvmetorRepository _rep = new EvmetorRepository();
        ISysSettingService _sysSetSrv;
        ICache _cache;

        /// <summary>
        /// Builds the concrete settings service and cache directly rather than receiving them, so
        /// callers need only a parameterless constructor.
        /// </summary>
        public ToupingAppService()
        {
            _sysSetSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
            _cache = new EVMETOR.ESHOP5.Infrastructure.Cache.Cache();
        }
        /// <summary>
        /// 获取投屏标题相关信息
        /// </summary>
        /// <returns></returns>
        public TSLogoDTO GetTitleInfo()
        {
            // Defaults are filled in first, so an unregistered system still gets a usable title,
            // logo and theme.
            TSLogoDTO retDto = new TSLogoDTO();
            retDto.LImagePath = "../images/logo01.png";
            retDto.Title = "运营指挥中心";
            retDto.ThemeName = "dark";
            //获取注册信息
            if (CheckRegistry())
            {
                // Only a registered system reads the logo, name and theme from system settings;
                // each lookup falls back to the same default used above.
                string logopath = _sysSetSrv.GetSystemValByVarId("oper_cen_mainlogo", "../images/logo01.png");
                // Setting values that start with "~" are made relative to the page, e.g.
                // "~/images/x.png" becomes "../images/x.png" after dropping the first two
                // characters.
                if (logopath.Substring(0, 1) == "~")
                {
                    logopath = "../" + logopath.Substring(2, logopath.Length - 2);
                }
                retDto.LImagePath = logopath;
                retDto.Title = _sysSetSrv.GetSystemValByVarId("oper_cen_name", "运营指挥中心");
                retDto.ThemeName = _sysSetSrv.GetSystemValByVarId("oper_cen_theme", "dark");

            }
            return retDto;
        }
        /// <summary>
        /// 注册检查
        /// </summary>
        /// <returns></returns>
        public bool CheckRegistry()
        {
            //读取系统注册码
            string ret = _sysSetSrv.GetSystemValByVarId("vafunc_27", "");
            // Registration counts as present when the stored value is non-empty after trimming;
            // whitespace alone counts as unregistered.
            if (string.IsNullOrEmpty(ret.Trim()))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 投屏-排行-商品销售额排行
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemDto> TopItemSaleList6(int pageSize)
        {
            // Returns up to pageSize items ranked by today's net sales (sales minus returns), each
            // also carrying month-to-date, quarter-to-date and year-to-date net sales for the same
            // item.
            DateTime dtNow = DateTime.Now;
            //今天
            DateTime dt = dtNow.Date;

            List<ItemDto> items = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[5];
            // Dates are passed as yyyy-MM-dd strings, so the comparisons in SQL depend on
            // oper_date matching that text or converting cleanly from it.
            param[0] = new SqlParameter("@oper_date", dt.ToString("yyyy-MM-dd"));

            //计算本月时间范围
            param[1] = new SqlParameter("@oper_month_s", dt.ToString("yyyy-MM-") + "01");
            // Last day of the month is the first of next month minus one day, e.g. February in a
            // leap year yields the 29th.
            param[2] = new SqlParameter("@oper_month_e", new DateTime(dt.Year, dt.Month, 1).AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd"));
            //计算本季度时间范围
            //每个季度开始的第一天
            int season = (dt.Month - (dt.Month - 1) % 3);
            // Quarter start month is month - (month-1)%3; for August (month 8) that is 8 - 7%3 =
            // 7, giving "-07-01", and for December 12 - 11%3 = 10.
            param[3] = new SqlParameter("@oper_season", dt.ToString("yyyy-") + season.ToString("00") + "-01");

            param[4] = new SqlParameter("@oper_year", dt.ToString("yyyy-") + "01-01");

            // pageSize is formatted into TOP as an integer; the quarter and year subqueries have
            // only a lower bound, so they count everything from that start date onward.
            string sqlstr = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.item_name as ItemName, a.SaleAmount, a.SaleAmount_m, a.SaleAmount_s, a.SaleAmount_y from
						(
							select top({0}) item_no, isnull(SUM(sale_amt - ret_amt),0) as SaleAmount
							,(select isnull(sum(sale_amt - ret_amt),0) from t_rm_daysum m where m.oper_date>=@oper_month_s and m.oper_date<=@oper_month_e and m.item_no = a.item_no) as SaleAmount_m
							,(select isnull(sum(sale_amt - ret_amt),0) from t_rm_daysum s where s.oper_date>=@oper_season and s.item_no = a.item_no) as SaleAmount_s
							,(select isnull(sum(sale_amt - ret_amt),0) from t_rm_daysum y where y.oper_date>=@oper_year and y.item_no = a.item_no) as SaleAmount_y
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date
							group by item_no
							order by SaleAmount desc  
						) a left join t_bd_item_info b on b.item_no = a.item_no  
                          ", pageSize);
            try
            {
                // Rows map onto ItemDto by column name, so the aliases No, ItemName and
                // SaleAmount* must match its properties.
                items = _rep.Database.SqlQuery<ItemDto>(sqlstr, param).ToList();

            }
            catch (Exception e)
            {
                throw e;
            }
            return items;
        }
        /// <summary>
        /// 投屏-推荐大促商品
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<ItemShowListDTO> QueryItems(decimal groupId, string branchNo)
        {
            // Runs a stored procedure with branch number first and group id second; the order must
            // match the procedure's parameter list.
            List<ItemShowListDTO> slist = _rep.Database.SqlQuery<ItemShowListDTO>("exec pr_tv_item @branch_no,@group_id", new SqlParameter("@branch_no", branchNo), new SqlParameter("@group_id", groupId)).ToList();
            return slist;
        }

        /// <summary>
        /// 投屏-排行-商品销售额排行
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemDto> TopItemSaleList3(int pageSize)
        {
            // Ranks items by today's net sales amount only, without the month, quarter or year
            // columns.
            DateTime dt = DateTime.Now.Date;

            List<ItemDto> items = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            // The date is sent as a 10-character varchar, exactly the length of a yyyy-MM-dd
            // string.
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = dt.ToString("yyyy-MM-dd");
            // Items with no row in the item info table still appear, with a null ItemName, because
            // of the left join.
            string sqlstr = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.item_name as ItemName, a.SaleAmount from
						(
							select top({0}) item_no, SUM(sale_amt - ret_amt) as SaleAmount
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date
							group by item_no
							order by SaleAmount desc  
						) a left join t_bd_item_info b on b.item_no = a.item_no  
                          ", pageSize);
            try
            {
                items = _rep.Database.SqlQuery<ItemDto>(sqlstr, param).ToList();

            }
            catch (Exception e)
            {
                throw e;
            }
            return items;
        }

        /// <summary>
        /// 投屏-排行-商品销量排行
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemDto> TopItemSaleList4(int pageSize)
        {
            // Ranks items by today's net quantity (sold minus returned), reporting each item's
            // average sale price over its rows for the day.
            DateTime dt = DateTime.Now.Date;

            List<ItemDto> items = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = dt.ToString("yyyy-MM-dd");

            string sqlstr = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.Quantity desc) AS No,b.item_name as ItemName, a.SalePrice,a.Quantity from
						(
							select top({0}) item_no,avg(sale_price) as SalePrice,sum(sale_qty - ret_qty) as Quantity
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date
							group by item_no
							order by Quantity desc  
						) a left join t_bd_item_info b on b.item_no = a.item_no  
                          ", pageSize);
            try
            {
                items = _rep.Database.SqlQuery<ItemDto>(sqlstr, param).ToList();

            }
            catch (Exception e)
            {
                throw e;
            }
            return items;
        }

        /// <summary>
        /// 投屏-品类-商品销售额排行
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemDto> TopClsSaleList3(int pageSize)
        {
            // Ranks item classes by today's net sales; each daily row is mapped to its class
            // through the item info table, and the class name is put in ItemName so the same DTO
            // serves every ranking.
            DateTime dt = DateTime.Now.Date;

            List<ItemDto> items = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = dt.ToString("yyyy-MM-dd");

            // Rows whose item is missing from the item info table are grouped under a null class
            // number.
            string sqlstr = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.item_clsname as ItemName, a.SaleAmount from
						(
							select top({0}) item_clsno, SUM(sale_amt - ret_amt) as SaleAmount
							from t_rm_daysum a with (nolock)
							left join t_bd_item_info i on i.item_no = a.item_no
							where oper_date=@oper_date
							group by i.item_clsno
							order by SaleAmount desc  
						) a left join t_bd_item_cls b on b.item_clsno = a.item_clsno  
                          ", pageSize);
            try
            {
                items = _rep.Database.SqlQuery<ItemDto>(sqlstr, param).ToList();

            }
            catch (Exception e)
            {
                throw e;
            }
            return items;
        }

        /// <summary>
        /// 投屏-门店-商品销售额排行
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemDto> TopBranchSaleList3(int pageSize)
        {
            // Ranks branches by today's net sales, putting the branch name in ItemName.
            DateTime dt = DateTime.Now.Date;

            List<ItemDto> items = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = dt.ToString("yyyy-MM-dd");

            string sqlstr = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.branch_name as ItemName, a.SaleAmount from
						(
							select top({0}) a.branch_no, SUM(sale_amt - ret_amt) as SaleAmount
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date
							group by a.branch_no
							order by SaleAmount desc  
						) a left join t_bd_branch_info b on b.branch_no = a.branch_no     
                          ", pageSize);
            try
            {
                items = _rep.Database.SqlQuery<ItemDto>(sqlstr, param).ToList();

            }
            catch (Exception e)
            {
                throw e;
            }
            return items;
        }

        /// <summary>
        /// 投屏-人员-商品销售额排行
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemDto> TopSalemanSaleList3(int pageSize)
        {
            // Ranks salespeople by summed POS amount from the salesperson daily-summary table,
            // with the salesperson's name in ItemName.
            DateTime dt = DateTime.Now.Date;

            List<ItemDto> items = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = dt.ToString("yyyy-MM-dd");
            // The SQL is assembled in pieces; only pageSize is formatted in, and the date stays a
            // parameter.
            StringBuilder sql = new StringBuilder();
            sql.Append("select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.sale_name as ItemName,a.SaleAmount");
            sql.Append(string.Format(" from(select top({0}) sale_id,sum(pos_amt) as SaleAmount from t_da_saleman_daysum", pageSize));
            // The date filter is ">=", so it covers today and any later-dated rows.
            sql.Append(" where 1=1  AND oper_date >= @oper_date group by sale_id order by SaleAmount desc");
            sql.Append(")a left join t_rm_saleman b on b.sale_id = a.sale_id");


            string sqlstr = sql.ToString();
            try
            {
                items = _rep.Database.SqlQuery<ItemDto>(sqlstr, param).ToList();

            }
            catch (Exception e)
            {
                throw e;
            }
            return items;
        }

        /// <summary>
        /// 投屏-品牌-商品销售额排行
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemDto> TopBrandSaleList3(int pageSize)
        {
            // Ranks brands by today's net sales, mapping each item to its brand through the item
            // info table.
            DateTime dt = DateTime.Now.Date;

            List<ItemDto> items = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = dt.ToString("yyyy-MM-dd");

            string sqlstr = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.item_brandname as ItemName, a.SaleAmount from
						(
							select top({0}) i.item_brand, SUM(sale_amt - ret_amt) as SaleAmount
							from t_rm_daysum a with (nolock)
							left join t_bd_item_info i on i.item_no = a.item_no
							where oper_date=@oper_date
							group by i.item_brand
							order by SaleAmount desc  
						) a left join t_bd_item_brand b on b.item_brand = a.item_brand    
                          ", pageSize);
            try
            {
                items = _rep.Database.SqlQuery<ItemDto>(sqlstr, param).ToList();

            }
            catch (Exception e)
            {
                throw e;
            }
            return items;
        }

        /// <summary>
        /// 投屏-操作员（未停用的）
        /// </summary>
        public List<EVMETOR.ESHOP5.Application.Common.OperDTO> QueryOpers()
        {
            // Filters and orders in the database, then materialises before projecting, so the DTO
            // construction runs in memory.
            return _rep.t_sys_operator.Where(o => o.oper_status != "停用").OrderBy(o => o.oper_id).ToList()
                .Select(o => new EVMETOR.ESHOP5.Application.Common.OperDTO { id = o.oper_id, name = o.oper_name }).ToList();
        }

        /// <summary>
        /// 投屏-商品调价跟踪
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemPriceDTO> TopItemPrice1(int pageSize)
        {
            // Lists items from approved "PS" plans whose date range covers the current time,
            // pairing each item's current price with its adjusted value.
            List<ItemPriceDTO> items = new List<ItemPriceDTO>();

            // Fetches pageSize*2 rows because each displayed entry is built from two consecutive
            // rows.
            string sqlstr = string.Format(@"
						select top({0}) ROW_NUMBER() OVER (ORDER BY m.end_date) AS No,d.rule_val ,i.item_name as ItemName,isnull(f.sale_price,0) as SalePrice
                        from t_rm_plan_master m
                        left join t_rm_plan_detail d on d.plan_no = m.plan_no and (rule_para = 'ITEM1' or rule_para = 'R1')
                        left join t_bd_item_info i on i.item_no = d.rule_val
                        left join t_rm_plan_flow f on f.item_no = d.rule_val and f.plan_no = d.plan_no
                         where m.approve_flag = '1' and m.rule_no = 'PS' and getdate() between m.begin_date and m.end_date
                          ", pageSize * 2);
            try
            {
                //查出的数据
                List<ItemPrice> items2 = _rep.Database.SqlQuery<ItemPrice>(sqlstr).ToList();
                //处理后的数据
                for (int i = 1; i <= pageSize; i++)
                {
                    // Stops once no complete pair remains; with pageSize 3 and 5 rows returned,
                    // 5/2 = 2, so only two entries are built and the unpaired fifth row is
                    // dropped.
                    if (i > items2.Count / 2)
                    {
                        break;
                    }
                    ItemPriceDTO item = new ItemPriceDTO();
                    item.No = i;
                    // Row (i-1)*2 supplies name and sale price; for i = 2 that is row 2, and row 3
                    // supplies the price.
                    item.ItemName = items2[(i - 1) * 2].ItemName;
                    item.SalePrice = items2[(i - 1) * 2].SalePrice;
                    // The price comes from the second row's rule_val string, so it must parse as a
                    // decimal or the conversion throws.
                    item.Price = Convert.ToDecimal(items2[(i - 1) * 2 + 1].rule_val);
                    items.Add(item);
                }

            }
            catch (Exception e)
            {
                throw e;
            }
            return items;
        }

        /// <summary>
        /// 投屏-商品调价跟踪（包含昨日销量）
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemPrice2DTO> TopItemPrice2(int pageSize)
        {
            //今天
            DateTime dt = DateTime.Now.Date;

            // Same pairing as the price list above, plus each item's net quantity sold on the
            // current date.
            List<ItemPrice2DTO> items = new List<ItemPrice2DTO>();

            // The Quantity subquery uses the current date passed as @oper_date, so the quantity
            // covers today.
            string sqlstr = string.Format(@"
						select top({0}) ROW_NUMBER() OVER (ORDER BY m.end_date) AS No,d.rule_val ,i.item_name as ItemName,isnull(f.sale_price,0) as SalePrice
                        ,(select isnull(sum(sale_qty - ret_qty),0) from t_rm_daysum s where s.oper_date = @oper_date and s.item_no = d.rule_val) as Quantity
                        from t_rm_plan_master m
                        left join t_rm_plan_detail d on d.plan_no = m.plan_no and (rule_para = 'ITEM1' or rule_para = 'R1')
                        left join t_bd_item_info i on i.item_no = d.rule_val
                        left join t_rm_plan_flow f on f.item_no = d.rule_val and f.plan_no = d.plan_no
                         where m.approve_flag = '1' and m.rule_no = 'PS' and getdate() between m.begin_date and m.end_date
                          ", pageSize * 2);
            try
            {
                //查出的数据
                List<ItemPrice> items2 = _rep.Database.SqlQuery<ItemPrice>(sqlstr, new SqlParameter("@oper_date", dt.ToString("yyyy-MM-dd"))).ToList();
                //处理后的数据
                for (int i = 1; i <= pageSize; i++)
                {
                    if (i > items2.Count / 2)
                    {
                        break;
                    }
                    ItemPrice2DTO item = new ItemPrice2DTO();
                    item.No = i;
                    item.ItemName = items2[(i - 1) * 2].ItemName;
                    item.SalePrice = items2[(i - 1) * 2].SalePrice;
                    item.Price = Convert.ToDecimal(items2[(i - 1) * 2 + 1].rule_val);
                    // Quantity is read from the even row of the pair, the same row as name and
                    // sale price.
                    item.Quantity = items2[(i - 1) * 2].Quantity;
                    items.Add(item);
                }

            }
            catch (Exception e)
            {
                throw e;
            }
            return items;
        }

        /// <summary>
        /// 投屏-图形-概况-销售额
        /// </summary>
        /// <param name="top"></param>
        /// <returns></returns>
        public eChartDTO<decimal> TopBranchSaleList4(int top)
        {
            //今天
            string day = DateTime.Now.Date.ToString("yyyy-MM-dd");

            // Builds a single-series chart of branch sales amounts for the top branches, counting
            // from today's date onward.
            eChartDTO<decimal> result = new eChartDTO<decimal>();
            result.title = "门店销售额";


            List<BranchDto> items = new List<BranchDto>();

            // Uses the jxc daily summary (POS amount minus POS returns, nulls as 0) rather than
            // the item daily summary used by the rankings.
            string sqlstr = string.Format(@"select ROW_NUMBER() OVER (ORDER BY a.sale_amt desc) AS No,b.branch_name as BranchName, isnull(a.sale_amt,0) as SaleAmount  from
						(
						select top({0}) branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
						from t_da_jxc_daysum a with (nolock)
						where oper_date >= @oper_date
						group by branch_no
						order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
						) a 
						left join t_bd_branch_info b on a.branch_no=b.branch_no ", top);

            try
            {
                items = _rep.Database.SqlQuery<BranchDto>(sqlstr, new SqlParameter("@oper_date", day)).ToList();
                // Both axes use the same descending-No order, so names and amounts stay aligned;
                // rank 1 ends up last in the arrays.
                result.xAxis = items.OrderByDescending(e => e.No).Select(e => e.BranchName).ToArray();
                result.yAxis = new List<decimal[]>();
                result.yAxis.Add(items.OrderByDescending(e => e.No).Select(e => e.SaleAmount).ToArray());
            }
            catch (Exception e)
            {
                throw e;
            }

            return result;
        }

        /// <summary>
        /// 投屏-图形-概况-客单分析
        /// </summary>
        /// <returns></returns>
        public eChartDTO<int> TimeSaleList()
        {
            // Counts distinct tickets per hour for yesterday and today, for sell ways A, B and C,
            // as a two-series, 24-point chart.
            eChartDTO<int> result = new eChartDTO<int>();
            result.title = "客单分析";


            result.legend = new string[] { "今日客单", "昨日客单" };
            result.xAxis = new string[] { "00:00", "01:00", "02:00", "03:00", "04:00", "05:00", "06:00", "07:00", "08:00", "09:00", "10:00", "11:00", "12:00", "13:00", "14:00", "15:00", "16:00", "17:00", "18:00", "19:00", "20:00", "21:00", "22:00", "23:00" };

            // aDay marks the day (-1 yesterday, 1 today); a UNION ALL takes column names from its
            // first branch, so the second branch's "count" alias still maps to aCount.
            string sql = @"select aDay=-1, aHour = DATEPART(hh,oper_date),aCount = count(distinct flow_no)
                        from   t_rm_saleflow
                        where  
                        sell_way in ('A','B','C') 
                        and (oper_date BETWEEN @ytbeginDate and @ytendDate) 
                        {0}
                        group by DATEPART(hh,oper_date)
                        union all
                        select aDay=1, aHour = DATEPART(hh,oper_date),count = count(distinct flow_no) 
                        from   t_rm_saleflow
                        where  
                        sell_way in ('A','B','C') 
                        and (oper_date BETWEEN @tdbeginDate and @tdendDate ) 
                        {0}
                        group by DATEPART(hh,oper_date)";

            // Day bounds are built by formatting and re-parsing, giving 00:00:00 and 23:59:59;
            // BETWEEN is inclusive at both ends.
            DateTime ytbeginDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00"));
            DateTime ytendDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59"));
            DateTime tdbeginDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
            DateTime tdendDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));

            // Both {0} placeholders get the same no-op condition, leaving the query unfiltered by
            // hour.
            sql = string.Format(sql, " and 1=1 ");//小时过滤已在页面统一处理

            List<SqlParameter> pars = new List<SqlParameter>
            {
                new SqlParameter("@ytbeginDate", ytbeginDate),
                new SqlParameter("@ytendDate", ytendDate),
                new SqlParameter("@tdbeginDate", tdbeginDate),
                new SqlParameter("@tdendDate", tdendDate)
            };

            var ret = _rep.Database.SqlQuery<ChartTimeSaleRptDTO>(sql, pars.ToArray());
            var list = ret.ToList();

            var ytItem = list.Where(t => t.aDay == -1).ToList();
            var tdItem = list.Where(t => t.aDay == 1).ToList();

            // Each array has one slot per hour 0–23; hours without rows keep 0.
            int[] ytdata = new int[24];
            int[] tddata = new int[24];

            //小时数据
            if (ytItem.Count > 0)
            {
                for (int i = 0; i < 24; i++)
                {
                    var item = ytItem.FirstOrDefault(t => t.aHour == i);
                    if (item != null)
                    {
                        // Yesterday's per-hour counts are stored in tddata, which becomes the
                        // second series, matching the second legend entry.
                        tddata[i] = item.aCount;
                    }
                }
            }

            if (tdItem.Count > 0)
            {
                for (int i = 0; i < 24; i++)
                {
                    var item = tdItem.FirstOrDefault(t => t.aHour == i);
                    if (item != null)
                    {
                        // Today's per-hour counts are stored in ytdata, which becomes the first
                        // series, matching the first legend entry.
                        ytdata[i] = item.aCount;
                    }
                }
            }


            result.yAxis = new List<int[]>() { ytdata, tddata };


            return result;
        }

        /// <summary>
        /// 投屏-图形-概况-（销售金额，销售总量，销售均价，客户数量，通知数量）
        /// </summary>
        /// <returns></returns>
        public decimal[] Sum4()
        {

            // Slots: 0 today's sales amount, 1 amount per valid ticket, 2 new members today, 3
            // notice count.
            decimal[] result = new decimal[4];
            OperAppService srv = new OperAppService();

            //销售金额
            result[0] = this.GetSaleAmountCount();
            //销售总量
            int saleCount = GetSaleCount();
            //销售均价
            result[1] = saleCount == 0 ? 0 : result[0] / saleCount;
            //新增客户
            result[2] = this.GetNewAddVip();
            //通知数量 1001 9402
            result[3] = Convert.ToInt32(srv.GetNoticeTip("1001", "9402", "").MsgNum);

            return result;
        }


        /// <summary>
        /// 投屏-图形-概况-经营数据-当前库存和当日销售对比
        /// </summary>
        /// <returns></returns>
        public eChartDTO<decimal> KXContrast4()
        {

            // Pie-style data comparing current stock cost against today's sales amount.
            eChartDTO<decimal> result = new eChartDTO<decimal>();
            result.title = "当前库存和今日销售对比";
            result.sub_title = "库存/销售\n占比分析";
            result.legend = new string[] { "当前库存","今日销售" };

            // A negative stock total is shown as 0; the sales amount is not clamped.
            decimal Stock  = this.GetStockAmt();
            //屏蔽负数
            Stock = Stock >= 0 ? Stock : 0;
            result.yAxis = new List<decimal[]> {  new decimal[] { Stock, GetSaleAmountCount() } };


            return result;
        }

        /// <summary>
        /// 投屏-图形-概况-经营数据-会员和散客的消费对比
        /// </summary>
        /// <returns></returns>
        public eChartDTO<decimal> HSContrast4()
        {

            // A negative member total is shown as 0 before it is subtracted.
            decimal VipPaySum = this.GetMemberPayAmount();
            //去掉负数
            VipPaySum = VipPaySum >= 0 ? VipPaySum : 0;

            decimal SaleAmountSum = this.GetSaleAmountCount();

            eChartDTO<decimal> result = new eChartDTO<decimal>()
            {
                title = "会员和散客消费金额对比",
                sub_title = "会员/散客\n占比分析",
                legend = new string[] { "会员", "散客" },
                yAxis = new List<decimal[]> { new decimal[] { VipPaySum, SaleAmountSum - VipPaySum } }
            };

            return result;
        }

        /// <summary>
        /// 投屏-图形-概况-经营数据-成本金额和毛利金额对比
        /// </summary>
        /// <returns></returns>
        public eChartDTO<decimal> CMContrast4()
        {
            // A negative cost is shown as 0 before it is subtracted.
            decimal SaleCostPrice = GetSaleCostPrice();
            //屏蔽负数
            SaleCostPrice = SaleCostPrice >= 0 ? SaleCostPrice : 0;

            decimal SaleAmountSum = GetSaleAmountCount();

            eChartDTO<decimal> result = new eChartDTO<decimal>()
            {
                title = "成本金额和毛利金额对比",
                sub_title = "毛利率\n分析",
                legend = new string[] { "成本金额", "毛利金额" },
                yAxis = new List<decimal[]> { new decimal[] { SaleCostPrice, SaleAmountSum - SaleCostPrice } }
            };

            return result;

        }


        /// <summary>
        /// 销售成本
        /// </summary>
        /// <returns></returns>
        private decimal GetSaleCostPrice()
        {
            //今天
            string day = DateTime.Now.Date.ToString("yyyy-MM-dd");
            // Returns today's summed average-cost amount; SUM over no rows yields NULL, which
            // leaves this at 0.
            decimal sale_price = 0;

            string sqlstr = " select SUM(isnull(avg_cost_amt,0)) as cost_price  from  t_da_jxc_daysum with (nolock)  where oper_date = @oper_date";
            List<decimal?> ret = _rep.Database.SqlQuery<decimal?>(sqlstr, new SqlParameter("@oper_date", day)).ToList();
            if (ret != null && ret.Count > 0)
            {
                var first = ret.First();
                if (first != null)
                {
                    sale_price = (decimal)first;
                }

            }

            return sale_price;
        }

        /// <summary>
        /// 会员消费金额
        /// </summary>
        /// <returns></returns>
        private decimal GetMemberPayAmount()
        {
            decimal _count = 0;
            // Sums today's paid card payments, multiplying by coin_rate whenever the rate is not
            // 1, excluding LEV payments and keeping only sell way A.
            string _s = @"select ISNULL(SUM(case when coin_rate = 1.0000  then  pay_amount 
						else pay_amount * coin_rate end),0)  as value
						from t_rm_payflow with (nolock)
						where (card_id is not null and card_no is not null) and  pay_flag = '1'  and pay_way !='LEV'  and sell_way='A' ";
            _s += " and oper_date >=  @day_begin ";
            _s += " and oper_date <= @day_end ";
            try
            {
                // The day range is from the date string to the same date at 23:59:59, both bounds
                // inclusive.
                List<decimal?> ret = _rep.Database.SqlQuery<decimal?>(_s,
                    new SqlParameter("@day_begin", System.DateTime.Now.ToString("yyyy-MM-dd")),
                    new SqlParameter("@day_end", System.DateTime.Now.ToString("yyyy-MM-dd") + " 23:59:59")).ToList();

                if (ret != null && ret.Count > 0)
                {
                   var first =  ret.First();
                    if (first != null)
                    {
                        _count = (decimal)first;
                    }
                }
 


                return _count;

            }
            catch (Exception e)
            {

                throw e;
            }
        }


        /// <summary>
        /// 当前库存
        /// </summary>
        /// <returns></returns>
        private decimal GetStockAmt()
        {
            // Returns the total cost amount of stock across all branch rows, without a date
            // filter.
            try
            {

                decimal stockAmt = 0;
                string _s = "select sum(cost_amt) from t_im_branch_stock with(nolock)";

                List<decimal> ret = _rep.Database.SqlQuery<decimal>(_s).ToList();

                if (ret.Count > 0 && ret != null)
                {
                    stockAmt = Convert.ToDecimal(ret.First());
                }

                return stockAmt;
            }
            catch (Exception)
            {

                // Any exception from the query is swallowed and reported as 0 stock.
                return 0;
            }




        }

        /// <summary>
        /// 销售金额
        /// </summary>
        /// <returns></returns>
        private decimal GetSaleAmountCount()
        {
            //今天
            string day = DateTime.Now.Date.ToString("yyyy-MM-dd");
            decimal sale_price = 0;

            // Today's net POS sales from the jxc daily summary; Sum4, KXContrast4, HSContrast4 and
            // CMContrast4 all use this value.
            string sqlstr = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  from  t_da_jxc_daysum with (nolock)  where oper_date = @oper_date";
            List<decimal?> ret = _rep.Database.SqlQuery<decimal?>(sqlstr, new SqlParameter("@oper_date", day)).ToList();
            if (ret != null && ret.Count > 0)
            {
                var first = ret.First();
                if (first != null)
                {
                    sale_price = (decimal)first;
                }

            }

            return sale_price;
        }

        /// <summary>
        /// 销售单数(有效小票)
        /// </summary>
        /// <returns></returns>
        private int GetSaleCount()
        {
            DateTime dt = DateTime.Now;
            // The Date is turned into a string and parsed back, giving midnight of the current
            // day; the range is [midnight, next midnight).
            DateTime StartD = DateTime.Parse(dt.Date.ToString());  //获取某一天的开始时间和结束时间
            DateTime EndD = StartD.AddDays(1);
            int _count = 0;
            // Counts payment-flow rows with pay_flag '1' and flow_id '1'; Sum4 uses this count as
            // the ticket count.
            string _s = " select count(1) from t_rm_payflow  with (nolock) where oper_date >= @start_date and oper_date < @end_date and pay_flag = '1' and flow_id='1' ";
            List<int?> ret = _rep.Database.SqlQuery<int?>(_s, new SqlParameter("@start_date", StartD), new SqlParameter("@end_date", EndD)).ToList();
            if (ret != null && ret.Count > 0)
            {
                var first = ret.First();
                if (first != null)
                {
                    _count = (int)first;
                }
            }


            return _count;

        }

        /// <summary>
        /// 今日新增客户
        /// </summary>
        /// <returns></returns>
        private int GetNewAddVip()
        {
            // Counts member records whose oper_date falls within the current day, using the same
            // half-open midnight-to-midnight range as the ticket count.
            DateTime dt = DateTime.Now;
            //去当日的开始时间和结束时间
            DateTime StartD = DateTime.Parse(dt.Date.ToString());
            DateTime EndD = StartD.AddDays(1);
            int _count = 0;
            string _s = "select count(1) from  t_rm_vip_info with (nolock)  where oper_date >= @start_date and oper_date < @end_date";
            List<int?> ret = _rep.Database.SqlQuery<int?>(_s, new SqlParameter("@start_date", StartD), new SqlParameter("@end_date", EndD)).ToList();
            if (ret != null && ret.Count > 0)
            {
                var first = ret.First();
                if (first != null)
                {
                    _count = (int)first;
                }
            }

            return _count;

        }



    }
}
