using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Vip
{
    /// <summary>
    /// 订奶方案的配送日期计算
    /// </summary>
    public class DeliveryCount
    {
        /// <summary>
        /// 配送日期(按日期先后)
        /// </summary>
        public List<DateTime> DeliveryDate { get; private set; }

        public DeliveryCount()
        {
            DeliveryDate = new List<DateTime>();
        }

        /// <summary>
        /// 从开始日期到结束日期(含)逐日计算配送日：连送天数与间隔天数都大于 0 时，
        /// 每连送 continuity_delivery_days 天后停送 interval_days 天；不配送的星期几不送
        /// </summary>
        public DeliveryCount CountForDeliveryDate(t_rm_vip_reserve_milk_plan plan, List<DayOfWeek> notDeliveryWeek, List<DeliveryTime> deliveryTimes)
        {
            DeliveryDate.Clear();
            int cycle = plan.continuity_delivery_days > 0 && plan.interval_days > 0
                ? plan.continuity_delivery_days + plan.interval_days : 0;
            int day = 0;
            for (DateTime date = plan.begin_date.Date; date <= plan.end_date.Date; date = date.AddDays(1), day++)
            {
                if (cycle > 0 && day % cycle >= plan.continuity_delivery_days)
                {
                    continue;
                }
                if (notDeliveryWeek != null && notDeliveryWeek.Contains(date.DayOfWeek))
                {
                    continue;
                }
                DeliveryDate.Add(date);
            }
            return this;
        }
    }
}
