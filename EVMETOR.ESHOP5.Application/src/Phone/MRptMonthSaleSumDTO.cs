/*
 * Holds one row of a phone report that summarizes sales per branch: branch name, quantity, amount,
 * profit and operation date.
 */
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.PublicComponent;


namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptMonthSaleSumDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// The totals are nullable decimals, so a NULL total in the data stays null instead of
        /// becoming zero.
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_cnt { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 销售利润额
        /// </summary>
        public decimal? profit_amt { get; set; }    
        /// <summary>
        /// 操作日期
        /// </summary>
        public string oper_date { get; set; }
    }
}
