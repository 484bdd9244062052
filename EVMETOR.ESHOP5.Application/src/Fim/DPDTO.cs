/*
 * Declares the data shapes for DP supplier reconciliation sheets: a detail line, a master header
 * and a list row. DPAppService maps DPDetailDTO to t_fm_recpay_detail in CreateDetail, sums its
 * amounts in GetFooterDTO, and fills DPMasterDTO after save and approval. The JsonConverter
 * attributes pass date and decimal formatting to the project's converters.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class DPDetailDTO : BaseSheetDetailDTO
    {
        /// <summary>
        /// GetFooterDTO writes its total label into this field.
        /// </summary>
        public string voucher_no { get; set; }
        public string sheet_name { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// CreateDetail does not read this value; the entity's native amount is taken from
        /// sheet_amt instead.
        /// </summary>
        public decimal? sheet_amt_native { get; set; }
        public string chr_selected { get; set; }
        /// <summary>
        /// Summed into the footer row along with the other four amounts.
        /// </summary>
        public decimal other_amt { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal num1 { get; set; }
        public decimal num2 { get; set; }
        public string branch_no { get; set; }
        public decimal should_amt { get; set; }
        public decimal already_amt { get; set; }
        public decimal not_amt { get; set; }
        public decimal discount { get; set; }
        /// <summary>
        /// This is non-nullable, so a line without an amount counts as 0 in GetFooterDTO.
        /// </summary>
        public decimal sheet_amt { get; set; }
        public decimal tax_amt { get; set; }
        public DateTime? acc_date { get; set; }
        /// <summary>
        /// CreateDetail stores memo in the entity's other1 field.
        /// </summary>
        public string memo { get; set; }
        public string ck_chr_selected { get; set; }
        public decimal ck_sheet_amt { get; set; }
        public DateTime? review_date { get; set; }
        public string coin_no { get; set; }
    }

    public class DPMasterDTO : BaseSheetMasterDTO
    {
        /// <summary>
        /// The save hooks copy this onto every detail line's coin_no.
        /// </summary>
        public string pay_way { get; set; }
        public string pay_name { get; set; }
        /// <summary>
        /// DealApproveReturnMasterDTO sets this to true after approval.
        /// </summary>
        public bool isApproved { get; set; }
        public string approve_flag { get; set; }

        /// <summary>
        /// 是否支出，专柜来货，-1：退货，1：收货
        /// </summary>
        public int? inout_flag { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }

        #region 供应商信息
        public string sup_addr { get; set; }
        public string sup_tax_no { get; set; }
        public string sup_acct_back { get; set; }
        public string sup_acct_no { get; set; }
        public string sup_acct_name { get; set; }
        public string sup_tel { get; set; }
        public string sup_fax { get; set; }
        #endregion

        public string audit_status { get; set; }
    }

    /// <summary>
    /// Holds only display fields for a sheet list; approved here is a bool, while the master uses
    /// the approve_flag string.
    /// </summary>
    public class DPOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public string sup_name { get; set; }
        public string settlement_status { get; set; }
    }
}
