/*
 * Row shape for the commission detail report; its properties match the column aliases selected by
 * RptVipFenxiaoTichengQueryExtTichengDetailAppService.GetSqlString, including the derived
 * fa_status label and the referrer columns.
 */
using System;
using System.ComponentModel.DataAnnotations;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipFenxiaoTichengQueryExtTichengDetailDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string flow_no { get; set; }
        /// <summary>
        /// Kept as text because the query converts pay.oper_date with style 120 into nvarchar(10),
        /// which keeps only the yyyy-mm-dd date part.
        /// </summary>
        public string consumption_Date { get; set; }
        public decimal consumption_amt { get; set; }
        public decimal deduct_amt { get; set; }
        public string fa_status { get; set; }
        public DateTime? fa_date { get; set; }
        public string save_flowno { get; set; }
        public string referrer_id { get; set; }
        public string referrer_name { get; set; }
        public decimal? deduct_rate2 { get; set; }
    }
}
