/*
 * Carries one row of the daily sales report: the grouping keys as strings and nullable decimal
 * totals per payment way, matching the columns RptSaleDailyDateAppService selects.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleDailyDateDTO : BaseReportDTO
    {

        public string branch_clsno { get; set; }

        public string branch_clsname { get; set; }

        /// <summary>
        /// Holds the four-character branch prefix the query groups by, not a full branch number.
        /// </summary>
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        /// <summary>
        /// The day as a yyyy-mm-dd string, produced by the query's style 120 conversion.
        /// </summary>
        public string oper_date { get; set; }

        public decimal? sale_cash_RMB { get; set; }

        public decimal? sale_cash_HKD { get; set; }

        public decimal? sale_cash_USD { get; set; }

        public decimal? sale_bill_RMB { get; set; }

        public decimal? sale_card_BANK { get; set; }

        public decimal? sale_card_SAV { get; set; }

        public decimal? sale_card_SAV1 { get; set; }

        public decimal? sale_card_SHP { get; set; }

        public decimal? sale_card_VIP { get; set; }

        public decimal? sale_cash_GZH { get; set; }

        public decimal? sale_cash_GHK { get; set; }

        public decimal? sale_CHG { get; set; }

        public decimal? other_payway { get; set; }

        public decimal? trade_cash_RMB { get; set; }

        public decimal? sum_pay_RMB { get; set; }

        /// <summary>
        /// Total in which payment ways whose pay_flag is not 1 are converted by coin_rate.
        /// </summary>
        public decimal? sum_pay_RMB_CONVERT { get; set; }

        public decimal? sum_pay_sj { get; set; }

        //微支付新增
        public decimal? sale_wzf { get; set; }

        public decimal? sale_zfb { get; set; }

        public decimal? sale_wxf { get; set; }

        public decimal? sale_swx { get; set; }

        public decimal? sale_szf { get; set; }

        /// <summary>
        /// Receives the query's sale_SPay column, the combined SWX, SZF and SUP total.
        /// </summary>
        public decimal? sale_spay { get; set; }


    }
}
