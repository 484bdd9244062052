namespace EVMETOR.ESHOP5.Common.Constants
{
    /// <summary>
    /// 付费会员方案赠送的时机（t_rm_vip_plus_gift_set.plan_type）。
    /// 方案明细只经由这些常量写入与读取。
    /// </summary>
    public static class PlusPlanType
    {
        /// <summary>开卡赠送</summary>
        public const string New = "1";
        /// <summary>定期赠送</summary>
        public const string Static = "2";
        /// <summary>即时权益</summary>
        public const string RightNow = "3";
        /// <summary>生日赠送</summary>
        public const string Birthday = "4";
    }

    /// <summary>
    /// 付费会员方案的赠品类型（t_rm_vip_plus_gift_set.gift_type）
    /// </summary>
    public static class PlanGiftType
    {
        /// <summary>礼券</summary>
        public const string Cert = "1";
        /// <summary>券包</summary>
        public const string CertBag = "2";
        /// <summary>积分</summary>
        public const string Jifen = "3";
        /// <summary>金额类权益</summary>
        public const string Amount = "4";
        /// <summary>商品</summary>
        public const string Goods = "5";
    }

    /// <summary>
    /// 金额类权益的方式（t_rm_vip_plus_gift_set.gift_amttype）
    /// </summary>
    public static class PlusgiftAmtType
    {
        /// <summary>会员折扣</summary>
        public const decimal VipDiscount = 1;
        /// <summary>会员价</summary>
        public const decimal VipPrice = 2;
        /// <summary>付费会员价</summary>
        public const decimal PlusPrice = 3;
    }
}
