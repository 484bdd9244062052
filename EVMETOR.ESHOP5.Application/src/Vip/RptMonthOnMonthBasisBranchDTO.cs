using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员券汇总-分公司-月同比80
    /// </summary>
    public class RptMonthOnMonthBasisBranchDTO : BaseReportDTO
    {
        //门店编码、门店名称、发行会员数、同比、累计发行券金额、同比、累计月销售额（月结）、同比、累计会员券使用金额（月结）、同比、实际销售额、同比、累计发券数量、同比
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 新增会员数
        /// </summary>
        public int? new_vips { get; set; }

        /// <summary>
        /// 新增会员数 同比
        /// </summary>
        public decimal? new_vipsbasis { get; set; }

        /// <summary>
        /// 发售券数
        /// </summary>
        public int? gift_sums { get; set; }

        /// <summary>
        /// 发售券数 同比
        /// </summary>
        public decimal? gift_sumsbasis { get; set; }

        /// <summary>
        /// 发售券金额
        /// </summary>
        public decimal? sendgift_amount { get; set; }

        /// <summary>
        /// 发售券金额 同比
        /// </summary>
        public decimal? sendgift_amountbasis { get; set; }

        /// <summary>
        /// 券使用数
        /// </summary>
        public int? gift_nums { get; set; }

        /// <summary>
        /// 券使用数 同比
        /// </summary>
        public decimal? gift_numsbasis { get; set; }

        /// <summary>
        /// 券使用额
        /// </summary>
        public decimal? gift_amount { get; set; }

        /// <summary>
        /// 券使用额 同比
        /// </summary>
        public decimal? gift_amountbasis { get; set; }

        /// <summary>
        /// 会员券使用数量
        /// </summary>
        public int? vipgift_nums { get; set; }

        /// <summary>
        /// 会员券使用数量 同比
        /// </summary>
        public decimal? vipgift_numsbasis { get; set; }

        /// <summary>
        /// 会员券使用金额
        /// </summary>
        public decimal? vipgift_amount { get; set; }

        /// <summary>
        /// 会员券使用金额 同比
        /// </summary>
        public decimal? vipgift_amountbasis { get; set; }

        /// <summary>
        /// 月销售额
        /// </summary>
        public decimal? month_amount { get; set; }

        /// <summary>
        /// 月销售额 同比
        /// </summary>
        public decimal? month_amountbasis { get; set; }

        /// <summary>
        /// 实际销售额
        /// </summary>
        public decimal? sale_amount { get; set; }

        /// <summary>
        /// 实际销售额 同比
        /// </summary>
        public decimal? sale_amountbasis { get; set; }
    }
}
