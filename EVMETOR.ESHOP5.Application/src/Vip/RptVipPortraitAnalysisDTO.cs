using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员画像主要返回类
    /// </summary>
    public class RptVipPortraitAnalysisDTO
    {
        /// <summary>
        /// 会员档案
        /// </summary>
        public RptVipPortraitAnalysisBaseDTO Base
        {
            get;
            set;
        }

        /// <summary>
        ///会员销售商品分析报表信息 
        /// </summary>
        public RptVipPortraitAnalysisSaleDTO Sale
        {
            get;
            set;
        }

        /// <summary>
        /// 会员积分/礼券等分析
        /// </summary>
        public RptVipPortraitAnalysisAccDTO Acc
        {
            get;
            set;
        }
    }
    /// <summary>
    /// 会员基础数据分析
    /// </summary>
    public class RptVipPortraitAnalysisBaseDTO
    {
        /// <summary>
        /// 会员卡
        /// </summary>
        public string card_id
        {
            get;
            set;
        }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no
        {
            get;
            set;
        }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name
        {
            get;
            set;
        }
        /// <summary>
        /// 会员性别
        /// </summary>
        public string vip_sex
        {
            get;
            set;
        }
        /// <summary>
        /// 会员卡类型
        /// </summary>
        public string card_type
        {
            get;
            set;
        }
        /// <summary>
        /// 会员卡状态
        /// </summary>
        public string card_status
        {
            get;
            set;
        }
        /// <summary>
        /// 手机
        /// </summary>
        public string mobile
        {
            get;
            set;
        }
        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? consum_amt
        {
            get;
            set;
        }
        /// <summary>
        /// 消费金额排序
        /// </summary>
        public decimal? consum_amt_sort
        {
            get;
            set;
        }
        /// <summary>
        /// 消费次数
        /// </summary>
        public decimal? consum_count
        {
            get;
            set;
        }
        /// <summary>
        /// 消费次数排序
        /// </summary>
        public decimal? consum_count_sort
        {
            get;
            set;
        }
        /// <summary>
        /// 客单价
        /// </summary>
        public decimal? sales_avg
        {
            get;
            set;
        }
        /// <summary>
        /// 上次购物日
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? last_sale_date
        {
            get;
            set;
        }
        /// <summary>
        /// 经常光临门店
        /// </summary>
        public string often_branch
        {
            get;
            set;
        }
        public string often_branch_name
        {
            get;
            set;
        }
        /// <summary>
        /// 专属导购
        /// </summary>
        public string sale_id
        {
            get;
            set;
        }
        public string sale_name
        {
            get;
            set;
        }
        /// <summary>
        /// 储值余额
        /// </summary>
        public decimal? residual_amt
        {
            get;
            set;
        }
        /// <summary>
        /// 储值余额周期开始时间
        /// </summary>
        public DateTime? sav_start_date
        {
            get;
            set;
        }
        /// <summary>
        /// 储值余额周期结束时间
        /// </summary>
        public DateTime? sav_end_date
        {
            get;
            set;
        }
        /// <summary>
        /// 宝宝姓名
        /// </summary>
        public string baby_name
        {
            get;
            set;
        }
        /// <summary>
        /// 宝宝性别
        /// </summary>
        public string baby_sex
        {
            get;
            set;
        }
        /// <summary>
        /// 宝宝生日
        /// </summary>
        public DateTime? baby_birthday
        {
            get;
            set;
        }
        /// <summary>
        /// 会员标签信息
        /// </summary>
        public List<VipInfoTagDTO> viptags
        {
            get;
            set;
        }
    }
    /// <summary>
    /// 会员标签
    /// </summary>
    public class VipInfoTagDTO
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id
        {
            get;
            set;
        }
        /// <summary>
        /// 标签类型
        /// </summary>
        public string tag_id
        {
            get;
            set;
        }
        /// <summary>
        /// 标签类型名称
        /// </summary>
        public string tag_name
        {
            get;
            set;
        }

    }
    /// <summary>
    /// 会员深度分析实体
    /// </summary>
    public class RptVipPortraitAnalysisItemDTO
    {
        /// <summary>
        /// 品号类别
        /// </summary>
        public string item_no
        {
            get;
            set;
        }
        /// <summary>
        /// 品牌类别
        /// </summary>
        public string item_name
        {
            get;
            set;
        }
        /// <summary>
        /// 次数
        /// </summary>
        public decimal? cnt
        {
            get;
            set;
        }
        /// <summary>
        /// 是 品牌数据 or 品类数据
        /// </summary>
        public string flag
        {
            get;
            set;
        }
    }
    /// <summary>
    /// 会员深度分析返回消费商品
    /// </summary>
    public class RptVipPortraitAnalysisSaleDTO
    {
        /// <summary>
        /// 品号
        /// </summary>
        public List<RptVipPortraitAnalysisItemDTO> items
        {
            get;
            set;
        }
        /// <summary>
        /// 品类
        /// </summary>
        public List<RptVipPortraitAnalysisItemDTO> clss
        {
            get;
            set;
        }
        /// <summary>
        /// 品牌
        /// </summary>
        public List<RptVipPortraitAnalysisItemDTO> brands
        {
            get;
            set;
        }
    }
    /// <summary>
    /// 会员深度分析 礼券、积分
    /// </summary>
    public class RptVipPortraitAnalysisAccDTO
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id 
        {
            get;
            set;
        }
        /// <summary>
        /// 总积分
        /// </summary>
        public decimal? acc_num
        {
            get;
            set;
        }
        /// <summary>
        /// 排序用积分
        /// </summary>
        public decimal? acc_num_sort
        {
            get;
            set;
        }
        /// <summary>
        /// 已抵用积分
        /// </summary>
        public decimal? dec_num
        {
            get;
            set;
        }
        /// <summary>
        /// 当前可用积分
        /// </summary>
        public decimal? now_acc_num
        {
            get;
            set;
        }
        /// <summary>
        /// 获得礼券金额
        /// </summary>
        public decimal? sum_gift_cnt
        {
            get;
            set;
        }
        /// <summary>
        /// 已使用礼券金额
        /// </summary>
        public decimal? dec_gift_cnt
        {
            get;
            set;
        }
        /// <summary>
        /// 可使用礼券金额
        /// </summary>
        public decimal? new_gift_cnt
        {
            get;
            set;
        }
        /// <summary>
        /// 营销参与度情况
        /// </summary>
        public decimal? mk_gift_rate
        {
            get;
            set;
        }
    }
}
