/*
 * Holds the row types for member consumption reports, each deriving from BaseReportDTO. The six
 * classes share member identity fields and transaction count and share fields, and differ along
 * two axes: a consume or joint measure set, and a split by branch, by branch and date, or none.
 * Only RptVipCustomerConsumeBranchDTO is filled by the query in
 * RptVipCustomerConsumeBranchAppService, whose column aliases match its property names. The
 * numeric fields are int? and decimal? so a NULL result column can be held.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Joint measures per member, branch and operating date: the per-branch joint row plus
    /// oper_date, which is kept as a string rather than a date.
    /// </summary>
    public class RptVipCustomerJointBranchDateDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string type_name { get; set; }
        public string mobile { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_date { get; set; }
        public int? pos_qty { get; set; }
        public int? sum_qty { get; set; }
        public decimal? qty_rate { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sum_sale_qty { get; set; }
        public decimal? sale_qty_rate { get; set; }
        public decimal? joint_rate { get; set; }
        
    }
    /// <summary>
    /// Consume measures per member, branch and operating date, the date-split form of
    /// RptVipCustomerConsumeBranchDTO.
    /// </summary>
    public class RptVipCustomerConsumeBranchDateDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string type_name { get; set; }
        public string mobile { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_date { get; set; }
        public int? pos_qty { get; set; }
        public int? sum_qty { get; set; }
        public decimal? qty_rate { get; set; }
        public decimal? pos_amt { get; set; }
        public decimal? sum_amt { get; set; }
        public decimal? amt_rate { get; set; }
        public decimal? avg_price { get; set; }
    }
    /// <summary>
    /// Joint measures per member and branch: transaction counts and their share, plus sale
    /// quantities, their totals and ratio, and joint_rate.
    /// </summary>
    public class RptVipCustomerJointBranchDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string type_name { get; set; }
        public string mobile { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public int? pos_qty { get; set; }
        public int? sum_qty { get; set; }
        public decimal? qty_rate { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sum_sale_qty { get; set; }
        public decimal? sale_qty_rate { get; set; }
        public decimal? joint_rate { get; set; }

    }
    /// <summary>
    /// Row of the consume-by-branch report. branch_no holds only the first four characters of the
    /// sales flow branch number, so flows at 123456 and 123499 roll up into one row for member and
    /// branch 1234.
    /// </summary>
    public class RptVipCustomerConsumeBranchDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string type_name { get; set; }
        public string mobile { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// pos_qty counts the member's distinct flow numbers in the branch, sum_qty counts them
        /// across all card sales in scope, and qty_rate is their quotient, 0 when sum_qty is 0 or
        /// NULL; 3 over 12 gives 0.25.
        /// </summary>
        public int? pos_qty { get; set; }
        public int? sum_qty { get; set; }
        public decimal? qty_rate { get; set; }
        /// <summary>
        /// pos_amt nets sell_way 'A' amounts against 'B' amounts, so 100 under 'A' and 30 under 'B'
        /// give 70. amt_rate is pos_amt over sum_amt and avg_price is pos_amt over pos_qty, each 0
        /// on a zero or NULL divisor.
        /// </summary>
        public decimal? pos_amt { get; set; }
        public decimal? sum_amt { get; set; }
        public decimal? amt_rate { get; set; }
        public decimal? avg_price { get; set; }
    }

    /// <summary>
    /// Member-level joint row with no branch or date split.
    /// </summary>
    public class RptVipCustomerJointDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string type_name { get; set; }
        public string mobile { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public int? pos_qty { get; set; }
        public int? sum_qty { get; set; }
        public decimal? qty_rate { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sum_sale_qty { get; set; }
        public decimal? sale_qty_rate { get; set; }
        public decimal? joint_rate { get; set; }

    }
    /// <summary>
    /// Member-level consume row with no branch or date split; its measures are the same as
    /// RptVipCustomerConsumeBranchDTO's.
    /// </summary>
    public class RptVipCustomerConsumeDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string type_name { get; set; }
        public string mobile { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public int? pos_qty { get; set; }
        public int? sum_qty { get; set; }
        public decimal? qty_rate { get; set; }
        public decimal? pos_amt { get; set; }
        public decimal? sum_amt { get; set; }
        public decimal? amt_rate { get; set; }
        public decimal? avg_price { get; set; }
    }
}
