using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Keys match the service's JSON names and the report column names, so renaming a property
    /// breaks both deserialization and report binding.
    /// </summary>
    public class RptLotteryDrawQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// The id is filled from query rows and used for the default sort; CreateLotteryDrawEntity
        /// never sets it.
        /// </summary>
        public decimal flow_id { get; set; }
        /// <summary>
        /// 活动ID
        /// </summary>
        public Nullable<long> id { get; set; }
        /// <summary>
        /// 门店号
        /// </summary>
        public string shopid { get; set; }
        /// <summary>
        /// 活动名称
        /// </summary>
        public string award_name { get; set; }
        /// <summary>
        /// 满金额条件，（商品金额、商品积分或会员金额）,1.门店订单满金额赠促销活动 2.门店指定商品
        /// </summary>
        public Nullable<int> typeflag { get; set; }

        /// <summary>
        /// This text label comes from the query's CASE on typeflag; it is never sent or saved.
        /// </summary>
        public string strTypeFlag { get; set; }
        /// <summary>
        /// 满金额
        /// </summary>
        public Nullable<decimal> fullmoney { get; set; }
        /// <summary>
        /// 活动开始时间
        /// </summary>
        public Nullable<DateTime> starttime { get; set; }
        /// <summary>
        /// 活动结束时间
        /// </summary>
        public Nullable<DateTime> endtime { get; set; }
        /// <summary>
        /// 满金额发出几张
        /// </summary>
        public Nullable<decimal> num { get; set; }
        /// <summary>
        /// 0 全部场景 1 线下 2 线上 
        /// </summary>
        public Nullable<int> onlineoroffline { get; set; }

        /// <summary>
        /// This text label comes from the query's CASE on onlineoroffline.
        /// </summary>
        public string strOnlineOrOffline { get; set; }
        /// <summary>
        /// 发券小票活动ID
        /// </summary>
        public Nullable<long> award_id { get; set; }
        /// <summary>
        /// 使用标识
        /// </summary>
        public Nullable<bool> useflag { get; set; }

        /// <summary>
        /// This text label comes from the query's CASE on useflag, shown as on-shelf or off-shelf.
        /// </summary>
        public string strUseFlag { get; set; }
        /// <summary>
        /// 发券数量2
        /// </summary>
        public Nullable<decimal> num2 { get; set; }
        /// <summary>
        /// 发券数量3
        /// </summary>
        public Nullable<decimal> num3 { get; set; }
        /// <summary>
        /// 发券数量4
        /// </summary>
        public Nullable<decimal> num4 { get; set; }
        /// <summary>
        /// 发券数量5
        /// </summary>
        public Nullable<decimal> num5 { get; set; }
        /// <summary>
        /// 发券数量6
        /// </summary>
        public Nullable<decimal> num6 { get; set; }
        /// <summary>
        /// 满金额2
        /// </summary>
        public Nullable<decimal> fullmoney2 { get; set; }
        /// <summary>
        /// 满金额3
        /// </summary>
        public Nullable<decimal> fullmoney3 { get; set; }
        /// <summary>
        /// 满金额4
        /// </summary>
        public Nullable<decimal> fullmoney4 { get; set; }
        /// <summary>
        /// 满金额5
        /// </summary>
        public Nullable<decimal> fullmoney5 { get; set; }
        /// <summary>
        /// 满金额6
        /// </summary>
        public Nullable<decimal> fullmoney6 { get; set; }
        /// <summary>
        /// 发券小票活动ID2
        /// </summary>
        public Nullable<long> award_id2 { get; set; }
        /// <summary>
        /// 发券小票活动ID3
        /// </summary>
        public Nullable<long> award_id3 { get; set; }
        /// <summary>
        /// 发券小票活动ID4
        /// </summary>
        public Nullable<long> award_id4 { get; set; }
        /// <summary>
        /// 发券小票活动ID5
        /// </summary>
        public Nullable<long> award_id5 { get; set; }
        /// <summary>
        /// 发券小票活动ID6
        /// </summary>
        public Nullable<long> award_id6 { get; set; }

        /// <summary>
        /// These product rows are read only during download and saved to t_wx_relevance_info. The
        /// report query never fills them.
        /// </summary>
        public List<RptLotteryDrawProductDataDTO> lstProductDataDetail { get; set; }
    }

    /// <summary>
    /// One product linked to a draw campaign, as returned by the online store service.
    /// </summary>
    public class RptLotteryDrawProductDataDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string shopid { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 抽奖活动ID
        /// </summary>
        public long awardorder_id { get; set; }
    }
}
