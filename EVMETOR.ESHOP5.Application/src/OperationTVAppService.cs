/*
 * Assembles the figures for an operations dashboard by running raw SQL through the repository's
 * Database.SqlQuery and shaping the rows into DTOs. The SQL reads sales flows, daily summaries,
 * stock, payments, members and sales targets. GetDaymap, GetDaymap1, GetDaymap2 and GetDaymap3
 * each create one DTO and fill it through a chain of helpers, and each helper issues its own
 * query, so one dashboard request makes many round trips. The other public methods serve single
 * panels: rankings, completion rates, hourly and daily series, and period comparisons. Date
 * windows come partly from DateTime.Now on the application side and partly from GETDATE() on the
 * database side, so both clocks decide what counts as today or this month.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Adm;

namespace EVMETOR.ESHOP5.Application
{
    public class OperationTVAppService
    {
        /// <summary>
        /// One repository shared by every query in the class; all SQL runs through its
        /// Database.SqlQuery, some calls with SqlParameter arrays and some with values written into
        /// the text.
        /// </summary>
        private EvmetorRepository _rep = new EvmetorRepository();
        private IBranchService _branchSRV = null;
        /// <summary>
        /// Settings lookup for the registration code, the map name and the show_map_data flag; each
        /// read passes a fallback text as its second argument.
        /// </summary>
        private ISysSettingService _sysSetSrv = null;
        private ICache _cache = null;
        /// <summary>
        /// Read in GetDaymap to obtain the stock exception notice count.
        /// </summary>
        private OperAppService _operAppSRV = null;

        /// <summary>
        /// Creates concrete service instances directly, so each OperationTVAppService builds its
        /// own settings service, cache and OperAppService instead of receiving them from outside.
        /// </summary>
        public OperationTVAppService()
        {
            _branchSRV = new BranchService();
            _sysSetSrv = new SysSettingService();
            _cache = new Cache();
            _operAppSRV = new OperAppService();
        }

        /// <summary>
        /// 运营指挥中心的注册码（增值功能 vafunc_27）
        /// </summary>
        public string GetCode()
        {
            // Returns the stored text of vafunc_27 without parsing or checking it, with an empty
            // string passed as the fallback argument.
            return _sysSetSrv.GetSystemValByVarId("vafunc_27", "");
        }

        /// <summary>
        /// 门店定位与今日销售额（地图取 zk_map_name，形如“编码|名称”）
        /// </summary>
        public GeoInfoDTO GetGeoInfo()
        {
            // The setting is read as code|name text; the fallback splits into the code china and a
            // display name.
            string map = _sysSetSrv.GetSystemValByVarId("zk_map_name", "china|中国");
            // Branches with a geocode are left joined to sales lines whose first four branch_no
            // characters equal the branch number. The today test sits in the join condition rather
            // than in WHERE, so a branch with no sale today still yields one row, with SaleAmount
            // 0 through isnull. Sell way A adds sale_money and every other sell way subtracts it.
            string sql = @"select b.branch_name BranchName,b.geocode Geocode,isnull(sum(case d.sell_way when 'A' then d.sale_money else -d.sale_money end),0) SaleAmount
                        from t_bd_branch_info b with(nolock)
                        left join t_rm_saleflow d on LEFT(d.branch_no,4) = b.branch_no and DATEDIFF(day,d.oper_date,GETDATE()) = 0
                        where b.geocode is not null
                        group by b.branch_name,b.geocode";
            // When the first segment is china the map name is china; otherwise the last segment is
            // used, so abc|Name gives Name. A value with no bar, such as abc, splits into one
            // element, and both tests read that element, giving abc.
            return new GeoInfoDTO
            {
                MapName = map.Split('|')[0] == "china" ? "china" : map.Split('|').Last(),
                List = _rep.Database.SqlQuery<GeoInfo>(sql).ToList()
            };
        }

        //************************门店销量*************************
        /// <summary>
        /// 获取今日新增会员
        /// </summary>
        /// <returns></returns>
        public int GetNewAddVip()
        {
            DateTime today = System.DateTime.Now;
            // Parsing the text of today's Date gives midnight of the current day; endDate is the
            // next midnight, so the window is [midnight, next midnight).
            DateTime beginDate = DateTime.Parse(today.Date.ToString());
            DateTime endDate = beginDate.AddDays(1);
            int count = 0;
            // Both DateTime values are concatenated with their default ToString, so the literal
            // format follows the application's current culture and the database must be able to
            // read that text.
            string sql = "select count(1) from  t_rm_vip_info with (nolock)  where oper_date >= '" + beginDate + "' and oper_date < '" + endDate + "'";
            List<int?> result = _rep.Database.SqlQuery<int?>(sql).ToList();
            // count(1) always yields one row; the null and empty checks still fall back to 0.
            if (result != null && result.Count > 0)
            {
                var sumCount = result.First();
                count = sumCount == null ? 0 : (int)sumCount;
            }
            return count;
        }
        /// <summary>
        /// 获取今日销售
        /// </summary>
        /// <returns></returns>
        public decimal GetSaleAmountCount()
        {
            // The date text is compared with oper_date for equality, so only summary rows stored
            // for exactly today's date are summed.
            string today = System.DateTime.Now.Date.ToString("yyyy-MM-dd");
            decimal count = 0M;
            string sql = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  from  t_da_jxc_daysum with (nolock)  where oper_date = '" + today + "'";
            // SUM over no rows gives NULL, which arrives here as a null element and becomes 0.
            List<decimal?> result = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (result != null && result.Count > 0)
            {
                var sumCount = result.First();
                count = sumCount == null ? 0M : (decimal)sumCount;
            }
            return count;
        }
        /// <summary>
        /// 获取销售成本价
        /// </summary>
        /// <returns></returns>
        public decimal GetSaleCostPrice()
        {
            string today = System.DateTime.Now.Date.ToString("yyyy-MM-dd");
            decimal count = 0M;
            // Same shape as GetSaleAmountCount but sums avg_cost_amt, which GetDaymap reports as
            // CostAmount.
            string sql = " select SUM(isnull(avg_cost_amt,0)) as cost_price  from  t_da_jxc_daysum with (nolock)  where oper_date = '" + today + "'";
            List<decimal?> result = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (result != null && result.Count > 0)
            {
                var sumCount = result.First();
                count = sumCount == null ? 0M : (decimal)sumCount;
            }
            return count;
        }
        /// <summary>
        /// 获取今日交易概况（销售额等）
        /// </summary>
        /// <returns></returns>
        public DayDataDTO GetDaymap()
        {
            DayDataDTO rtnDto = new DayDataDTO();

            // Without a global login context the DTO is returned as constructed: no query runs and
            // IsLogin and every figure keep their initial values.
            if (GlobalContext.Gvar == null)
            {
                return rtnDto;
            }

            rtnDto.IsLogin = true;
            rtnDto.SaleAmount = GetSaleAmountCount();//今日基本情况-销售额
            rtnDto.CustomerCount = GetSaleCount();//今日基本情况-客单数
            // Average ticket: 1200 in sales over 40 transactions gives 30; with no transactions
            // the value is 0 instead of a division by zero.
            rtnDto.CustomerAmount = rtnDto.CustomerCount == 0 ? 0M : rtnDto.SaleAmount / rtnDto.CustomerCount;//今日基本情况-客单价
            rtnDto.NewMemberAmount = GetNewAddVip();//今日基本情况-新增会员
            rtnDto.StockErrorCount = 0;//今日库存异常（订货量<库存）
            // Each ranking helper gets its own row limit: three brands, six branches, three
            // salespeople and three items.
            rtnDto.TopBrand = GetTopSaleBrandList(3);//热销品牌
            rtnDto.TopBranch = GetTopBranchSaleList(6);//门店销售量
            rtnDto.TopSalesMan = GetTopSalesManList(3);//营业员销售额
            rtnDto.TopItem = GetTopItemList(3);//热销单品
            // Replaces the 0 set above with the notice count for codes 1001 and 9402; if MsgNum
            // cannot be converted, Convert.ToInt32 raises an exception that leaves GetDaymap.
            rtnDto.StockErrorCount = Convert.ToInt32(this._operAppSRV.GetNoticeTip("1001", "9402", "").MsgNum);

            #region 当天、昨天按小时销售
            TimeSaleDTO timeSale = new TimeSaleDTO();
            Random random = new Random();
            for (var i = 0; i < timeSale.YesterdaySale.Length; i++)
            {
                //昨日的点
                timeSale.YesterdaySale[i] = random.Next(1, 10000);
                //今日的点
                timeSale.TodaySale[i] = random.Next(1, 10000);
            }
            #endregion
            decimal costPrice = GetSaleCostPrice();//销售成本
            rtnDto.CostAmount = costPrice != 0M ? costPrice : 0M; //销售成本
            decimal payAmount = GetMemberPayAmount();//会员总成本 
            rtnDto.MemberPayAmount = payAmount != 0M ? payAmount : 0M;//会员总成本
            // Hourly distinct transaction counts for yesterday and today, each hour stored at its
            // hour number plus one.
            rtnDto.TimeSale = GetTimeSaleList();
            rtnDto.MonthSale = GetMonthSaleList();

            //库存总额
            rtnDto.StockAmt = GetStockAmt();
            return rtnDto;
        }

        /// <summary>
        /// 获取今日交易分析（概观）
        /// </summary>
        /// <returns></returns>
        public DayData1DTO GetDaymap1()
        {
            // Each chart section is filled by its own query; several charts take their labels and
            // their values from two helpers that use the same ranking, so a change to one of such
            // a pair must be made in the other too.
            DayData1DTO data = new DayData1DTO();
            //**********************上市区域销售**********************
            //查询分店区域
            data.BranchArea = GetBranchArea();
            //查询分店区域销售
            data.BranchAreaSale = GetBranchAreaSale();
            //********************热销商品比例*************************
            //查询品类
            data.SalableClass = GetSalableClass();
            //查询品类销售额
            data.SalableClassAmt = GetSalableClassAmt();
            //**********************热销品牌销售***********************
            //查询品牌
            List<string> salableBrand = new List<string>();
            // GetSalableBrand returns name and value together; splitting them into two parallel
            // lists keeps index i of both on the same brand.
            List<decimal> salableBrandAmt = new List<decimal>();
            List<Entitys> eSalableBrand = GetSalableBrand();
            for (int i = 0; i < eSalableBrand.Count; i++)
            {
                salableBrand.Add(eSalableBrand[i].name);
                salableBrandAmt.Add(eSalableBrand[i].value);
            }
            data.SalableBrand = salableBrand;
            data.SalableBrandAmt = salableBrandAmt;
            //*********************门店销售环比***********************
            GetSaleChainRatio(data);
            //********************商品进销存走势**********************
            InventorySalesTrend(data);
            //********************商品库存品类分布********************
            data.StockClass = GetStockClass(6);
            //查询品类库存额
            data.StockClassAmt = GetStockClassAmt(6);
            //**********************会员购物偏好***********************
            GetVipClass(data);
            //待收款
            data.ReceivableAmt = GetReceivableAmt();
            //待付款
            data.PayableAmt = GetPayableAmt();

            // Every field is set in sequence on the same DTO; helpers that take the DTO write
            // their own fields and return nothing.
            return data;
        }

        /// <summary>
        /// 获取今日交易管理（任务）
        /// </summary>
        /// <returns></returns>
        public DayData2DTO GetDaymap2()
        {
            // Each of the four helpers runs its own query or queries and writes separate fields of
            // the DTO, so their order does not affect the result.
            DayData2DTO dto = new DayData2DTO();
            GetBranchTask(dto);//分店月度任务
            GetBranchTopDownRate(dto);//任务达成率Top/Down
            GetBranchTaskTrend(dto);//任务达成趋势
            GetBranchComplateRate(dto);//任务达成率
            return dto;
        }

        /// <summary>
        /// 获取今日交易管理（任务达成）
        /// </summary>
        /// <returns></returns>
        public DayData3DTO GetDaymap3()
        {
            // The seven helpers write separate fields, and SaleSource comes from a direct return
            // value.
            DayData3DTO dto = new DayData3DTO();
            GetBranchAreaDay(dto);//地区日销售额分析
            GetSalableClassDay(dto);//品类日销售额分析
            GetVipTypeSale(dto);//会员等级消费
            GetPaymentProportion(dto);//支付方式比例
            GetSaleRet(dto);//销售与退货比例
            GetSalePreAmt(dto);//毛利情况
            GetMapsData(dto);//门店定位数据
            dto.SaleSource = GetSaleSource();
            return dto;
        }

        /// <summary>
        /// 获取今日销售渠道
        /// </summary>
        /// <returns></returns>
        private SaleSourceDTO GetSaleSource()
        {
            // The inner query collapses sales lines to one row per flow number and matching web
            // order id, so each transaction counts once. A transaction with a matching
            // t_order_bill_weixin row counts as worder, any other as pos, and selfcash is always
            // 0. Today is found by comparing the year, month and day of oper_date with GETDATE().
            SaleSourceDTO source = new SaleSourceDTO();
            //订单渠道
            string sql = @"select isnull(sum(case when source_id is null then 1 else 0 end),0) pos,
                        isnull(sum(case when source_id is not null then 1 else 0 end),0) worder,
                        0 selfcash from 
                        (
                        select s.flow_no,w.source_id from 
                        t_rm_saleflow s with(nolock)
                        left join t_order_bill_weixin w on w.source_id = s.flow_no
                        where YEAR(s.oper_date) = YEAR(GETDATE()) and MONTH(s.oper_date) = MONTH(GETDATE()) and DAY(s.oper_date) = DAY(GETDATE())
                        group by s.flow_no,w.source_id
                        ) t";
            // The aggregate has no GROUP BY, so it returns one row even on a day with no sales,
            // and isnull then makes both counts 0.
            source = _rep.Database.SqlQuery<SaleSourceDTO>(sql).ToList().FirstOrDefault();
            return source;
        }

        /// <summary>
        /// 查询账面应付款
        /// </summary>
        /// <returns></returns>
        private decimal GetPayableAmt()
        {
            // The template totals open supplier payables. {0} receives the whole WHERE clause plus
            // the text that closes derived table a and full joins the PB balances as b. The outer
            // SUM adds only should_amt, which comes from the current month side; suppliers found
            // only among PB balances add 0 through isnull.
            string sql = @" SELECT isnull(SUM(should_amt),0) FROM (
              select ISNULL(a.supcust_no,b.pb_supcust_no) supcust_no,ISNULL(a.sup_name,b.sup_name)sup_name,
            isnull(should_amt,0)should_amt,isnull(already_amt,0)already_amt,isnull(sheet_amt,0)sheet_amt,isnull(should_amt2,0)should_amt2,
            isnull(already_amt2,0)already_amt2,isnull(no_pay_amt,0)no_pay_amt,isnull(stock_amt,0)stock_amt,
              isnull(pb_sheet_amt,0) as pb_sheet_amt,(isnull(pb_sheet_amt,0)+isnull(no_pay_amt,0))as pb_balances
              from (
                          SELECT t_bd_supcust_info.supcust_no,  --编码
                                t_bd_supcust_info.sup_name, ---名称
                                should_amt = sum(t_fm_recpay_flow.should_amt),  --应付
                                already_amt = sum(t_fm_recpay_flow.already_amt),   --已付
                                sheet_amt = sum(t_fm_recpay_flow.sheet_amt),
                                should_amt2 = sum(isnull(t_fm_recpay_flow.should_amt2,0)),  ---优惠
                                already_amt2 = sum(isnull(t_fm_recpay_flow.already_amt2,0)),
                                sum(t_fm_recpay_flow.should_amt-t_fm_recpay_flow.already_amt-isnull(t_fm_recpay_flow.already_amt2,0))
                                as no_pay_amt,
                                stock_amt=isnull((select sum(stock_qty*avg_cost) from t_im_branch_stock where item_no in (select item_no from t_bd_item_info 
                                where main_supcust=t_bd_supcust_info.supcust_no)),0)---库存金额
                           FROM t_fm_recpay_flow,   
                                t_bd_supcust_info
                          {0}) t";
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbPayWhere = new StringBuilder();
            //recpayWhere
            DateTime startDate = new System.DateTime(DateTime.Now.Year, System.DateTime.Now.Month, 1);
            // Limits flows to the span from the first day of this month up to the database's
            // current moment; startDate is concatenated with its default ToString, so the literal
            // follows the current culture.
            sbWhere.Append(" AND t_fm_recpay_flow.oper_date >= '" + startDate.ToString() + "' AND t_fm_recpay_flow.oper_date < GETDATE() ");
            sbWhere.Append(" AND t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no");
            // Only suppliers flagged S and the listed transaction codes count, and only flows not
            // yet settled, where should_amt differs from already_amt plus already_amt2.
            sbWhere.Append(" AND t_bd_supcust_info.supcust_flag = 'S'");
            sbWhere.Append(" AND t_fm_recpay_flow.trans_no in ('PI','RO','FG','DX','LY','KB','DZ')");
            sbWhere.Append(" AND isnull(t_fm_recpay_flow.should_amt,0)<>(t_fm_recpay_flow.already_amt+isnull(t_fm_recpay_flow.already_amt2,0))");
            // Groups derived table a per supplier, so each supplier contributes one should_amt
            // total.
            sbWhere.Append(" GROUP BY t_bd_supcust_info.supcust_no,t_bd_supcust_info.sup_name");

            // This fragment closes derived table a, then full joins derived table b, the open PB
            // balances per supplier, on the supplier number. It carries a literal {0} of its own,
            // which survives the first format and is filled by the second.
            sbWhere.Append("  )as a FULL join   \r\n                       ( select t_fm_recpay_flow.supcust_no as pb_supcust_no,sup_name,SUM(should_amt - already_amt - isnull(already_amt2,0))  as pb_sheet_amt\r\n                        from t_fm_recpay_flow\r\n                         LEFT JOIN    t_bd_supcust_info ON t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no \r\n                         where trans_no='PB' and t_bd_supcust_info.supcust_flag = 'S' and ( should_amt <> already_amt + isnull(already_amt2,0) )\r\n                           {0}\r\n                        group by  t_fm_recpay_flow.supcust_no,sup_name\r\n                       ) as b on a.supcust_no=b.pb_supcust_no                       \r\n                        ");
            // First format: the conditions follow WHERE 1=1, so every appended fragment can begin
            // with AND.
            string pbWhereStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // Second format fills the {0} inside the PB subquery with sbPayWhere, which is empty
            // here, so the PB side gets no extra filter. The text passes through string.Format
            // twice more, so any brace added to these fragments must be escaped or the format call
            // throws FormatException.
            pbWhereStr = pbWhereStr.Length > 0 ? string.Format(pbWhereStr, sbPayWhere.Length > 0 ? sbPayWhere.ToString() : "") : "";
            string allsql = string.Format(sql, pbWhereStr);
            // The outer aggregate returns one row; FirstOrDefault gives 0 only if no row comes
            // back.
            return _rep.Database.SqlQuery<decimal>(allsql).ToList().FirstOrDefault();
        }
        /// <summary>
        /// 查询账面应收款
        /// </summary>
        /// <returns></returns>
        private decimal GetReceivableAmt()
        {
            // Two branches are combined with UNION. One holds sales sheet flows (SO, RI) joined to
            // t_wm_sheet_master; the other holds charge flows (FC) joined to t_fm_charge_master.
            // Each branch is tied to the confirming operator. UNION drops rows that are identical
            // in every selected column. The result is left joined to open RC balances per
            // customer, grouped per customer, summed per group and then summed overall.
            string sql = @" SELECT isnull(SUM(should_amt),0) FROM (
                        SELECT  
                        ISNULL(SUM(s.should_amt),0) should_amt
                 FROM 
                ((SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt,
                        t_fm_recpay_flow.already_amt,
                        t_fm_recpay_flow.sheet_amt,
                        t_fm_recpay_flow.should_amt2,
                        t_fm_recpay_flow.already_amt2,
                        t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt-ISNULL(t_fm_recpay_flow.already_amt2, 0)AS no_pay_amt,
                        t_sys_operator.oper_name,
                        t_fm_recpay_flow.voucher_no,
                        t_fm_recpay_flow.branch_no
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        t_wm_sheet_master,
                        t_sys_operator
                        {0}
                        )
                        UNION (
                        SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt,
                        t_fm_recpay_flow.already_amt,
                        t_fm_recpay_flow.sheet_amt,
                        t_fm_recpay_flow.should_amt2,
                        t_fm_recpay_flow.already_amt2,
                        t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt-ISNULL(t_fm_recpay_flow.already_amt2, 0)AS no_pay_amt,
                        t_sys_operator.oper_name,
                        t_fm_recpay_flow.voucher_no,
                        t_fm_recpay_flow.branch_no
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        dbo.t_fm_charge_master,
                        t_sys_operator
                        {1}
                        ) ) AS s left join   
                      ( select supcust_no as rc_supcust_no,SUM(should_amt - already_amt - isnull(already_amt2,0))  as rc_sheet_amt
                        from t_fm_recpay_flow where trans_no='RC' and ( should_amt <> already_amt + isnull(already_amt2,0) )  
                        group by  supcust_no
                       ) as b on s.supcust_no=b.rc_supcust_no where 1=1 {2} ) t";
            StringBuilder sbRecpayWhere = new StringBuilder();
            StringBuilder sbChargeWhere = new StringBuilder();
            StringBuilder sbGoupByWhere = new StringBuilder();
            DateTime startDate = new System.DateTime(DateTime.Now.Year, System.DateTime.Now.Month, 1);
            // Conditions both branches share: this month's flows, customers flagged C, and amounts
            // not yet settled.
            sbRecpayWhere.Append(" AND t_fm_recpay_flow.oper_date >= '" + startDate.ToString() + "' AND t_fm_recpay_flow.oper_date < GETDATE() ");
            sbRecpayWhere.Append(" AND t_fm_recpay_flow.supcust_no=t_bd_supcust_info.supcust_no");
            sbRecpayWhere.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");
            sbRecpayWhere.Append(" AND t_fm_recpay_flow.should_amt<>t_fm_recpay_flow.already_amt +isnull(t_fm_recpay_flow.already_amt2,0)");

            // The charge branch copies the shared conditions here, before the sheet master
            // conditions are appended below. Moving this copy later would make the FC branch name
            // t_wm_sheet_master, which is not in its FROM list, and the query would fail.
            sbChargeWhere.Append(sbRecpayWhere.ToString());
            sbChargeWhere.Append(" AND t_fm_recpay_flow.trans_no IN ('FC')");
            sbChargeWhere.Append(" AND t_fm_charge_master.confirm_man = t_sys_operator.oper_id");
            sbChargeWhere.Append(" AND t_fm_recpay_flow.voucher_no = t_fm_charge_master.sheet_no");

            sbRecpayWhere.Append(" AND t_wm_sheet_master.confirm_man = t_sys_operator.oper_id");
            sbRecpayWhere.Append(" AND t_fm_recpay_flow.trans_no IN ( 'SO', 'RI')");
            sbRecpayWhere.Append(" AND t_fm_recpay_flow.voucher_no = t_wm_sheet_master.sheet_no");
            // Fills {2}, which follows the where 1=1 at the end of the template, so per-customer
            // groups form before the outer SUM.
            sbGoupByWhere.Append(" GROUP BY s.supcust_no,s.sup_name,b.rc_sheet_amt");

            string recpayWhere = sbRecpayWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbRecpayWhere.ToString()) : "";
            string chargeWhere = sbChargeWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbChargeWhere.ToString()) : "";
            // Positional arguments: recpayWhere fills {0}, chargeWhere fills {1} and the GROUP BY
            // fills {2}.
            string allsql = string.Format(sql, recpayWhere, chargeWhere, sbGoupByWhere.ToString());

            return _rep.Database.SqlQuery<decimal>(allsql).ToList().FirstOrDefault();
        }
        /// <summary>
        /// 门店定位数据
        /// </summary>
        /// <param name="dto"></param>
        private void GetMapsData(DayData3DTO dto)
        {
            MapsDataDTO mapdto = new MapsDataDTO();
            string map = _sysSetSrv.GetSystemValByVarId("zk_map_name", "china|中国");
            // This takes the second segment, while GetGeoInfo takes the last; a setting without a
            // bar, other than china itself, makes index 1 throw IndexOutOfRangeException.
            string shortCut = map.Split('|')[0] == "china" ? map.Split('|')[0] : map.Split('|')[1];
            mapdto.map_name = shortCut;
            // Today's signed sales and distinct transaction count per branch with a geocode. The
            // date test is in WHERE, not in the join, so branches with no sale today produce no
            // row here. geocodeX and geocodeY come back as 0.0000 and are replaced from geocode
            // below.
            string sql = @"select b.branch_name name,isnull(sum(isnull((case d.sell_way when 'A' then d.sale_money else -d.sale_money end),0)),0) value,b.geocode,COUNT(DISTINCT d.flow_no) cnt,0.0000 as geocodeX,0.0000 as geocodeY 
                        from t_bd_branch_info b with(nolock)
                        left join t_rm_saleflow d on LEFT(d.branch_no,4) = b.branch_no
                        where b.geocode is not null and YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE()) and DAY(oper_date) = DAY(GETDATE())
                        group by b.branch_name,b.geocode ";
            List<BranchMapSalesDTO> result = _rep.Database.SqlQuery<BranchMapSalesDTO>(sql).ToList();
            List<BranchMapSalesDTO> list = new List<BranchMapSalesDTO>();
            //经度最大值180,最小值0,0至180度之间,如果0不是实心0需要添加0和小数点,纬度最大值90,最小值0,0至90度之间(地理坐位经纬度的正则表达式为：([1-9]\d|[1-9])(\.\d{0,15})?|0(\.\d{0,15})?)
            string regexLongtitude = "^(((\\d|[1-9]\\d|1[0-7]\\d|0{1,3})\\.\\d{0,6})|180\\.0{0,6})$";
            // The second pattern accepts 0 to 89, or 90, with a required point and up to six
            // decimals: 23.123456 passes, while 23.1234567 and 91.0 fail.
            string regexLatitude = "^([0-8]?\\d{1}\\.\\d{0,6}|90\\.0{0,6})$";
            foreach (var l in result)
            {
                // geocode is read as two numbers separated by a comma; the query excludes null
                // geocodes, so Split always has text to work on.
                string[] latlongi = l.geocode.Split(',');
                if (latlongi.Length > 1)
                {
                    var lat = latlongi[0].Trim();
                    var longi = latlongi[1].Trim();
                    // The first part is tested against regexLongtitude and the second against
                    // regexLatitude; a branch that fails either test is left off the map.
                    if (Regex.IsMatch(lat, regexLongtitude) && Regex.IsMatch(longi, regexLatitude))
                    {
                        // The first part becomes geocodeX and the second geocodeY;
                        // Convert.ToDecimal parses them with the current culture's number format.
                        list.Add(new BranchMapSalesDTO { cnt = l.cnt, geocodeX = Convert.ToDecimal(lat), geocodeY = Convert.ToDecimal(longi), name = l.name, value = l.value });
                    }
                }
            }
            mapdto.map_sales = list;
            // The display flag is passed through as text, with 0 as the fallback.
            mapdto.show_map_data = _sysSetSrv.GetSystemValByVarId("show_map_data", "0");
            dto.MapData = mapdto;
        }
        /// <summary>
        /// 毛利情况
        /// </summary>
        /// <param name="dto"></param>
        private void GetSalePreAmt(DayData3DTO dto)
        {
            // The inner query groups today's flow lines by four-character branch, operator and
            // date. real_amt is sale_price times quantity, negated for sell way B. pre_amt is the
            // markdown, source_price minus sale_price times quantity: added for A and C,
            // subtracted for B, 0 otherwise. Two units listed at 10 and sold at 8 give real_amt 16
            // and pre_amt 4 under A, and -16 and -4 under B. The outer query sums every group into
            // one row.
            string sql = @"SELECT isnull(sum(real_amt),0) real_amt,isnull(sum(pre_amt),0) pre_amt FROM (
                        SELECT  aa.branch_no ,
                                aa.branch_name ,
                                aa.oper_id ,
                                aa.oper_name ,
                                aa.oper_date ,
                                aa.source_amt ,
                                aa.real_amt ,
                                aa.pre_amt ,
                                aa.give_amt
                        FROM    ( SELECT    branch_no = LEFT(branch_no, 4) ,
                                            branch_name = dbo.fn_get_branch_name(LEFT(branch_no, 4)) ,
                                            oper_id ,
                                            oper_name = dbo.fn_get_oper_name(oper_id) ,
                                            oper_date = CONVERT(VARCHAR(10), oper_date, 121) ,
                                            source_amt = SUM(source_price * ( CASE sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END )) ,
                                            real_amt = SUM(sale_price * ( CASE sell_way WHEN 'B' THEN ( -1 ) * sale_qnty ELSE sale_qnty END )) ,
                                            pre_amt = SUM(CASE sell_way
                                                            WHEN 'A' THEN sale_qnty * ( source_price - sale_price )
                                                            WHEN 'B' THEN ( -1 ) * sale_qnty * ( source_price - sale_price )
                                                            WHEN 'C' THEN sale_qnty * ( source_price - sale_price )
                                                            ELSE 0
                                                          END) ,
                                            give_amt = SUM(CASE sell_way WHEN 'C' THEN sale_qnty * ( source_price - sale_price ) ELSE 0 END)
                                  FROM      t_rm_saleflow
                                  WHERE YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE()) and DAY(oper_date) = DAY  (GETDATE  ())
                                  GROUP BY  LEFT(branch_no, 4) , oper_id ,CONVERT(VARCHAR(10), oper_date, 121)) aa) t";
            // The aggregate normally returns one row of zeros on an empty day; FirstOrDefault
            // yields null only if nothing comes back.
            dto.SalePreAmt = _rep.Database.SqlQuery<SalePreAmtDTO>(sql).ToList().FirstOrDefault();
        }
        /// <summary>
        /// 销售与退货比例
        /// </summary>
        /// <param name="dto"></param>
        private void GetSaleRet(DayData3DTO dto)
        {
            // First pair: today's sold and returned quantities from t_rm_daysum, matched on
            // oper_date equal to today's yyyy-mm-dd text.
            string sql = @"select isnull(sum(sale_qty),0) sale_qty,isnull(sum(ret_qty),0) ret_qty from t_rm_daysum
WHERE oper_date = CONVERT(varchar(10),getdate(),121)";
            List<SaleRetQty> list = _rep.Database.SqlQuery<SaleRetQty>(sql).ToList();
            decimal sale_qty, ret_qty;
            // The aggregate returns one row, so the else branch runs only when the query returns
            // nothing.
            if (list.Count > 0)
            {
                sale_qty = list.Select(t => t.sale_qty).FirstOrDefault();
                ret_qty = list.Select(t => t.ret_qty).FirstOrDefault();
            }
            else
            {
                sale_qty = 0;
                ret_qty = 0;
            }
            // Order is fixed for both pairs: the sales entry first, the returns entry second.
            Entitys sale = new Entitys
            {
                name = "销售数量",
                value = sale_qty
            };
            Entitys reback = new Entitys
            {
                name = "退货数量",
                value = ret_qty
            };
            List<Entitys> tbS = new List<Entitys>()
            {
                sale,reback
            };
            dto.SaleRetQtyProp = tbS;

            // Second pair counts flow rows with flow_id 1 rather than summing quantities: sell
            // ways A and C count as sales and B as returns. The range ends at 23:59:59.997, the
            // last value a SQL Server datetime can hold within the day.
            sql = @"SELECT ISNULL(SUM(case sell_way when 'A' then 1.00 when 'C' then 1 else 0.00 end),0) sale_qty,ISNULL(SUM(case sell_way when 'B' then 1.00 else 0.00 end),0) ret_qty
				FROM t_rm_saleflow a WITH(NOLOCK)--, t_bd_branch_info b WITH(NOLOCK)
				WHERE a.oper_date between (CONVERT(varchar(10),getdate(),121)+' 00:00:00') and (CONVERT(varchar(10),getdate(),121)+' 23:59:59.997')  AND flow_id = 1 --AND
				      --a.branch_no = b.branch_no  ";
            list = _rep.Database.SqlQuery<SaleRetQty>(sql).ToList();

            if (list.Count > 0)
            {
                sale_qty = list.Select(t => t.sale_qty).FirstOrDefault();
                ret_qty = list.Select(t => t.ret_qty).FirstOrDefault();
            }
            else
            {
                sale_qty = 0;
                ret_qty = 0;
            }
            sale = new Entitys
            {
                name = "销售数量",
                value = sale_qty
            };
            reback = new Entitys
            {
                name = "退货数量",
                value = ret_qty
            };
            tbS = new List<Entitys>()
            {
                sale,reback
            };
            // SaleRetQtyProp holds the quantity comparison and SaleRetFlowProp holds the row count
            // comparison.
            dto.SaleRetFlowProp = tbS;
        }
        /// <summary>
        /// 支付方式比例
        /// </summary>
        /// <param name="dto"></param>
        private void GetPaymentProportion(DayData3DTO dto)
        {

            // Today's payments per payment name, signed by sell way. pay_flag = 0 is part of the
            // join condition, so payments with no matching payment record stay in and are grouped
            // under a null name.
            string sql = @"select pm.pay_name name,isnull(sum(case p.sell_way when 'A' then p.pay_amount else -p.pay_amount end),0) value 
                        from t_rm_payflow p
                        left join t_bd_payment_info pm on pm.pay_way = p.pay_way and pm.pay_flag = 0
                        WHERE YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE()) and DAY(oper_date) = DAY(GETDATE())
                        group by pm.pay_name";
            dto.PaymentProportion = _rep.Database.SqlQuery<Entitys>(sql).ToList();
        }
        /// <summary>
        /// 会员等级消费
        /// </summary>
        /// <param name="dto"></param>
        private void GetVipTypeSale(DayData3DTO dto)
        {
            // Sales lines are left joined to member cards and then to card types. Lines with no
            // card, an unknown card or an unknown type all have a null type name and fall into the
            // non-member bucket. Sell way A adds sale_money and every other way subtracts it.
            string sql = @"select (case when vt.[type_name] is null then '非会员' else vt.[type_name] end) name,isnull(sum(isnull(case p.sell_way when 'A' then p.sale_money else -p.sale_money end,0)),0) value
                        from t_rm_saleflow p with(nolock)
                        left join t_rm_vip_info vi on vi.card_id = p.card_id
                        left join t_rm_vip_type vt on vt.[type_id] = vi.card_type
                        where YEAR(p.oper_date) = YEAR(GETDATE()) and MONTH(p.oper_date) = MONTH(GETDATE()) and DAY(p.oper_date) = DAY(GETDATE  ())
                        group by vt.[type_name]";
            dto.VipTypeDaySale = _rep.Database.SqlQuery<Entitys>(sql).ToList();
        }
        /// <summary>
        /// 品类日销售情况
        /// </summary>
        /// <param name="dto"></param>
        private void GetSalableClassDay(DayData3DTO dto)
        {
            // n fills TOP, so the ten categories with the highest net POS sales today are
            // returned.
            int n = 10;
            // Items group under the category whose number equals the first two characters of their
            // own category number, so subcategories roll up into their first-level parent.
            string sql = @"select top {0} c.item_clsname name,isnull(sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) value 
                        from t_da_jxc_daysum d with(nolock)
                        left join t_bd_item_info i on i.item_no = d.item_no
                        left join t_bd_item_cls c on c.item_clsno = LEFT(i.item_clsno,2)
                        where d.oper_date = '{1}'
                        group by c.item_clsname 
                        order by sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc";
            List<Entitys> list = _rep.Database.SqlQuery<Entitys>(string.Format(sql, n, DateTime.Now.ToString("yyyy-MM-dd"))).ToList();

            // Names and values are projected from the same list, so index i of both lists refers
            // to the same category.
            dto.SalableClassDay = list.Select(e => e.name).ToList();
            dto.SalableClassDaySale = list.Select(e => e.value).ToList();
        }
        /// <summary>
        /// 地区日销售额分析
        /// </summary>
        /// <param name="dto"></param>
        private void GetBranchAreaDay(DayData3DTO dto)
        {
            // The first five areas in area code order, not in amount order. Branches link to areas
            // by their full branch_clsno here, while GetBranchAreaSale uses only its first two
            // characters. The null name filter drops summary rows whose branch has no area.
            string sql = @"select top 5 a.branch_clsname name,isnull(sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) value 
                        from t_da_jxc_daysum d with(nolock)
                        left join t_bd_branch_info b on b.branch_no = d.branch_no
                        left join t_bd_branch_area a on a.branch_clsno = b.branch_clsno
                        where a.branch_clsname is not null and d.oper_date = '{0}'
                        group by a.branch_clsname,a.branch_clsno
                        order by a.branch_clsno";
            // Today's yyyy-MM-dd text fills {0} and is compared with oper_date for equality.
            List<Entitys> list = _rep.Database.SqlQuery<Entitys>(string.Format(sql, DateTime.Now.ToString("yyyy-MM-dd"))).ToList();
            dto.BranchAreaDay = list.Select(e => e.name).ToList();
            dto.BranchAreaDaySale = list.Select(e => e.value).ToList();
        }
        /// <summary>
        /// 分店任务-分店达成率
        /// </summary>
        /// <param name="dto"></param>
        private void GetBranchComplateRate(DayData2DTO dto)
        {
            BranchComplateRateDTO bcr = new BranchComplateRateDTO();
            // Days in the current month, used to spread the monthly target evenly over its days.
            int dayCount = DateTime.DaysInMonth(DateTime.Now.Year, System.DateTime.Now.Month);
            // Month rate: this month's net POS sales divided by the summed monthly target
            // (plan_type 0, time_type 0) for yyyy-MM; a missing or zero target gives 1.
            string sql = @"select (case when isnull((select sum(sale_amt) from t_da_sale_target where plan_type = 0 and time_type = 0 and year_month = '{0}'),0)=0 then 1 else
                        (select isnull(sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) from t_da_jxc_daysum with(nolock)
                        WHERE YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE())
                        )/(select sum(sale_amt) from t_da_sale_target where plan_type = 0 and time_type = 0 and year_month = '{0}') end)";
            decimal rate = _rep.Database.SqlQuery<decimal>(string.Format(sql, DateTime.Now.ToString("yyyy-MM"))).ToList().FirstOrDefault();
            // Capped at 1, then turned into a percentage with two decimals: 45000 against 60000
            // gives 75.00, and 70000 against 60000 caps to 100.00.
            rate = rate > 1 ? 1 : rate;
            rate = Math.Round((rate * 100), 2, MidpointRounding.AwayFromZero);
            bcr.MonthRate = rate;
            // Day rate: today's net sales divided by the monthly target over the number of days. A
            // 300000 target in a 30-day month gives a daily target of 10000, so 8000 sold today
            // gives 0.8, shown as 80.00.
            sql = @"select (case when isnull((select sum(sale_amt) from t_da_sale_target where plan_type = 0 and time_type = 0 and year_month = '{0}'),0)=0 then 1 else
                (select isnull(sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) from t_da_jxc_daysum with(nolock)
                WHERE YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE()) and DAY(oper_date) = DAY(GETDATE())
                )/(select sum(sale_amt)/{1} from t_da_sale_target where plan_type = 0 and time_type = 0 and year_month = '{0}') end)";
            // FirstOrDefault returns 0 if nothing comes back; the same cap and rounding follow.
            rate = _rep.Database.SqlQuery<decimal>(string.Format(sql, DateTime.Now.ToString("yyyy-MM"), dayCount)).ToList().FirstOrDefault();
            rate = rate > 1 ? 1 : rate;
            rate = Math.Round((rate * 100), 2, MidpointRounding.AwayFromZero);
            bcr.DayRate = rate;
            dto.BCR = bcr;
        }
        /// <summary>
        /// 任务达成趋势
        /// </summary>
        /// <param name="dto"></param>
        private void GetBranchTaskTrend(DayData2DTO dto)
        {
            string sql = string.Format(@"select isnull(sum(isnull(sale_amt,0)),0) from t_da_sale_target where plan_type = 0 and time_type = 0 and year_month = '{0}'", DateTime.Now.ToString("yyyy-MM"));
            int dayCount = DateTime.DaysInMonth(DateTime.Now.Year, System.DateTime.Now.Month);
            // Target for one two-day bucket: the monthly target over the days in the month, times
            // two. A 310000 target in a 31-day month gives 10000 a day and 20000 a bucket.
            decimal avgTask = Math.Round(_rep.Database.SqlQuery<decimal>(sql).ToList().FirstOrDefault() / dayCount * 2, 2, MidpointRounding.AwayFromZero);

            // Sums this month's net POS sales into sixteen buckets: m1 for days 1-2 through m15
            // for days 29-30, and m16 for day 31 alone. Grouping by year yields at most one row.
            sql = @"SELECT --YEAR(oper_date) 年度,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 1 AND 2 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m1,   
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 3 AND 4 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m2,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 5 AND 6 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m3,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 7 AND 8 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m4,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 9 AND 10 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m5,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 11 AND 12 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m6,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 13 AND 14 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m7,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 15 AND 16 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m8,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 17 AND 18 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m9,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 19 AND 20 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m10,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 21 AND 22 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m11,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 23 AND 24 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m12, 
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 25 AND 26 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m13,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 27 AND 28 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m14,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 29 AND 30 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m15,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 31 AND 31 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m16 
                        FROM t_da_jxc_daysum
                        WHERE YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE())
                        GROUP BY YEAR(oper_date)";
            List<BranchTrendDTO> lstBTrend = _rep.Database.SqlQuery<BranchTrendDTO>(sql).ToList();

            var ls = new List<decimal>();
            // With a row, the sixteen bucket sums are copied in order; without one, the list is
            // filled with zeros.
            if (lstBTrend.Count > 0)
            {
                ls.Add(lstBTrend.FirstOrDefault().m1);
                ls.Add(lstBTrend.FirstOrDefault().m2);
                ls.Add(lstBTrend.FirstOrDefault().m3);
                ls.Add(lstBTrend.FirstOrDefault().m4);
                ls.Add(lstBTrend.FirstOrDefault().m5);
                ls.Add(lstBTrend.FirstOrDefault().m6);
                ls.Add(lstBTrend.FirstOrDefault().m7);
                ls.Add(lstBTrend.FirstOrDefault().m8);
                ls.Add(lstBTrend.FirstOrDefault().m9);
                ls.Add(lstBTrend.FirstOrDefault().m10);
                ls.Add(lstBTrend.FirstOrDefault().m11);
                ls.Add(lstBTrend.FirstOrDefault().m12);
                ls.Add(lstBTrend.FirstOrDefault().m13);
                ls.Add(lstBTrend.FirstOrDefault().m14);
                ls.Add(lstBTrend.FirstOrDefault().m15);
                ls.Add(lstBTrend.FirstOrDefault().m16);
            }
            else
            {
                for (int i = 0; i < 15; i++)
                {
                    ls.Add(0);
                }
            }

            var firstSaleTrend = new List<decimal>();
            var firstTaskMoreTrend = new List<decimal>();
            // Each bucket goes to one of two series. At or above the bucket target it appears in
            // BranchSaleTrend with 0 in BranchTaskTrend. Below it, BranchSaleTrend gets 0 and
            // BranchTaskTrend gets the amount negated. With a 20000 target, 25000 gives (25000, 0)
            // and 12000 gives (0, -12000).
            foreach (var x in ls)
            {
                if (x >= avgTask)
                {
                    firstSaleTrend.Add(x);
                    firstTaskMoreTrend.Add(0);
                }
                else
                {
                    firstSaleTrend.Add(0);
                    firstTaskMoreTrend.Add(-1 * x);
                }
            }
            dto.BranchSaleTrend = firstSaleTrend;
            dto.BranchTaskTrend = firstTaskMoreTrend;
        }
        /// <summary>
        /// 任务达成率Top/Down
        /// </summary>
        /// <param name="dto"></param>
        private void GetBranchTopDownRate(DayData2DTO dto)
        {
            // n is the number of branches in each list; date is the first day of the month.
            int n = 5;
            DateTime date = new DateTime(DateTime.Now.Year, System.DateTime.Now.Month, 1);

            // A branch's rate is its month-to-date net POS sales over its own monthly target,
            // matched by code_id and year_month. Branches without a nonzero target are excluded.
            // {3} takes desc or asc, so one template serves both the top list and the bottom list.
            string sql = @"select top {0} b.branch_name as branch, 
                                        (case when isnull(tg.sale_amt,0)=0 then 1.00 else isnull(a.sale_amt,0)/isnull(tg.sale_amt,0) end) as rate 
                                        from
                                        (
                                        select branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
                                        from t_da_jxc_daysum a with (nolock)
                                        where oper_date >= '{1}' and oper_date < GETDATE()
                                        group by branch_no
                                        --order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
                                        ) a 
                                        left join t_bd_branch_info b on a.branch_no=b.branch_no
                                        left join t_da_sale_target tg on tg.code_id = b.branch_no and tg.year_month = '{2}'
                                        where isnull(tg.sale_amt,0) <> 0 
                                        order by rate {3}";
            // An object array carries the four values for the four placeholders.
            string topSql = string.Format(sql, new object[] { n, date.ToString("yyyy-MM-dd"), date.ToString("yyyy-MM"), "desc" });
            string downSql = string.Format(sql, new object[] { n, date.ToString("yyyy-MM-dd"), date.ToString("yyyy-MM"), "asc" });

            // Fallback used when no branch has a target: up to n branches whose trade_type is not
            // 5, in branch number order, each at rate 1.00.
            sql = @"select top {0} branch_name as branch,1.00 as rate from t_bd_branch_info with(nolock)
                            where trade_type <> '5'
                            order by branch_no";
            List<BranchTopDownRateDTO> topList = _rep.Database.SqlQuery<BranchTopDownRateDTO>(topSql).ToList();
            if (topList.Count == 0)
            {
                // The fallback text has only {0}, so the second argument is not inserted, and the
                // top and bottom fallbacks run the same query and return the same branches.
                topSql = string.Format(sql, n, "desc");
                topList = _rep.Database.SqlQuery<BranchTopDownRateDTO>(topSql).ToList();
            }
            List<BranchTopDownRateDTO> downList = _rep.Database.SqlQuery<BranchTopDownRateDTO>(downSql).ToList();
            if (downList.Count == 0)
            {
                downSql = string.Format(sql, n, "asc");
                downList = _rep.Database.SqlQuery<BranchTopDownRateDTO>(downSql).ToList();
            }

            dto.BranchTaskTop = topList.Select(e => e.branch).ToList();
            // Rates become percentages with two decimals, rounded half away from zero: 0.834565
            // becomes 83.46.
            dto.BranchTaskTopRate = topList.Select(e => Math.Round((e.rate * 100), 2, MidpointRounding.AwayFromZero)).ToList();
            dto.BranchTaskDown = downList.Select(e => e.branch).ToList();
            dto.BranchTaskDownRate = downList.Select(e => Math.Round((e.rate * 100), 2, MidpointRounding.AwayFromZero)).ToList();
        }
        /// <summary>
        /// 分店月度任务
        /// </summary>
        /// <param name="dto"></param>
        private void GetBranchTask(DayData2DTO dto)
        {
            int n = 10;
            DateTime date = new DateTime(DateTime.Now.Year, System.DateTime.Now.Month, 1);
            // Picks the ten branches with the highest month-to-date net POS sales, then adds names
            // and this month's target by left join; a branch without a target shows TaskAmt 0.
            string sql = string.Format(@"select ROW_NUMBER() OVER (ORDER BY a.sale_amt desc) AS No,b.branch_name as BranchName, isnull(a.sale_amt,0) as SaleAmount,isnull(tg.sale_amt,0) as TaskAmt   from
						(
						select top {0} branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
						from t_da_jxc_daysum a with (nolock)
						where oper_date >= '{1}' and oper_date < GETDATE() 
						group by branch_no
						order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
						) a 
						left join t_bd_branch_info b on a.branch_no=b.branch_no
                        left join t_da_sale_target tg on tg.code_id = b.branch_no and tg.year_month = '{2}'", n, date.ToString("yyyy-MM-dd"), date.ToString("yyyy-MM"));

            List<BranchTaskDTO> list = _rep.Database.SqlQuery<BranchTaskDTO>(sql).ToList();

            // Each of the three lists is sorted by SaleAmount descending. LINQ ordering is stable,
            // so tied branches keep the same relative order in every list and index i stays on one
            // branch.
            dto.BranchTask = list.OrderByDescending(e => e.SaleAmount).Select(e => e.BranchName).ToList();
            dto.BranchTaskSaleAmt = list.OrderByDescending(e => e.SaleAmount).Select(e => e.SaleAmount).ToList();
            dto.BranchTaskGoalAmt = list.OrderByDescending(e => e.SaleAmount).Select(e => e.TaskAmt).ToList();
        }
        /// <summary>
        /// 会员购物偏好
        /// </summary>
        /// <param name="dto"></param>
        private void GetVipClass(DayData1DTO dto)
        {
            // The six item categories with the highest member sales this month; only lines with a
            // card_id count. value adds sale_money for A and C and subtracts it for other sell
            // ways.
            string sql = string.Format(@"select top {0} c.item_clsname name,isnull(sum(isnull(case when s.sell_way in ('A','C') then s.sale_money else -s.sale_money end ,0)),0) value
                                        from t_rm_saleflow s with(nolock)
                                        left join t_bd_item_info i on i.item_no = s.item_no
                                        left join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                        where card_id is not null and YEAR(s.oper_date) = YEAR(GETDATE()) and MONTH(s.oper_date) = MONTH(GETDATE())
                                        group by c.item_clsname
                                        order by isnull(sum(isnull(s.sale_money,0)),0) desc", 6);

            List<Entitys> list = _rep.Database.SqlQuery<Entitys>(sql).ToList();
            // An empty month yields one entry with an empty name and 0, so VipClass and
            // VipClassAmt then each hold exactly one item.
            if (list.Count == 0)
            {
                Entitys def = new Entitys
                {
                    name = "",
                    value = 0
                };
                list.Add(def);
            }
            var vipClass = new List<string>();
            // VipClass carries the names in the same order as the entities stored in VipClassAmt.
            foreach (Entitys e in list)
            {
                vipClass.Add(e.name);
            }
            dto.VipClass = vipClass;
            dto.VipClassAmt = list;
        }
        /// <summary>
        /// 库存品类库存额
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        private List<Entitys> GetStockClassAmt(int n)
        {
            // The first part returns the top n categories by stock cost_amt among stock rows dated
            // this month. The second adds one 其他 row holding the total of every category ranked
            // after n. With nine categories and n = 6, six rows are followed by the sum of ranks 7
            // to 9; with six or fewer categories the extra row has value 0 through isnull.
            string sql = string.Format(@"select * from (
                                        select top {0} c.item_clsname name,isnull(sum(isnull(cost_amt,0)),0) value 
                                        from t_im_branch_stock s with(nolock) 
                                        left join t_bd_item_info i on i.item_no = s.item_no
                                        left join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                        where item_clsname is not null and YEAR(s.oper_date) = YEAR(GETDATE()) and MONTH(s.oper_date) = MONTH(GETDATE())
                                        group by c.item_clsname
                                        order by isnull(sum(isnull(cost_amt,0)),0) desc
                                        ) t1
                                        union all
                                        select '其他' name,isnull(sum(value),0) value from 
                                        (
                                        select ROW_NUMBER() OVER(ORDER BY isnull(sum(isnull(cost_amt,0)),0) DESC) AS rownum,c.item_clsname name,sum   (   isnull         (cost_amt,0))   value  
                                        from t_im_branch_stock s with(nolock) 
                                        left join t_bd_item_info i on i.item_no = s.item_no
                                        left join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                        where item_clsname is not null and YEAR(s.oper_date) = YEAR(GETDATE()) and MONTH(s.oper_date) = MONTH(GETDATE())
                                        group by c.item_clsname
                                        --order by sum(isnull(cost_amt,0)) desc
                                        ) t
                                        where rownum > {0}", n);

            return _rep.Database.SqlQuery<Entitys>(sql).ToList();
        }
        /// <summary>
        /// 库存品类
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        private List<string> GetStockClass(int n)
        {
            string sql = string.Format(@"select top {0} c.item_clsname name 
                                        from t_im_branch_stock s with(nolock)
                                        left join t_bd_item_info i on i.item_no = s.item_no
                                        left join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                        where item_clsname is not null and YEAR(s.oper_date) = YEAR(GETDATE()) and MONTH(s.oper_date) = MONTH(GETDATE())
                                        group by c.item_clsname
                                        order by sum(isnull(cost_amt,0)) desc", n);
            // Same ranking as GetStockClassAmt without amounts. The appended 其他 label matches the
            // remainder row that query adds, so with the same n the two lists have the same
            // length.
            List<string> list = _rep.Database.SqlQuery<string>(sql).ToList();
            list.Add("其他");
            return list;
        }
        /// <summary>
        /// 商品进销存走势
        /// </summary>
        /// <param name="dto"></param>
        private void InventorySalesTrend(DayData1DTO dto)
        {
            // Day boundaries for five-day buckets. For a 31-day month segs is 31 / 5 + 1 = 7, and
            // the loop yields 1, 5, 10, 15, 20, 25 and 30, then appends 31 because 30 < 31. A
            // 30-day month stops at 30 with no extra point, and a 28-day month yields 1 to 25 and
            // then appends 28.
            int num = DateTime.DaysInMonth(DateTime.Now.Year, System.DateTime.Now.Month);
            //以5天为单位分段
            int segs = num / 5 + 1;
            //分界节点
            List<int> points = new List<int>();
            for (int i = 0; i < segs; i++)
            {
                int p = 1;
                if (i != 0)
                {
                    p = i * 5;
                }
                points.Add(p);
                // The month length is appended after the last multiple of five only when it lies
                // beyond it, so the final bucket always reaches the month's end.
                if (i == segs - 1 && p < num)
                {
                    points.Add(num);
                }
            }
            dto.DayPoint = points;
            List<decimal> ss = new List<decimal>();
            List<decimal> sc = new List<decimal>();
            // The first bucket is day 1 alone. Each later bucket runs from the day after the
            // previous point to the current one, and BETWEEN includes both ends.
            for (int i = 0; i < points.Count; i++)
            {
                if (i == 0)
                {
                    // For a 31-day month the buckets are days 1, 2-5, 6-10, 11-15, 16-20, 21-25,
                    // 26-30 and 31: eight sales values and eight stock values, matching DayPoint
                    // one for one.
                    ss.Add(GetSalesTrend(points[i], points[i]));
                    sc.Add(GetStockTrend(points[i], points[i]));
                }
                else
                {
                    ss.Add(GetSalesTrend(points[i - 1] + 1, points[i]));
                    sc.Add(GetStockTrend(points[i - 1] + 1, points[i]));
                }
            }
            dto.SaleAmtSplit = ss;
            dto.StockAmtSplit = sc;
        }
        /// <summary>
        /// 销售走势
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <returns></returns>
        private decimal GetSalesTrend(int d1, int d2)
        {
            // The filter matches the current month of the current year, and the day-of-month is
            // checked against d1 and d2.
            string sql = string.Format(@"select isnull(sum(amt),0) amt from
                            (
                            select isnull(sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) amt,oper_date from t_da_jxc_daysum with(nolock) 
                            where YEAR(oper_date)=YEAR(GETDATE()) and MONTH(oper_date)=MONTH(GETDATE())
                            group by oper_date
                            ) t where DAY(oper_date) between {0} and {1}", d1, d2);
            // The inner query totals each date and the outer sums those totals for days d1 to d2
            // inclusive; a range with no rows, or with d1 greater than d2, returns 0.
            return _rep.Database.SqlQuery<decimal>(sql).ToList().FirstOrDefault();
        }
        /// <summary>
        /// 库存走势
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <returns></returns>
        private decimal GetStockTrend(int d1, int d2)
        {
            // Same two-level sum as GetSalesTrend, but over stock cost_amt in t_im_branch_stock,
            // using the date on each stock row.
            string sql = string.Format(@"select isnull(sum(amt),0) amt from
                            (
                            select isnull(sum(isnull(cost_amt,0)),0) amt,oper_date from t_im_branch_stock with(nolock) 
                            where YEAR(oper_date)=YEAR(GETDATE()) and MONTH(oper_date)=MONTH(GETDATE())
                            group by oper_date
                            ) t where DAY(oper_date) between {0} and {1}", d1, d2);
            return _rep.Database.SqlQuery<decimal>(sql).ToList().FirstOrDefault();
        }
        /// <summary>
        /// 门店销售环比
        /// </summary>
        /// <param name="dto"></param>
        private void GetSaleChainRatio(DayData1DTO dto)
        {
            // The split of the month list supplies one row per month, joined on col to this year's
            // totals from t_da_branch_daysum. That table's oper_date is treated as text: LIKE
            // picks rows that start with the year, and SUBSTRING(oper_date,6,2) reads the month.
            // Months with no data give 0, and ORDER BY keeps them in calendar order.
            string sql = @"SELECT ISNULL(a.sale_amt,0) as sale_amt 
 from dbo.split('01,02,03,04,05,06,07,08,09,10,11,12,',',') as b
left join (select SUBSTRING(oper_date,6,2) as mon,SUM(isnull(sale_amt,0)) as sale_amt
from t_da_branch_daysum WITH (NOLOCK)
where oper_date LIKE CONVERT(varchar(4),getdate(),120)+'%'
GROUP BY SUBSTRING(oper_date,6,2)
) a on b.col = a.mon

order by b.col";
            List<decimal> salesByMonth = _rep.Database.SqlQuery<decimal>(sql).ToList();
            for (var i = 0; i < salesByMonth.Count; i++)
            {
                // Month totals are rounded to two decimals, half away from zero, before any later
                // use.
                salesByMonth[i] = Math.Round(salesByMonth[i], 2, MidpointRounding.AwayFromZero);
            }
            // A copy is stored because salesByMonth is shortened below, so SaleAmtByMonth keeps
            // every month.
            dto.SaleAmtByMonth = new List<decimal>(salesByMonth);

            // Total for December of the previous year, matched by a yyyy-12 text prefix; the
            // aggregate returns one row, 0 when empty.
            sql = @"select isnull(SUM(isnull(sale_amt,0)),0) as sale_amt 
FROM t_da_branch_daysum WITH (NOLOCK)
where oper_date LIKE convert(varchar(4),DATEADD(YEAR,-1,GETDATE()),120) + '-12%'";
            List<decimal> salesOldMonth = _rep.Database.SqlQuery<decimal>(sql).ToList();
            // Dropping this year's December and appending January to November after last December
            // leaves position i holding the month before month i: last December, January and so on
            // up to November. RemoveAt(11) needs at least twelve rows from the first query, or it
            // throws ArgumentOutOfRangeException.
            salesByMonth.RemoveAt(11);
            salesOldMonth.AddRange(salesByMonth);
            for (var i = 0; i < salesOldMonth.Count; i++)
            {
                salesOldMonth[i] = Math.Round(salesOldMonth[i], 2, MidpointRounding.AwayFromZero);
            }
            dto.SaleAmtByOldMonth = salesOldMonth;

            List<decimal> salesChainRatio = new List<decimal>();
            // Month-over-month ratios for January to November, since salesByMonth now has eleven
            // entries: 12000 in February against 10000 in January gives 1.2. A zero previous month
            // is replaced by 1, so the ratio then equals the month's own total.
            for (var i = 0; i < salesByMonth.Count; i++)
            {
                salesChainRatio.Add(Math.Round(salesByMonth[i] / (salesOldMonth[i] == 0 ? 1 : salesOldMonth[i]), 2, MidpointRounding.AwayFromZero));
            }
            dto.SaleChainRatio = salesChainRatio;
        }        
        /// <summary>
        /// 查询热销品牌销售额
        /// </summary>
        /// <returns></returns>
        private List<decimal> GetSalableBrandAmt()
        {
            DateTime date = new DateTime(DateTime.Now.Year, System.DateTime.Now.Month, 1);
            // Top ten brand totals of month-to-date net POS sales, values only, from the first of
            // the month up to the database's current moment.
            string sql = string.Format(@"select top 10 isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) as value 
                                        from t_da_jxc_daysum d 
                                        left join t_bd_item_info i on i.item_no = d.item_no
                                        left join t_bd_item_brand b on i.item_brand = b.item_brand
                                        where b.item_brandname is not null and d.oper_date >= '{0}' and d.oper_date < GETDATE()
                                        group by b.item_brandname
                                        order by isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) desc", date.ToString("yyyy-MM-dd"));
            List<decimal> list = _rep.Database.SqlQuery<decimal>(sql).ToList();
            // An empty result is replaced by a single 0, so callers never receive an empty list.
            if (list.Count == 0)
            {
                list.Add(0M);
            }
            return list;
        }
        /// <summary>
        /// 查询热销品牌
        /// </summary>
        /// <returns></returns>
        private List<Entitys> GetSalableBrand()
        {
            DateTime date = new DateTime(DateTime.Now.Year, System.DateTime.Now.Month, 1);
            // Same ranking as GetSalableBrandAmt but returns names with values; items whose brand
            // has no name are excluded.
            string sql = string.Format(@"select top 10 b.item_brandname name,isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) as value 
                                        from t_da_jxc_daysum d with(nolock) 
                                        left join t_bd_item_info i on i.item_no = d.item_no
                                        left join t_bd_item_brand b on i.item_brand = b.item_brand
                                        where b.item_brandname is not null and d.oper_date >= '{0}' and d.oper_date < GETDATE()
                                        group by b.item_brandname
                                        order by isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) desc", date.ToString("yyyy-MM-dd"));
            List<Entitys> list = _rep.Database.SqlQuery<Entitys>(sql).ToList();
            // With no brand sales this month, up to five brands without a parent are listed at
            // 0.00, so the chart still has labels.
            if (list.Count == 0)
            {
                sql = @"select top 5 item_brandname name,0.00 value from t_bd_item_brand where isnull(brand_parent,'')='' ";
                list.AddRange(_rep.Database.SqlQuery<Entitys>(sql).ToList());
            }
            return list;
        }
        /// <summary>
        /// 热销品类销售额
        /// </summary>
        /// <returns></returns>
        private List<Entitys> GetSalableClassAmt()
        {
            DateTime date = new DateTime(DateTime.Now.Year, System.DateTime.Now.Month, 1);
            // Top five item categories by month-to-date net POS sales; items without a category
            // group under a null name, since no filter removes it.
            string sql = string.Format(@"select top 5 cls.item_clsname as name,isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) as value 
                                        from t_da_jxc_daysum d with(nolock) 
                                        left join t_bd_item_info i on i.item_no = d.item_no 
                                        left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno 
                                        where d.oper_date >= '{0}' and d.oper_date < GETDATE() 
                                        group by cls.item_clsname 
                                        order by isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) desc", date.ToString("yyyy-MM-dd"));
            List<Entitys> list = _rep.Database.SqlQuery<Entitys>(sql).ToList();
            // An empty result becomes one entry with an empty name and 0.
            if (list.Count == 0)
            {
                Entitys def = new Entitys
                {
                    name = "",
                    value = 0
                };
                list.Add(def);
            }
            return list;
        }
        /// <summary>
        /// 热销品类
        /// </summary>
        /// <returns></returns>
        private List<string> GetSalableClass()
        {
            DateTime date = new DateTime(DateTime.Now.Year, System.DateTime.Now.Month, 1);
            // Same FROM, WHERE, grouping and ordering as GetSalableClassAmt, returning names only;
            // an empty month gives an empty list here rather than one default entry.
            string sql = string.Format(@"select top 5 cls.item_clsname--,isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) as value 
                                        from t_da_jxc_daysum d with(nolock) 
                                        left join t_bd_item_info i on i.item_no = d.item_no 
                                        left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno 
                                        where d.oper_date >= '{0}' and d.oper_date < GETDATE() 
                                        group by cls.item_clsname 
                                        order by isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) desc", date.ToString("yyyy-MM-dd"));
            return _rep.Database.SqlQuery<string>(sql).ToList();
        }
        /// <summary>
        /// 查询上市区域销售额
        /// </summary>
        /// <returns></returns>
        private List<BranchAreaSaleDTO> GetBranchAreaSale()
        {
            DateTime date = new DateTime(DateTime.Now.Year, System.DateTime.Now.Month, 1);
            // Area totals of net POS sales from the first of the month up to, but not including,
            // tomorrow's date, so today's summary rows count. Branches map to areas by the first
            // two characters of branch_clsno. There is no ORDER BY, so rows come in whatever order
            // the database returns.
            string sql = string.Format(@"select ba.branch_clsname as name,isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) as value  
                           from  t_da_jxc_daysum d  with (nolock) 
                           left join t_bd_branch_info b on d.branch_no = b.branch_no 
                           left join t_bd_branch_area ba on LEFT(b.branch_clsno,2) = ba.branch_clsno 
                           where ba.branch_clsname is not null and d.oper_date >= '{0}' and d.oper_date < '{1}' 
                           group by ba.branch_clsname", date.ToString("yyyy-MM-dd"), DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
            List<BranchAreaSaleDTO> list = _rep.Database.SqlQuery<BranchAreaSaleDTO>(sql).ToList();
            // An empty result becomes one entry with an empty name and 0.
            if (list.Count == 0)
            {
                BranchAreaSaleDTO def = new BranchAreaSaleDTO
                {
                    name = "",
                    value = 0
                };
                list.Add(def);
            }
            return list;
        }
        /// <summary>
        /// 查询门店区域
        /// </summary>
        /// <returns></returns>
        private List<string> GetBranchArea()
        {
            // Every area name, unordered and without regard to which areas have sales, so
            // positions here do not match positions in GetBranchAreaSale's list.
            string sql = @"select branch_clsname from t_bd_branch_area with(nolock)";
            return _rep.Database.SqlQuery<string>(sql).ToList();
        }
        /// <summary>
        /// 查询库存总额
        /// </summary>
        /// <returns></returns>
        private decimal GetStockAmt()
        {
            try
            {
                decimal stockAmt = 0.000000M;
                // Total stock cost across all branches, with no date filter.
                string sql = @"select sum(cost_amt) from t_im_branch_stock with(nolock)";
                List<decimal> amt = _rep.Database.SqlQuery<decimal>(sql).ToList();
                // Only the first value is used; the aggregate yields a single row.
                if (amt.Count > 0 && amt != null)
                    stockAmt = Convert.ToDecimal(amt.First());
                return stockAmt;
            }
            catch (Exception)
            {
                // Any exception from the query or the conversion is swallowed and reported as 0.
                return 0.000000M;
            }
        }
        /// <summary>
        /// 当月按5天分段的销售额
        /// </summary>
        public MonthSaleDto GetMonthSaleList()
        {
            MonthSaleDto rtnDto = new MonthSaleDto();
            List<decimal> SaleAmount = new List<decimal>();
            DateTime dtNow = System.DateTime.Now;
            // Boundaries fall on the 1st, 6th, 11th, 16th, 21st and 26th; date7 is the first of
            // next month minus one day, which is the last day of this month.
            DateTime date1 = new DateTime(dtNow.Year, dtNow.Month, 1);//当月第一天
            DateTime date2 = date1.AddDays(5);//当月第六天
            DateTime date3 = date2.AddDays(5);//当月第十一天
            DateTime date4 = date3.AddDays(5);//当月第十六天
            DateTime date5 = date4.AddDays(5);//当月第二十一天
            DateTime date6 = date5.AddDays(5);//当月第二十六天
            DateTime date7 = date1.AddMonths(1).AddDays(-1);//当月最后一天

            string begDate1 = date1.ToString("yyyy-MM-dd");//当月第一天
            string begDate2 = date2.ToString("yyyy-MM-dd");//当月第六天
            string begDate3 = date3.ToString("yyyy-MM-dd");//当月第十一天
            string begDate4 = date4.ToString("yyyy-MM-dd");//当月第十六天
            string begDate5 = date5.ToString("yyyy-MM-dd");//当月第二十一天
            string begDate6 = date6.ToString("yyyy-MM-dd");//当月第二十六天
            string begDate7 = date7.ToString("yyyy-MM-dd");//当月最后一天

            try
            {
                ///当月第1天至第5天 sale_amt 当天销售额
                decimal selectedToday1 = 0M;
                // Each of the first five windows is half-open, from one boundary up to but
                // excluding the next, so the first covers days 1 to 5.
                string sql1 = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  \r\n" +
                              "						from  t_da_jxc_daysum with (nolock)  where   oper_date >= '" + begDate1 + "' and oper_date < '" + begDate2 + "'";
                // A window with no rows yields a null SUM, which leaves its bucket at 0.
                List<decimal?> oResult1 = _rep.Database.SqlQuery<decimal?>(sql1).ToList();
                if (oResult1 != null && oResult1.Count > 0)
                {
                    var sumCount = oResult1.First();
                    if (sumCount != null)
                    {
                        selectedToday1 = (decimal)sumCount;
                    }
                }
                SaleAmount.Add(selectedToday1);

                ///当月第6天至第10天
                decimal selectedToday2 = 0M;
                string sql2 = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  \r\n" +
                              "						from  t_da_jxc_daysum with (nolock)  where   oper_date >= '" + begDate2 + "' and oper_date < '" + begDate3 + "'";
                List<decimal?> oResult2 = _rep.Database.SqlQuery<decimal?>(sql2).ToList();
                if (oResult2 != null && oResult2.Count > 0)
                {
                    var sumCount = oResult2.First();
                    if (sumCount != null)
                    {
                        selectedToday2 = (decimal)sumCount;
                    }
                }
                SaleAmount.Add(selectedToday2);

                ///当月第11天至第15天
                decimal selectedToday3 = 0M;
                string sql3 = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  \r\n" +
                              "						from  t_da_jxc_daysum with (nolock) where   oper_date >= '" + begDate3 + "' and oper_date < '" + begDate4 + "'";
                List<decimal?> oResult3 = _rep.Database.SqlQuery<decimal?>(sql3).ToList();
                if (oResult3 != null && oResult3.Count > 0)
                {
                    var sumCount = oResult3.First();
                    if (sumCount != null)
                    {
                        selectedToday3 = (decimal)sumCount;
                    }
                }
                SaleAmount.Add(selectedToday3);

                ///当月第16天至第20天
                decimal selectedToday4 = 0M;
                string sql4 = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  \r\n" +
                              "						from  t_da_jxc_daysum with (nolock)  where   oper_date >= '" + begDate4 + "' and oper_date < '" + begDate5 + "'";
                List<decimal?> oResult4 = _rep.Database.SqlQuery<decimal?>(sql4).ToList();
                if (oResult4 != null && oResult4.Count > 0)
                {
                    var sumCount = oResult4.First();
                    if (sumCount != null)
                    {
                        selectedToday4 = (decimal)sumCount;
                    }
                }
                SaleAmount.Add(selectedToday4);

                ///当月第21天至第25天
                decimal selectedToday5 = 0M;
                string sql5 = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  \r\n" +
                              "						from  t_da_jxc_daysum with (nolock) where   oper_date >= '" + begDate5 + "' and oper_date < '" + begDate6 + "'";
                List<decimal?> oResult5 = _rep.Database.SqlQuery<decimal?>(sql5).ToList();
                if (oResult5 != null && oResult5.Count > 0)
                {
                    var sumCount = oResult5.First();
                    if (sumCount != null)
                    {
                        selectedToday5 = (decimal)sumCount;
                    }
                }
                SaleAmount.Add(selectedToday5);

                ///当月第26天至月末
                decimal selectedToday6 = 0M;
                // The last window closes with <= on the last day, so it covers day 26 through the
                // month's end.
                string sql6 = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  \r\n" +
                              "						from  t_da_jxc_daysum with (nolock) where   oper_date >= '" + begDate6 + "' and oper_date <= '" + begDate7 + "'";
                List<decimal?> oResult6 = _rep.Database.SqlQuery<decimal?>(sql6).ToList();
                if (oResult6 != null && oResult6.Count > 0)
                {
                    var sumCount = oResult6.First();
                    if (sumCount != null)
                    {
                        selectedToday6 = (decimal)sumCount;
                    }
                }
                SaleAmount.Add(selectedToday6);

                // SaleAmount always holds six buckets, in the same order as the six labels built
                // below.
                rtnDto.SaleAmount = new List<decimal>();
                rtnDto.SaleAmount.AddRange(SaleAmount);

                List<string> SaleTime = new List<string>();
                SaleTime.Add("1-5号");
                SaleTime.Add("6-10号");
                SaleTime.Add("11-15号");
                SaleTime.Add("16-20号");
                SaleTime.Add("21-25号");
                int[] monthArr = { 1, 3, 5, 7, 8, 10, 12 };
                // The last label follows the month length: February has 28 or 29 days depending on
                // the leap year, the months in monthArr have 31, and the rest have 30.
                if (dtNow.Month == 2 && !DateTime.IsLeapYear(dtNow.Year))
                {
                    SaleTime.Add("26-28号");
                }
                else if (dtNow.Month == 2 && DateTime.IsLeapYear(dtNow.Year))
                {
                    SaleTime.Add("26-29号");
                }
                else if (monthArr.ToList().Contains(dtNow.Month))
                {
                    SaleTime.Add("26-31号");
                }
                else
                {
                    SaleTime.Add("26-30号");
                }

                rtnDto.SaleTime = new List<string>();
                rtnDto.SaleTime.AddRange(SaleTime);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return rtnDto;
        }

        /// <summary>
        /// 会员成本（实际支付额）
        /// </summary>
        /// <returns></returns>
        public decimal GetMemberPayAmount()
        {
            decimal payAmountCount = 0M;
            // Today's member payments: both card_id and card_no set, pay_flag 1, a pay way other
            // than LEV, and sell way A. Amounts are multiplied by coin_rate unless it is exactly
            // 1, so 100 at rate 6.5 counts as 650. The window runs from the start of today to
            // 23:59:59, built from GETDATE() in style 120 and cut to the date part.
            string sql = "select ISNULL(SUM(case when coin_rate = 1.0000  then  pay_amount \r\n" +
                            "						else pay_amount * coin_rate end),0)  as value\r\n" +
                            "						from t_rm_payflow with (nolock)\r\n" +
                            "						where (card_id is not null and card_no is not null) and  pay_flag = '1'  and pay_way !='LEV'  and sell_way='A' \r\n" +
                            "						and oper_date >=  convert(varchar(11),GETDATE(),120)+' 00:00:00'  \r\n" +
                            "						and oper_date <= convert(varchar(11),GETDATE(),120)+' 23:59:59'\r\n                          ";
            try
            {
                List<decimal?> oResult = _rep.Database.SqlQuery<decimal?>(sql).ToList();
                // ISNULL in the query already turns an empty day into 0; the null check also
                // handles a null element.
                if (oResult != null && oResult.Count > 0)
                {
                    var sumCount = oResult.First();
                    if (sumCount != null)
                    {
                        payAmountCount = (decimal)sumCount;
                    }
                }
                return payAmountCount;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 统计同一日期(小时)分组客单(一个订单流水算一次客单)
        /// </summary>
        /// <returns></returns>
        public int GetSaleCount()
        {
            DateTime now = System.DateTime.Now;
            // Same midnight-to-midnight window and culture-formatted literals as GetNewAddVip.
            DateTime beginDate = DateTime.Parse(now.Date.ToString());
            DateTime endDate = beginDate.AddDays(1);
            int count = 0;
            // Counts payflow rows with pay_flag 1 and flow_id 1 in today's window; this count is
            // the divisor for the average ticket in GetDaymap and GetCustomerPrice.
            string sql = " select count(1)  from  t_rm_payflow  with (nolock) where oper_date >= '" + beginDate + "' and oper_date < '" + endDate + "' and pay_flag = '1' and flow_id='1' ";
            List<int?> result = _rep.Database.SqlQuery<int?>(sql).ToList();
            if (result != null && result.Count > 0)
            {
                var sumCount = result.First();
                count = sumCount == null ? 0 : (int)sumCount;
            }
            return count;
        }
        /// <summary>
        /// 获取分均价
        /// </summary>
        /// <returns></returns>
        public decimal GetCustomerPrice()
        {
            DateTime now = System.DateTime.Now;
            DateTime beginDate = DateTime.Parse(now.Date.ToString());
            DateTime endDate = beginDate.AddDays(1);
            decimal count = 0M;
            // Average sale per transaction, built from the same two queries GetDaymap uses.
            decimal saleAmt = GetSaleAmountCount();
            int customer = GetSaleCount();
            // With no transactions the sales total is returned undivided: 500 with zero
            // transactions gives 500, while 1200 over 40 gives 30.
            if (customer == 0)
            {
                count = saleAmt;
            }
            else
            {
                count = saleAmt / customer;
            }
            return count;
        }
        /// <summary>
        /// 取当月1号至今天的日均销售额
        /// </summary>
        /// <returns></returns>
        public string GetMonthDaySaleAmount()
        {
            DateTime nowDate = System.DateTime.Now.Date;
            // Subtracting today's day number minus one moves back to the first of the month, and
            // Date drops the time, so GetAllDays starts at midnight.
            DateTime dStart = System.DateTime.Now.AddDays(1 - Convert.ToDateTime(System.DateTime.Now).Day).Date;
            List<string> days = GetAllDays(dStart, nowDate);
            // Builds a bracketed list of quoted yyyy-MM-dd dates, one for each day from the first
            // of the month to today; on the third it holds three dates.
            string strDays = "";
            strDays += "(";
            foreach (string s in days)
            {
                strDays += "'" + s + "',";
            }
            // TrimEnd removes the comma left after the last date; days always has at least one
            // element because the start is never after today.
            strDays = strDays.TrimEnd(new char[] { ',' });
            strDays += ")";
            decimal saleAmt = 0M;
            // Sums net POS sales for those dates, limited to com_flag 0.
            string sql = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0))  from  t_da_jxc_daysum with (nolock)  where oper_date in " + strDays + " and com_flag= '0'  ";
            List<decimal?> result = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (result != null && result.Count > 0)
            {
                var sumCount = result.First();
                if (sumCount != null)
                {
                    saleAmt = (decimal)sumCount;
                }
            }
            // Averages over the elapsed days including today, converts through the decimal's text
            // into a float, and rounds with Math.Round's default half-to-even rule. N0 then adds
            // group separators: 37037 over three days is about 12345.67 and shows as 12,346 in a
            // culture that groups with commas.
            float d = float.Parse((saleAmt / days.Count).ToString());
            string rtnStr = Math.Round(d, 0).ToString("N0");
            return rtnStr;
        }
        /// <summary>
        /// 计算2个指定日期之间的所有日期
        /// </summary>
        /// <param name="dt1"></param>
        /// <param name="dt2"></param>
        /// <returns></returns>
        private List<string> GetAllDays(DateTime dt1, DateTime dt2)
        {
            List<string> allDays = new List<string>();
            DateTime dTime = default(DateTime);
            dTime = dt1;
            // Both ends are included when their times match, as here, where both are midnight; dt1
            // equal to dt2 gives one date, and dt1 after dt2 gives an empty list.
            while (dTime.CompareTo(dt2) <= 0)
            {
                allDays.Add(dTime.ToString("yyyy-MM-dd"));
                dTime = dTime.AddDays(1);
            }
            return allDays;
        }
        /// <summary>
        /// 分店销售统计
        /// </summary>
        /// <returns></returns>
        public List<StoreSaleDTO> GetStoreSaleList()
        {
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            List<StoreSaleDTO> listData = new List<StoreSaleDTO>();
            // Today's text is passed as a SqlParameter and compared with oper_date for equality.
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", today) };
            // The five branches with the highest net POS sales today; the left join keeps a branch
            // whose info row is missing, with a null StoreName.
            string storeSql = @"select b.branch_name as StoreName, a.sale_amt as Amount  from
						(
						select top 5  branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
						from t_da_jxc_daysum a with (nolock)
						where oper_date=@oper_date   
						group by branch_no
						order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
						) a 
						left join t_bd_branch_info b on a.branch_no=b.branch_no ";
            try
            {
                listData = _rep.Database.SqlQuery<StoreSaleDTO>(storeSql, prs).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listData;
        }
        /// <summary>
        /// 销售品牌统计
        /// </summary>
        /// <returns></returns>
        public List<BrandDto> GetTopSaleBrandList(int top = 3)
        {
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            List<BrandDto> listData = new List<BrandDto>();
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", today) };
            // Ranks brands by today's sale_amt from t_rm_daysum; items without a brand add up
            // under a null BrandName. ROW_NUMBER uses the same order as the outer ORDER BY, so No
            // runs 1, 2, 3 down the returned rows, and top fills TOP, defaulting to 3.
            string storeSql = string.Format(@"select top {0} ROW_NUMBER() OVER (ORDER BY SaleAmount desc) AS No,* from (select c.item_brandname as BrandName ,SUM(a.sale_amt) as SaleAmount
						from t_rm_daysum a with (nolock)
						left join t_bd_item_info b on a.item_no=b.item_no 
						left join t_bd_item_brand c on b.item_brand=c.item_brand where oper_date = @oper_date group by c.item_brandname
						) main order by main.SaleAmount desc
                          ", top);
            try
            {
                listData = _rep.Database.SqlQuery<BrandDto>(storeSql, prs).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listData;
        }
        /// <summary>
        /// 查询门店销售统计
        /// </summary>
        /// <param name="top"></param>
        /// <returns></returns>
        public BranchChartDto GetTopBranchSaleList(int top)
        {
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            List<BranchDto> listData = new List<BranchDto>();
            BranchChartDto rtnDto = new BranchChartDto();
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", today) };
            // The top n branches by net POS sales on rows dated on or after today's text from
            // GETDATE() in style 121; No numbers them 1 to n by amount.
            string storeSql = string.Format(@"select ROW_NUMBER() OVER (ORDER BY a.sale_amt desc) AS No,b.branch_name as BranchName, isnull(a.sale_amt,0) as SaleAmount  from
						(
						select top({0}) branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
						from t_da_jxc_daysum a with (nolock)
						where oper_date >= CONVERT(nvarchar(10),GETDATE(),121)
						group by branch_no
						order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
						) a 
						left join t_bd_branch_info b on a.branch_no=b.branch_no ", top);
            try
            {
                listData = _rep.Database.SqlQuery<BranchDto>(storeSql, prs).ToList();
                // Both arrays are sorted by No descending, which reverses the ranking so the best
                // branch comes last: with six branches, index 0 holds rank 6 and index 5 holds
                // rank 1. The shared key keeps names and amounts aligned.
                rtnDto.BranchName = listData.OrderByDescending(e => e.No).Select(e => e.BranchName).ToArray();
                rtnDto.SaleAmount = listData.OrderByDescending(e => e.No).Select(e => e.SaleAmount).ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return rtnDto;
        }

        /// <summary>
        /// 一天分段段销量
        /// </summary>
        /// <returns></returns>
        public TimeSaleDTO GetTimeSaleList()
        {
            TimeSaleDTO rtn = new TimeSaleDTO();
            // Distinct transactions per hour for sell ways A, B and C: yesterday's rows are tagged
            // aDay -1 and today's are tagged 1. aHour is the hour plus one, so sales from 00:00 to
            // 00:59 have aHour 1 and sales in hour 23 have aHour 24.
            string sql = @"select aDay=-1, aHour = DATEPART(hh,oper_date)+1,aCount = count(distinct flow_no)
                        from   t_rm_saleflow
                        where  
                        sell_way in ('A','B','C') 
                        and (oper_date BETWEEN @ytbeginDate and @ytendDate ) 
                        {0}
                        group by DATEPART(hh,oper_date)
                        union all
                        select aDay=1, aHour = DATEPART(hh,oper_date)+1,count = count(distinct flow_no) 
                        from   t_rm_saleflow
                        where  
                        sell_way in ('A','B','C') 
                        and (oper_date BETWEEN @tdbeginDate and @tdendDate ) 
                        {0}
                        group by DATEPART(hh,oper_date)";
            // Each day window runs from 00:00:00 to 23:59:59 and is passed as a typed
            // SqlParameter.
            DateTime ytBeginDuration = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00"));
            DateTime ytEndDuration = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59"));
            DateTime tdBeginDuration = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
            DateTime tdEndDuration = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));

            // Both {0} slots are filled with a condition that is always true, so the same template
            // could take a further filter.
            sql = string.Format(sql, " and 1=1 ");           
            List<SqlParameter> lstSql = new List<SqlParameter>
                {
                    new SqlParameter("@ytbeginDate", ytBeginDuration),
                    new SqlParameter("@ytendDate", ytEndDuration),
                    new SqlParameter("@tdbeginDate", tdBeginDuration),
                    new SqlParameter("@tdendDate", tdEndDuration)
                    
                };
            var dbQuery = _rep.Database.SqlQuery<ChartTimeSaleRptDTO>(sql, lstSql.ToArray());
            var hours = dbQuery.ToList();
            var ytHours = hours.Where(t => t.aDay == -1).ToList();//昨天时间分段
            var tdHours = hours.Where(t => t.aDay == 1).ToList();//今天时间分段
            if (ytHours.Count > 0)//昨天数据
            {
                // Array slot i gets the count for aHour i. Slot 0 is not written here, and hours
                // whose aHour reaches the array length are not copied. Hours with no sales keep
                // the DTO's initial values.
                for (var i = 1; i < rtn.YesterdaySale.Length; i++)
                {
                    var yt = ytHours.FirstOrDefault(t => t.aHour == i);
                    if (yt != null)
                    {
                        rtn.YesterdaySale[i] = yt.aCount;
                    }
                }
            }
            if (tdHours.Count > 0)//今天数据
            {
                for (var i = 1; i < rtn.TodaySale.Length; i++)
                {
                    var td = tdHours.FirstOrDefault(t => t.aHour == i);
                    if (td != null)
                    {
                        rtn.TodaySale[i] = td.aCount;
                    }
                }
            }
            return rtn;
        }
        /// <summary>
        /// 热销商品统计
        /// </summary>
        /// <returns></returns>
        public List<ItemDto> GetTopItemList(int top)
        {
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            List<ItemDto> listData = new List<ItemDto>();
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", today) };
            // The top n items by today's sale_amt, named through a left join, so an unknown item
            // number keeps a null ItemName; No follows the amount order.
            string storeSql = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.item_name as ItemName, a.SaleAmount from
						(
							select top {0} item_no, SUM(a.sale_amt) as SaleAmount
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date  
							group by item_no
							order by SaleAmount desc  
						) a left join t_bd_item_info b on b.item_no = a.item_no  
                          ", top);
            try
            {
                listData = _rep.Database.SqlQuery<ItemDto>(storeSql, prs).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listData;
        }

        /// <summary>
        /// 营业员销售额统计
        /// </summary>
        /// <returns></returns>
        public List<SalesManDto> GetTopSalesManList(int top)
        {
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            List<SalesManDto> listData = new List<SalesManDto>();
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", today) };
            var sb = new StringBuilder();
            sb.Append(@"select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.sale_name as SalesManName,a.SaleAmount");
            // Only pos_amt is summed here, so returns are not subtracted. top picks the
            // salespeople with the highest sums, and the row number ranks them.
            sb.Append(string.Format(" from(select top({0}) sale_id,sum(pos_amt) as SaleAmount from t_da_saleman_daysum", top));
            // oper_date is compared with today's date text from GETDATE(), so rows dated today or
            // later are included.
            sb.Append(" where 1=1  AND oper_date >= CONVERT(nvarchar(10),GETDATE(),121) group by sale_id order by sum(pos_amt) desc");
            // Names come from a left join, so a sale_id missing from t_rm_saleman gives a null
            // SalesManName.
            sb.Append(")a left join t_rm_saleman b on b.sale_id = a.sale_id");
            string storeSql = sb.ToString();
            try
            {
                listData = _rep.Database.SqlQuery<SalesManDto>(storeSql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listData;
        }

        /// <summary>
        /// 分店销售统计
        /// </summary>
        /// <returns></returns>
        public List<StoreSaleDTO> GetStoreSaleList(int top)
        {
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            List<StoreSaleDTO> listData = new List<StoreSaleDTO>();
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", today) };
            // Same query text as the parameterless overload, with TOP 5 written into it.
            string storeSql = @"select b.branch_name as StoreName, a.sale_amt as Amount  from
						(
						select top 5  branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
						from t_da_jxc_daysum a with (nolock)
						where oper_date=@oper_date   
						group by branch_no
						order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
						) a 
						left join t_bd_branch_info b on a.branch_no=b.branch_no ";
            try
            {
                listData = _rep.Database.SqlQuery<StoreSaleDTO>(storeSql, prs).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listData;
        }

        //------------------------------------------------------------门店任务
        /// <summary>
        ///　门店任务完成排名 
        /// </summary>
        /// <returns></returns>
        public List<StoreAssessmentDTO> GetStoreAssessmentList()
        {
            string nowMonth = System.DateTime.Now.ToString("yyyy-MM");
            List<StoreAssessmentDTO> listData = new List<StoreAssessmentDTO>();
            // @oper_date holds yyyy-MM and is used with LIKE; it contains no wildcard, so it
            // matches that month's year_month exactly.
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", nowMonth) };
            // For each branch, the month's achieved amount is so_amt plus pos_amt from
            // t_da_jxc_month, matched by turning yyyy-MM into yyyyMM with left 4 plus right 2.
            // Completion is achieved over target times 100 at two decimals, or 0.00 when the
            // target is 0: 42000 against 50000 gives 84.00. Only the three highest completions are
            // returned.
            string sql = @"select top 3 a.codeName as StoreName,
						 case when a.targetamt=0 then '0.00' 
						 else CONVERT(decimal(16,2),a.monthamt/a.targetamt*100)  end as Completion
						 from 
						 (
							select a.year_month,a.code_id,b.branch_name as codeName,a.sale_amt as targetamt,
							isnull(
							(	
								Select sum(so_amt + pos_amt ) 
								from t_da_jxc_month 
								where oper_date = (left(a.year_month,4)+right(a.year_month,2)) and branch_no = b.branch_no
							),0.00) as monthamt 
							 ,a.profit_amt as targetprofit_amt,
							isnull(
							(	
								Select sum( avg_profit_amt ) 
								from t_da_jxc_month 
								where oper_date = (left(a.year_month,4)+right(a.year_month,2)) and branch_no = b.branch_no
							),0.00) as profit_amt 
							from t_da_sale_target a
							inner join t_bd_branch_info b on a.code_id=b.branch_no
							where a.time_type='0' and a.plan_type='0' and a.year_month like @oper_date
						 )a order by Completion desc";
            try
            {
                listData = _rep.Database.SqlQuery<StoreAssessmentDTO>(sql, prs).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listData;
        }


        /// <summary>
        ///　业务员完成任务排名
        /// </summary>
        /// <returns></returns>
        public List<SalemanAssessmentDTO> GetSalemanAssessmentList()
        {
            string nowMonth = System.DateTime.Now.ToString("yyyy-MM");
            List<SalemanAssessmentDTO> listData = new List<SalemanAssessmentDTO>();
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", nowMonth) };
            // Targets with plan_type 4 are keyed to operator ids. Achieved is summed from
            // t_im_flow where the operator is order_man, for codes SO and RI within the month:
            // db_no + subtracts sheet_amt and - adds it. Completion is a ratio, not a percentage:
            // 15000 against 20000 gives 0.75, and a zero or missing target gives 1. Only the three
            // highest are returned.
            string sql = @"SELECT top 3  b.oper_name AS Name,c.branch_name ,case when ISNULL(sale_amt,0) = 0  then 1 else
						ISNULL(( SELECT    SUM(CASE db_no WHEN '+' THEN -sheet_amt   --出库(销售)
						WHEN '-' THEN sheet_amt    --入库（退货）
								END)
						FROM      dbo.t_im_flow
						where 1=1  AND a.code_id = order_man AND trans_no in('SO','RI') 
                                    AND a.year_month = CONVERT(VARCHAR(7),oper_date,120) 
                                    AND  CONVERT(VARCHAR(7),oper_date,120)=@oper_date
                                    ),0)/ISNULL(sale_amt,1) end AS Completion
                                FROM    t_da_sale_target as a,
                                        t_sys_operator as b 
					LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
						where 1=1  And a.time_type='0'  AND b.oper_id=a.code_id AND a.plan_type='4' AND a.year_month=@oper_date order by Completion desc ";
            try
            {
                listData = _rep.Database.SqlQuery<SalemanAssessmentDTO>(sql, prs).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listData;
        }
        /// <summary>
        ///　营业员完成任务排名(Top3)
        /// </summary>
        /// <returns></returns>
        public List<SalesClerkAssessmentDTO> GetSalesClerkAssessmentList()
        {
            string nowMonth = System.DateTime.Now.ToString("yyyy-MM");
            List<SalesClerkAssessmentDTO> listData = new List<SalesClerkAssessmentDTO>();
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", nowMonth) };
            var sql = new StringBuilder();
            sql.Append(" SELECT top 3 b.sale_name AS Name,c.branch_name , ");
            // Completion is achieved over target as a ratio; a zero target gives 1, and a
            // salesperson with no sales rows gives 0.
            sql.Append(" case when ISNULL(sale_amt,0)= 0 then 1 else ISNULL(im_flow.im_amt,0)/ISNULL(sale_amt,1) end AS Completion");
            sql.Append(" FROM    t_da_sale_target as a join t_rm_saleman as b on b.sale_id=a.code_id ");
            // Totals each salesperson's net POS sales for the current month; left(oper_date,7)
            // yields yyyy-MM, so it can match year_month.
            sql.Append(" LEFT JOIN (select sale_id,left(oper_date,7) oper_date,sum(pos_amt - pos_ret_amt ) im_amt, ");
            sql.Append(" sum( pos_amt - pos_ret_amt - (pos_qty - pos_ret_qty + pos_send_qty) * cost_price ) im_profit_amt ");
            sql.Append(" from t_da_saleman_daysum where 1=1  AND  oper_date like '" + nowMonth + "%' group by sale_id,left(oper_date,7) ");
            sql.Append(" ) im_flow ON im_flow.sale_id= a.code_id and im_flow.oper_date = a.year_month ");
            sql.Append(" LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c  ");
            // Targets with plan_type 3 belong to salespeople and are matched to the current month
            // through the concatenated yyyy-MM text; the three highest completions come back.
            sql.Append(" ON b.branch_no=c.branch_no where 1=1  And a.time_type='0'  AND a.plan_type='3' AND a.year_month='" + nowMonth + "' order by Completion desc ");

            string storeSql = sql.ToString();
            try
            {
                listData = _rep.Database.SqlQuery<SalesClerkAssessmentDTO>(storeSql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listData;
        }
        /// <summary>
        /// 销量商品统计
        /// </summary>  
        /// <returns></returns>
        public List<SaleGoodsDTO> GetSaleGoodsList()
        {
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            List<SaleGoodsDTO> listData = new List<SaleGoodsDTO>();
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", today) };
            // The five items with the highest quantity sold today; a missing item record gives a
            // null name, and unit_no then defaults to an empty string.
            string sql = @"
						select b.item_name as ItemName, a.salecount as SaleCount , isnull(b.unit_no,'') as unit_no from
						(
							select top 5 item_no, SUM(a.sale_qty) as salecount
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date  
							group by item_no
							order by SUM(a.sale_qty) desc
						) a left join t_bd_item_info b on b.item_no = a.item_no  
                          ";
            try
            {
                listData = _rep.Database.SqlQuery<SaleGoodsDTO>(sql, prs).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listData;
        }
        /// <summary>
        /// 销售品牌统计
        /// </summary>
        /// <returns></returns>
        public List<SaleBrandDTO> GetSaleBrandList()
        {
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            List<SaleBrandDTO> listData = new List<SaleBrandDTO>();
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", today) };
            // The three brands with the highest quantity sold today from t_rm_daysum; items
            // without a brand share a row with a null BrandName.
            string sql = @"select top 3 * from (select c.item_brandname as BrandName ,SUM(a.sale_qty) as SaleCount
						from t_rm_daysum a with (nolock)
						left join t_bd_item_info b on a.item_no=b.item_no 
						left join t_bd_item_brand c on b.item_brand=c.item_brand where oper_date=@oper_date   group by c.item_brandname
						) main order by main.SaleCount desc
                          ";
            try
            {
                listData = _rep.Database.SqlQuery<SaleBrandDTO>(sql, prs).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listData;
        }

        //------------------饼图------------------


        /// <summary>
        /// 分店任务平均完成率
        /// </summary>
        /// <returns></returns>
        public string GetStoreAssessmentCompletion()
        {
            StoreAsmentDTO asment = new StoreAsmentDTO();
            asment.Completion = "0";
            string nowMonth = System.DateTime.Now.ToString("yyyy-MM");
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", nowMonth) };
            // Overall completion across branch targets for the month: total achieved over total
            // target times 100, converted to decimal(16,0), which rounds to a whole number, then
            // to text. 87654 against 100000 gives 88. With no targets, or a zero target total, the
            // text 100.00 is returned.
            string sql = @"select 
						 case when ISNULL(SUM(a.targetamt),0)=0 then '100.00' 
						 else ISNULL(CONVERT(varchar(10),CONVERT(decimal(16,0),SUM(a.monthamt)/SUM(a.targetamt)*100)),'100.00')   
						 end as Completion
						 from 
						 (
							 select a.year_month,a.code_id,b.branch_name as codeName,a.sale_amt as targetamt,
							 isnull(
							 (	
								 Select sum(so_amt + pos_amt ) 
								 from t_da_jxc_month 
								 where oper_date = (left(a.year_month,4)+right(a.year_month,2)) and branch_no = b.branch_no
							 ),0.00) as monthamt 
							 ,a.profit_amt as targetprofit_amt,
							 isnull(
							 (	
								 Select sum( avg_profit_amt ) 
								 from t_da_jxc_month 
								 where oper_date = (left(a.year_month,4)+right(a.year_month,2)) and branch_no = b.branch_no
							 ),0.00) as profit_amt 
							 from t_da_sale_target a
							 inner join t_bd_branch_info b on a.code_id=b.branch_no
							 where a.time_type='0' and a.plan_type='0' and a.year_month like @oper_date    
						 )a";
            try
            {
                // The aggregate has no GROUP BY, so one row comes back.
                asment = _rep.Database.SqlQuery<StoreAsmentDTO>(sql, prs).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            if (asment.Completion != null)
            {
                return asment.Completion;
            }
            return "0.00";
        }

        /// <summary>
        /// 业务员任务平均完成率
        /// </summary>
        /// <returns></returns>
        public string GetSalemanAssessmentCompletion()
        {
            StoreAsmentsDTO asment = new StoreAsmentsDTO();
            string nowMonth = System.DateTime.Now.ToString("yyyy-MM");
            asment.Completion = 0;
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", nowMonth) };
            // Ratio of total achieved to total target over operator targets (plan_type 4) this
            // month. With no target rows the sums are NULL, so the ratio is NULL and ISNULL yields
            // 1; a zero ratio stays 0. If the targets add up to exactly 0, the division raises a
            // database error that reaches the caller.
            string sql = @"select  case when SUM(main.yearamt)/SUM(main.sale_amt) = 0  then 0 
								else ISNULL(SUM(main.yearamt)/SUM(main.sale_amt),1) end
								as Completion from ( SELECT 
				 ISNULL(( SELECT    SUM(CASE db_no
								  WHEN '+' THEN -sheet_amt   --出库(销售)
								  WHEN '-' THEN sheet_amt    --入库（退货）
								END)
				  FROM      dbo.t_im_flow
				  where 1=1  AND a.code_id = order_man AND trans_no in('SO','RI') 
				  AND a.year_month = CONVERT(VARCHAR(7),oper_date,120) AND  CONVERT(VARCHAR(7),oper_date,120)= @oper_date
				),0) as yearamt,
				ISNULL(a.sale_amt,1) as sale_amt
 
				FROM    t_da_sale_target as a,
						t_sys_operator as b 
				 where 1=1  And a.time_type='0'  
				 AND b.oper_id=a.code_id 
				 AND a.plan_type='4' AND a.year_month= @oper_date ) main ";
            try
            {
                asment = _rep.Database.SqlQuery<StoreAsmentsDTO>(sql, prs).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            if (asment.Completion != 0)
            {
                // Math.Round(decimal, 2) rounds halves to even, so 0.125 becomes 0.12 and 0.8567
                // becomes 0.86; a result of 0 comes back as the text 0.00.
                decimal icompletion = Math.Round(asment.Completion, 2);
                return icompletion.ToString();
            }
            return "0.00";
        }

        /// <summary>
        /// 营业员任务平均完成率
        /// </summary>
        /// <returns></returns>
        public string GetSalesClerkAssessmentCompletion()
        {
            StoreAsmentsDTO asment = new StoreAsmentsDTO();
            string nowMonth = System.DateTime.Now.ToString("yyyy-MM");
            asment.Completion = 0;
            SqlParameter[] prs = new SqlParameter[] { new SqlParameter("@oper_date", nowMonth) };
            var sql = new StringBuilder();
            // Total net POS sales achieved over the total of salesperson targets (plan_type 3)
            // this month, as a ratio; a zero or missing target total gives 1.
            sql.Append(" SELECT  case when ISNULL(SUM(sale_amt),0)= 0 then 1 else ISNULL(SUM(im_flow.im_amt),0)/ISNULL(SUM(sale_amt),1) end AS Completion ");
            sql.Append(" FROM    t_da_sale_target as a join t_rm_saleman as b on b.sale_id=a.code_id LEFT JOIN ( ");
            sql.Append(" select sale_id,left(oper_date,7) oper_date,sum(pos_amt - pos_ret_amt ) im_amt ");
            sql.Append(" ,sum( pos_amt - pos_ret_amt - (pos_qty - pos_ret_qty + pos_send_qty) * cost_price ) im_profit_amt ");
            sql.Append(" from t_da_saleman_daysum where 1=1  AND  oper_date like '" + nowMonth + "%'  ");
            sql.Append(" group by sale_id,left(oper_date,7)) im_flow ON im_flow.sale_id= a.code_id and im_flow.oper_date = a.year_month ");
            sql.Append("  LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c  ");
            sql.Append("  ON b.branch_no=c.branch_no where 1=1  And a.time_type='0'  AND a.plan_type='3' AND a.year_month='" + nowMonth + "'  ");

            string storeSql = sql.ToString();
            try
            {
                asment = _rep.Database.SqlQuery<StoreAsmentsDTO>(storeSql).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            if (asment.Completion != 0)
            {
                // Rounded to two decimals with half-to-even rounding before being turned into
                // text; a result of 0 gives 0.00.
                decimal icompletion = Math.Round(asment.Completion, 2);
                return icompletion.ToString();
            }
            return "0.00";
        }


        #region 销售折线图

        /// <summary>
        /// 本月每天销售额
        /// </summary>
        /// <returns></returns>
        public List<MonthDaySaleDTO> GetMonthDaySale()
        {
            List<MonthDaySaleDTO> list = new List<MonthDaySaleDTO>();

            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            // A table variable gets one zero row for each day of the month. @days is found by
            // adding one month to today and subtracting today's day number, which on the 10th of a
            // 30-day month lands on the 30th. Daily sale_money for sell way A, from the first of
            // the month to the end of today, is left joined, so days without sales, including days
            // still ahead, show 0.
            string sql = @" --声明空白销售流水数据
						DECLARE @tbnull TABLE([daytime] int,[saleAmtOther] numeric(18, 4))
						--递增变量
						DECLARE @day INT
						SET @day=0
						--当月天数
						DECLARE @days INT
						SELECT @days= day(dateadd(mm,1,getdate())-day(getdate()))

						--循环插入空白数据
						WHILE (@day<@days)
						BEGIN
						SET @day=@day+1
						INSERT INTO @tbnull
								(daytime, [saleAmtOther] )
						VALUES  (@day,0)
						END;

						SELECT d.daytime,SUM(isnull(saleAmt,d.saleAmtOther)) as saleAmt FROM @tbnull d left join
						(SELECT datepart(DD,oper_Date) as daytime,
						SUM(sale_money) AS saleAmt FROM t_rm_saleflow with (nolock)
						WHERE sell_way='A' and oper_date >=convert(varchar(8),GETDATE(),120)+'01 00:00:00'  
						and oper_date<= convert(varchar(11),GETDATE(),120)+' 23:59:59'
						GROUP BY datepart(DAY,oper_Date)) m on (m.daytime=d.daytime) GROUP BY d.daytime
                          ";
            try
            {
                // Rows come back grouped by day number, one per day of the month.
                list = _rep.Database.SqlQuery<MonthDaySaleDTO>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 当天销售按小时统计
        /// </summary>
        /// <returns></returns>
        public List<DaySaleDTO> GetDaySale()
        {
            List<DaySaleDTO> list = new List<DaySaleDTO>();

            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            // Same zero-filling approach per hour, with rows for hours 1 to 23; sales stamped in
            // hour 0 have no row to join to and do not appear. The inner query groups by the full
            // oper_date, and the outer SUM adds those groups per hour.
            string sql = @"--声明空白销售流水数据
						DECLARE @tbnulls TABLE([daytime] int,[saleAmtOther] numeric(18, 4))
						--递增变量
						DECLARE @day INT
						SET @day=0
						--当天小时
						DECLARE @days INT
						SELECT @days= 23

						--循环插入空白数据
						WHILE (@day<@days)
						BEGIN
						SET @day=@day+1
						INSERT INTO @tbnulls
								(daytime, [saleAmtOther] )
						VALUES  (@day,0)
						END;

						SELECT d.daytime,SUM(isnull(saleAmt,d.saleAmtOther)) as saleAmt FROM @tbnulls d left join
						(SELECT DatePart(hour,Convert(datetime,oper_date,120)) daytime,
						SUM(sale_money) AS saleAmt FROM t_rm_saleflow with (nolock)
						where sell_way='A'and oper_date >=  convert(varchar(11),GETDATE(),120)+' 00:00:00'  
						 and oper_date <= convert(varchar(11),GETDATE(),120)+' 23:59:59'
						GROUP BY oper_date) m on (m.daytime=d.daytime) GROUP BY d.daytime
                          ";
            try
            {
                list = _rep.Database.SqlQuery<DaySaleDTO>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        #endregion
        #region 柱状图

        /// <summary>
        /// 当天支付方式统计
        /// </summary>
        /// <returns></returns>
        public List<DayPayWayDTO> GetDayPayWay()
        {
            List<DayPayWayDTO> list = new List<DayPayWayDTO>();

            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            // Maps payment names to 微信, 支付宝, 储值卡, 现金 or 其他 and regroups, so every unmatched
            // payment name merges into one 其他 row. Amounts use coin_rate unless it is exactly 1.
            // The WHERE tests on b make the left join act as an inner join, so payments without a
            // payment record are left out. Rows come largest first.
            string sql = @"select main.name,SUM(main.value) as value from (
						select (CASE b.pay_name WHEN '线下微支付' then '微信'
						WHEN '支付宝'     THEN '支付宝'
						WHEN '储值卡'     THEN '储值卡'
						WHEN '人民币现金' THEN '现金' ELSE '其他' END)
						 as name,
						SUM(case when a.coin_rate = 1.0000  then  a.pay_amount 
							else a.pay_amount * a.coin_rate end) as value from t_rm_payflow a with (nolock)
						left join t_bd_payment_info b on a.pay_way=b.pay_way
						where  a.pay_flag = '1'   AND (b.acc_flag!=1 or b.acc_flag is null) 
						and b.pay_flag=0 
						and sell_way='A' 
						and oper_date >=  convert(varchar(11),GETDATE(),120)+' 00:00:00'  
						and oper_date <= convert(varchar(11),GETDATE(),120)+' 23:59:59'  
						group by b.pay_name
						) main 
						group by main.name
						order by value desc
                          ";
            try
            {
                list = _rep.Database.SqlQuery<DayPayWayDTO>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// 会员非会员流水统计（针对当天）
        /// </summary>
        /// <returns></returns>
        public List<DayCustomerSaleDTO> GetDayCustomerSale()
        {
            List<DayCustomerSaleDTO> list = new List<DayCustomerSaleDTO>();

            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            // Two rows for today's converted payment amounts: non-member where card_id or card_no
            // is null, and member where both are set, so each qualifying payment falls into
            // exactly one. The name column differs, so UNION keeps both rows even when their
            // values are equal.
            string sql = @"select ISNULL(SUM(case when coin_rate = 1.0000  then  pay_amount 
						else pay_amount * coin_rate end),0) as value,'非会员' as name 
						from t_rm_payflow with (nolock)
						where (card_id is null or card_no is null) and  pay_flag = '1' and pay_way !='LEV' and sell_way='A' 
						and oper_date >=  convert(varchar(11),GETDATE(),120)+' 00:00:00'  
						and oper_date <= convert(varchar(11),GETDATE(),120)+' 23:59:59'
						union
						select ISNULL(SUM(case when coin_rate = 1.0000  then  pay_amount 
						else pay_amount * coin_rate end),0)  as value,'会员'as name 
						from t_rm_payflow with (nolock)
						where (card_id is not null and card_no is not null) and  pay_flag = '1'  and pay_way !='LEV'  and sell_way='A' 
						and oper_date >=  convert(varchar(11),GETDATE(),120)+' 00:00:00'  
						and oper_date <= convert(varchar(11),GETDATE(),120)+' 23:59:59'


                          ";
            try
            {
                list = _rep.Database.SqlQuery<DayCustomerSaleDTO>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 查询今日销售
        /// </summary>
        /// <returns></returns>
        public decimal GetTodaySaleAmt()
        {
            decimal todaySaleAmt = 0M;
            string today = System.DateTime.Now.Date.ToString("yyyy-MM-dd");
            // Like GetSaleAmountCount but limited to com_flag 0, the filter GetMonthDaySaleAmount
            // and the two comparison methods below also use.
            string sql = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  from  t_da_jxc_daysum with (nolock)  where oper_date = '" + today + "' and com_flag= '0' ";
            List<decimal?> result = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (result != null && result.Count > 0)
            {
                var sumCount = result.First();
                if (sumCount != null)
                {
                    todaySaleAmt = (decimal)sumCount;
                }
            }
            return todaySaleAmt;
        }

        /// <summary>
        /// 查询本月销售额环比
        /// </summary>
        /// <returns></returns>
        public decimal GetMonthSaleAmountCount()
        {
            decimal saleAmtCount = 0M;
            decimal todaySaleAmt = GetTodaySaleAmt();//取当天销售
            decimal monthSaleAmt = 0M;
            // AddMonths keeps the day number where it can and clamps to the shorter month, so day
            // 31 is compared with day 30 of a 30-day previous month.
            DateTime beforeMonth = System.DateTime.Now.AddMonths(-1);
            string lastMonth = beforeMonth.Date.ToString("yyyy-MM-dd");
            string sql = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  from  t_da_jxc_daysum with (nolock)  where oper_date = '" + lastMonth + "' and com_flag= '0' ";
            List<decimal?> result = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (result != null && result.Count > 0)
            {
                var sumCount = result.First();
                if (sumCount != null)
                {
                    monthSaleAmt = (decimal)sumCount;
                }
            }
            // The result is the percentage change of today against the same day last month.
            decimal balance = todaySaleAmt - monthSaleAmt;
            // When the comparison day had no sales the difference itself becomes the base, giving
            // 100 whenever today is not 0; when both are 0 the base is 1 and the result 0.
            if (monthSaleAmt == 0)
            {
                if (balance != 0)
                {
                    monthSaleAmt = balance;
                }
                else
                {
                    monthSaleAmt = 1;
                }

            }
            // The sign is applied after dividing the absolute difference: 12000 against 10000
            // gives 0.2 and then 20, while 8000 against 10000 gives -20. The ratio is rounded to
            // four decimals before the multiplication by 100, so 0.123456 ends as 12.35.
            if (balance < 0)
            {
                balance = Math.Abs(balance);//返回绝对值
                decimal s = balance / monthSaleAmt;//取本月环比
                saleAmtCount = -Math.Round(Math.Round(decimal.Parse(s.ToString()), 4) * 100, 4);

            }
            else
            {
                saleAmtCount = Math.Round(Math.Round(decimal.Parse((balance / monthSaleAmt).ToString()), 4) * 100, 4);
            }
            return saleAmtCount;
        }
        /// <summary>
        /// 查询昨天销售额环比
        /// </summary>
        /// <returns></returns>
        public decimal GetDaySaleAmountCount()
        {
            decimal saleAmtCount = 0M;
            decimal todaySaleAmt = GetTodaySaleAmt();//取当天销售
            decimal daySaleAmt = 0M;
            // Same calculation as GetMonthSaleAmountCount, with yesterday as the base.
            DateTime beforeDay = System.DateTime.Now.AddDays(-1);
            string lastDay = beforeDay.Date.ToString("yyyy-MM-dd");
            string sql = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  from  t_da_jxc_daysum with (nolock) where oper_date = '" + lastDay + "' and com_flag= '0' ";
            List<decimal?> result = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (result != null && result.Count > 0)
            {
                var sumCount = result.First();
                if (sumCount != null)
                {
                    daySaleAmt = (decimal)sumCount;
                }
            }
            decimal balance = todaySaleAmt - daySaleAmt;
            // As above, a zero base becomes the difference itself, or 1 when today is also 0.
            if (daySaleAmt == 0)
            {
                if (balance != 0)
                {
                    daySaleAmt = balance;
                }
                else
                {
                    daySaleAmt = 1;
                }            
            }
            if (balance < 0)
            {
                balance = Math.Abs(balance);//返回绝对值
                decimal s = balance / daySaleAmt;
                saleAmtCount = -Math.Round(Math.Round(decimal.Parse(s.ToString()), 4) * 100, 4);

            }
            else {
                saleAmtCount = Math.Round(Math.Round(decimal.Parse((balance / daySaleAmt).ToString()), 4) * 100, 4);
            }

            return saleAmtCount;
        }


        #endregion

    }

}
