/*
 * Plain data carriers with no behaviour of their own, holding the figures for a large-screen
 * dashboard: a top-level summary object, three further summary sets, and the small row, series and
 * chart types nested inside them. Many sets hold a list of labels beside one or more lists of bare
 * values. These only line up when whoever fills them adds entries in the same order and count.
 * Money and rates are Decimal, counts are int, and rank numbers are Int64.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ISHOP4.BLL;
using System.Web;
using Evmetor.Payments;
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ISHOP4.MODEL;
using Newtonsoft.Json;
namespace EVMETOR.ESHOP5.Application
{
    /*该对象为大屏首页数据集合对象*/
    public class DayDataDTO
    {
        //客流量
        public int CustomerCount { get; set; }
        //客单价
        public Decimal CustomerAmount { get; set; }
        //销售额
        public Decimal SaleAmount { get; set; }
        public Decimal CostAmount { get; set; }
        //储值消费金额
        public Decimal MemberPayAmount { get; set; }
        //新增会员数
        public int NewMemberAmount { get; set; }
        //库存预警数
        public int StockErrorCount { get; set; }
        //库存数量
        public Decimal StockAmt { get; set; }

        /// <summary>
        /// None of this class's list or object properties has an initializer, so each is null until
        /// assigned, and a reader must check before iterating or dereferencing.
        /// </summary>
        public List<BrandDto> TopBrand { get; set; }

        public List<SalesManDto> TopSalesMan { get; set; }
        public List<ItemDto> TopItem { get; set; }
        /// <summary>
        /// Unlike the ranked row lists above, branch data for the chart goes in BranchChartDto,
        /// which holds two arrays paired by index.
        /// </summary>
        public BranchChartDto TopBranch { get; set; }
        /// <summary>
        /// A new TimeSaleDTO already has its two arrays, but this property itself is still null
        /// until a TimeSaleDTO is assigned.
        /// </summary>
        public TimeSaleDTO TimeSale { get; set; }
        public MonthSaleDto MonthSale { get; set; }
        public AreaSaleDto AreaSale { get; set; }
        /// <summary>
        /// Both flags default to false when not set.
        /// </summary>
        public bool IsLogin { get; set; }
        public bool IsAuthorize { get; set; }
        public string LogoImgPath { get; set; }
        public string LogoName { get; set; }
    }
    /*该对象为大屏未完成门店及门店完成率对象*/
    public class BranchComplateRateDTO
    {
        public Decimal MonthRate { get; set; }
        public Decimal DayRate { get; set; }
    }
    /*该对象为大屏首页数据1集合对象*/
    public class DayData1DTO
    {
        //区域当月，上月销售额
        public List<string> BranchArea { get; set; }
        /// <summary>
        /// BranchAreaSale entries carry their own name beside each value, so they stay correct even
        /// if their order differs from BranchArea.
        /// </summary>
        public List<BranchAreaSaleDTO> BranchAreaSale { get; set; }
        public List<string> SalableClass { get; set; }
        public List<Entitys> SalableClassAmt { get; set; }
        public List<string> SalableBrand { get; set; }
        //品牌销售量
        public List<Decimal> SalableBrandAmt { get; set; }
        /// <summary>
        /// These series hold bare values with no labels. A chart can only pair them with DayPoint
        /// or another label list by position, so their lengths must agree.
        /// </summary>
        public List<Decimal> SaleAmtByMonth { get; set; }

        public List<Decimal> SaleAmtByOldMonth { get; set; }
        public List<Decimal> SaleChainRatio { get; set; }
        public List<int> DayPoint { get; set; }

        public List<Decimal> StockAmtSplit { get; set; }

        public List<Decimal> SaleAmtSplit { get; set; }
        public List<string> StockClass { get; set; }
        public List<Entitys> StockClassAmt { get; set; }
        public List<string> VipClass { get; set; }
        public List<Entitys> VipClassAmt { get; set; }
        /// <summary>
        /// Both amounts default to 0 when unset, which a reader cannot tell apart from a real zero.
        /// </summary>
        public Decimal ReceivableAmt { get; set; }
        public Decimal PayableAmt { get; set; }
    }
    /*该对象为大屏首页数据2集合对象*/
    public class DayData2DTO
    {
        /// <summary>
        /// BranchTaskSaleAmt, BranchTaskGoalAmt and the two trend lists pair with BranchTask by
        /// index, so an entry added to one must be added to the others at the same position.
        /// </summary>
        public List<string> BranchTask { get; set; }
        public List<Decimal> BranchTaskSaleAmt { get; set; }
        public List<Decimal> BranchTaskGoalAmt { get; set; }
        public List<Decimal> BranchTaskTrend { get; set; }
        public List<Decimal> BranchSaleTrend { get; set; }
        //四个门店任务量占比
        public List<string> BranchTaskTop { get; set; }
        /// <summary>
        /// Each rate pairs with the branch name at the same index in the list above it, and
        /// BranchTaskDownRate pairs with BranchTaskDown the same way.
        /// </summary>
        public List<Decimal> BranchTaskTopRate { get; set; }
        public List<string> BranchTaskDown { get; set; }
        public List<Decimal> BranchTaskDownRate { get; set; }
        public BranchComplateRateDTO BCR { get; set; }
    }
    /*该对象为大屏首页数据3集合对象*/
    public class DayData3DTO
    {
        //门店销售TOP5
        public List<string> BranchAreaDay { get; set; }
        /// <summary>
        /// Pairs with BranchAreaDay by index, as SalableClassDaySale pairs with SalableClassDay.
        /// </summary>
        public List<Decimal> BranchAreaDaySale { get; set; }
        //商品类型TOP5
        public List<string> SalableClassDay { get; set; }
        public List<Decimal> SalableClassDaySale { get; set; }

        //会员类型占比
        public List<Entitys> VipTypeDaySale { get; set; }
        //支付方式TOP5
        public List<Entitys> PaymentProportion { get; set; }

        //销售退货数量占比
        public List<Entitys> SaleRetQtyProp { get; set; }
        public List<Entitys> SaleRetFlowProp { get; set; }

        public SalePreAmtDTO SalePreAmt { get; set; }
        public MapsDataDTO MapData { get; set; }

        public SaleSourceDTO SaleSource { get; set; }
    }
    /// <summary>
    /// No serialisation attributes are present, so with Newtonsoft.Json's default settings these
    /// lower-case, underscored names appear unchanged as JSON keys.
    /// </summary>
    public class MapsDataDTO
    {
        public string map_name { get; set; }
        public List<BranchMapSalesDTO> map_sales { get; set; }
        public string show_map_data { get; set; }
    }
    /// <summary>
    /// Sixteen fixed slots, m1 through m16, rather than a list. Holding a seventeenth value needs a
    /// new property, and every unset slot reads as 0.
    /// </summary>
    public class BranchTrendDTO
    {
        public Decimal m1 { get; set; }
        public Decimal m2 { get; set; }
        public Decimal m3 { get; set; }
        public Decimal m4 { get; set; }
        public Decimal m5 { get; set; }
        public Decimal m6 { get; set; }
        public Decimal m7 { get; set; }
        public Decimal m8 { get; set; }
        public Decimal m9 { get; set; }
        public Decimal m10 { get; set; }
        public Decimal m11 { get; set; }
        public Decimal m12 { get; set; }
        public Decimal m13 { get; set; }
        public Decimal m14 { get; set; }
        public Decimal m15 { get; set; }
        public Decimal m16 { get; set; }
    }
    /*该对象为大屏首页成交来源对象*/
    public class SaleSourceDTO
    {
        /// <summary>
        /// Three int counts side by side, each 0 when not filled.
        /// </summary>
        public int pos { get; set; }
        public int worder { get; set; }
        public int selfcash { get; set; }
    }
    public class BranchMapSalesDTO
    {
        public string name { get; set; }
        /// <summary>
        /// value is a Decimal amount while cnt is an int count. The coordinates are Decimal, and
        /// geocode is a separate string.
        /// </summary>
        public Decimal value { get; set; }
        public int cnt { get; set; }
        public string geocode { get; set; }
        public Decimal geocodeX { get; set; }
        public Decimal geocodeY { get; set; }
    }
    /*该对象为大屏首页已收定金对象*/
    public class SalePreAmtDTO
    {
        public Decimal real_amt { get; set; }
        public Decimal pre_amt { get; set; }
    }
    public class BranchTopDownRateDTO
    {
        public Decimal rate { get; set; }
        public string branch { get; set; }
    }
    /*该对象为大屏首页单月销售额对象*/
    public class MonthSaleDto
    {
        /// <summary>
        /// SaleAmount and SaleTime pair by index, as Area does with SaleAmount in AreaSaleDto.
        /// </summary>
        public List<Decimal> SaleAmount { get; set; }
        public List<string> SaleTime { get; set; }
    }
    /*该对象为大屏首页各区域销售额对象*/
    public class AreaSaleDto
    {
        public List<Decimal> SaleAmount { get; set; }
        public List<string> Area { get; set; }
    }
    /*该对象为大屏首页品牌集合对象*/
    public class BrandDto
    {
        /// <summary>
        /// Rank number kept as Int64. BranchDto, SalesManDto and ItemDto use the same No, name and
        /// amount layout.
        /// </summary>
        public Int64 No { get; set; }
        public string BrandName { get; set; }
        public Decimal SaleAmount { get; set; }
    }
    /*该对象为大屏首页门店集合对象*/
    public class BranchChartDto
    {
        /// <summary>
        /// The two arrays pair by index, so BranchName[i] labels SaleAmount[i]. Different lengths
        /// leave values without labels.
        /// </summary>
        public string[] BranchName { get; set; }
        public Decimal[] SaleAmount { get; set; }
    }
    public class BranchDto
    {
        public Int64 No { get; set; }
        public string BranchName { get; set; }
        public Decimal SaleAmount { get; set; }
    }
    /*该对象为大屏门店任务量集合对象*/
    public class BranchTaskDTO
    {
        /// <summary>
        /// Same shape as BranchDto plus TaskAmt, the second amount set beside the sale amount of
        /// each branch.
        /// </summary>
        public Int64 No { get; set; }
        public string BranchName { get; set; }
        public Decimal SaleAmount { get; set; }
        public Decimal TaskAmt { get; set; }
    }
    /*该对象为大屏首页员工集合对象*/
    public class SalesManDto
    {
        public Int64 No { get; set; }
        public string SalesManName { get; set; }
        public Decimal SaleAmount { get; set; }
    }
    /*该对象为大屏首页商品集合对象*/
    public class ItemDto
    {
        public Int64 No { get; set; }
        public string ItemName { get; set; }
        public Decimal SaleAmount { get; set; }
        public Decimal SalePrice { get; set; }
        /// <summary>
        /// Three further amounts are kept per item beside SaleAmount and SalePrice. All are Decimal
        /// and 0 when unset.
        /// </summary>
        public Decimal SaleAmount_m { get; set; }
        public Decimal SaleAmount_s { get; set; }
        public Decimal SaleAmount_y { get; set; }

        public Decimal Quantity { get; set; }
    }
    public class TimeSaleDTO
    {
        /// <summary>
        /// Each instance starts with a 25-element array of zeros, so indexes 0 to 24 can be read
        /// with no null check. The setter replaces the whole array and accepts null or any other
        /// length.
        /// </summary>
        private int[] todaySale = new int[25];

        public int[] TodaySale
        {
            get { return todaySale; }
            set { todaySale = value; }
        }
        /// <summary>
        /// A separate 25-element array, so writes to one day's values never touch the other's.
        /// </summary>
        private int[] yesterdaySale = new int[25];

        public int[] YesterdaySale
        {
            get { return yesterdaySale; }
            set { yesterdaySale = value; }
        }
    }
    /*该对象为联系门店集合对象*/
    public class GeoInfoDTO
    {
        public bool IsAuthorize { get; set; }
        public string MapName { get; set; }
        /// <summary>
        /// Null until assigned; each GeoInfo carries its own branch name, geocode string and
        /// amount.
        /// </summary>
        public List<GeoInfo> List { get; set; }
    }
    public class GeoInfo
    {
        public string BranchName { get; set; }
        public string Geocode { get; set; }
        public decimal SaleAmount { get; set; }
    }
    /*该对象为门店绩效对象*/
    public class StoreAssessmentDTO
    {
        public string StoreName { get; set; }
        public decimal Completion { get; set; }
    }
    /// <summary>
    /// Completion is a string here, while StoreAssessmentDTO and StoreAsmentsDTO keep it as a
    /// decimal, so values cannot be copied across without conversion.
    /// </summary>
    public class StoreAsmentDTO
    {
        public string Completion { get; set; }
    }
    public class StoreAsmentsDTO
    {
        public decimal Completion { get; set; }
    }
    /*该对象为导购绩效对象*/
    public class SalemanAssessmentDTO
    {
        public string Name { get; set; }
        public string branch_name { get; set; }
        public decimal Completion { get; set; }
    }
    /*该对象为店员绩效对象*/
    public class SalesClerkAssessmentDTO
    {
        public string Name { get; set; }
        public string branch_name { get; set; }
        public decimal Completion { get; set; }
    }
    /*该对象为重点商品对象*/
    public class SaleGoodsDTO
    {
        public string ItemName { get; set; }
        public decimal SaleCount { get; set; }
        /// <summary>
        /// unit_no travels as text beside the decimal SaleCount.
        /// </summary>
        public string unit_no { get; set; }
    }
    /*该对象为重点品牌对象*/
    public class SaleBrandDTO
    {
        public string BrandName { get; set; }
        public decimal SaleCount { get; set; }
    }
    /*该对象为大屏首页本月各天销售额集合对象*/
    public class MonthDaySaleDTO
    {
        /// <summary>
        /// Same two members as DaySaleDTO, declared in the other order.
        /// </summary>
        public decimal saleAmt { get; set; }
        public int daytime { get; set; }
    }
    /*该对象为大屏首页当日各时间段销售额集合对象*/
    public class DaySaleDTO
    {
        public int daytime { get; set; }
        public decimal saleAmt { get; set; }
    }
    /*该对象为大屏首页支付方式占比对象*/
    public class DayPayWayDTO
    {
        public decimal value { get; set; }
        public string name { get; set; }
        /// <summary>
        /// itemStyle is a plain string, not a nested object, and the same holds in
        /// DayCustomerSaleDTO.
        /// </summary>
        public string itemStyle { get; set; }
    }

    /*该对象为大屏首页会员类型占比对象*/
    public class DayCustomerSaleDTO
    {
        public string name { get; set; }
        public decimal value { get; set; }
        public string itemStyle { get; set; }
    }

    /*该对象为大屏首页销售总和对象*/
    public class SaleAmtDTO
    {
        /// <summary>
        /// Nullable, so a missing total stays distinct from zero, unlike the non-nullable amounts
        /// elsewhere in this file.
        /// </summary>
        public decimal? sale_amt { get; set; }
    }
    /*该对象为大屏首页当日门店销售对象*/
    public class BranchAreaSaleDTO
    {
        public string name { get; set; }
        public decimal value { get; set; }


    }
    /// <summary>
    /// A generic name and value pair, reused by the class, stock, member, payment and return lists
    /// above.
    /// </summary>
    public class Entitys
    {
        public string name { get; set; }
        public decimal value { get; set; }
    }
    public class SaleRetQty
    {
        /// <summary>
        /// Sale and return quantities are kept side by side as Decimal, each 0 when unset.
        /// </summary>
        public Decimal sale_qty { get; set; }
        public Decimal ret_qty { get; set; }
    }
}
