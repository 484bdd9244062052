using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 预售奶报表
    /// </summary>
    public class RptReserveMilkDTO : BaseReportDTO
    {
        public int Id { get; set; }
        /// <summary>
        /// 会员号
        /// </summary>
        public string VipCardId { get; set; }

        public string VipCardNo { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string VipName { get; set; }

        /// <summary>
        /// 商品代码
        /// </summary>
        public string ItemNo { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 商品单价
        /// </summary>
        public decimal? UnitPrice { get; set; }

        /// <summary>
        /// 预售总金额
        /// </summary>
        public decimal TotalPrice { get; set; }

        /// <summary>
        /// 预售总数量
        /// </summary>
        public int ItemQuantity { get; set; }

        /// <summary>
        /// 已提取数量
        /// </summary>
        public int UsedQuantity { get; set; }

        /// <summary>
        /// 剩余数量
        /// </summary>
        public int LeftQuantity { get; set; }

        /// <summary>
        /// 起始日期
        /// </summary>
        public DateTime? BeginDate { get; set; }

        /// <summary>
        /// 终止日期
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// 预售状态
        /// </summary>
        public string PlanState { get; set; }
    }
}
