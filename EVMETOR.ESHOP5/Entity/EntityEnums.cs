namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// 会员营销方案的适用范围(t_vip_birthday_plan_detail.plan_type)
    /// </summary>
    public enum PlanType
    {
        BrandPlan,
        Item_clsPlan,
        ItemPlan
    }

    /// <summary>
    /// 方案的日期类型(day_type)
    /// </summary>
    public enum DayType
    {
    }

    /// <summary>
    /// 订奶方案的配送方式(t_rm_vip_reserve_milk_plan.delivery_type)
    /// </summary>
    public enum DeliveryType
    {
    }

    /// <summary>
    /// 配送时段(t_rm_vip_delivery_time.delivery_time)
    /// </summary>
    public enum DeliveryTime
    {
    }

    /// <summary>
    /// 订奶方案状态(t_rm_vip_reserve_milk_plan.plan_state)
    /// </summary>
    public enum PlanState
    {
        正常 = 0,
        暂停 = 1,
        退订 = 2
    }

    /// <summary>
    /// 会员生日方案、会员特价单的审核状态(approve_flag,整数列):0 未审核,1 已审核,2 已终止
    /// </summary>
    public sealed class ApprovalStatus
    {
        public const int Approved = 1;
        public const int Stopped = 2;
        public const int 已确认 = Approved;
        public const int 过期 = Stopped;
    }
}
