/*
 * Carries BD marketing plan data between VipBdMarketingAppService and its callers. A summary row
 * is used for listing and export, a full record with its cert lines is used to build the master
 * entity, and there is the cert line itself. Amounts and counts are nullable decimals, so an unset
 * value stays null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Export overwrites approve_flag and stop_flag on these rows with display text, so these
    /// fields can hold either codes or labels.
    /// </summary>
    public class VipBdMarketingDTO : BaseEntityDTO
    {
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string plan_memo { get; set;}
        public string approve_flag { get; set; }
        public string stop_flag { get; set; }
        public string oper_id { get; set; }
        public string oper_man { get; set; }
        public DateTime? oper_date { get; set; }
        public string confirm_man { get; set; }
        public DateTime? confirm_date { get; set; }
        public string stop_man { get; set; }
        public DateTime? stop_date { get; set; }
        public string push_type { get; set; }
    }

    /// <summary>
    /// end_date must be set before CreateNewMaster is called, because it reads end_date.Value
    /// directly.
    /// </summary>
    public class VipBdMarketingDetailDTO : BaseEntityDTO
    {
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string plan_memo { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public string vip_type { get; set; }
        public string vip_type_name { get; set; }
        public string chk_amt { get; set; }
        public decimal? send_amt { get; set; }
        public string chk_acc { get; set; }
        public decimal? send_acc { get; set; }
        public string chk_cert { get; set; }
        public string oper_man { get; set; }
        public string oper_man_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string confirm_man { get; set; }
        public string confirm_man_name { get; set; }
        public DateTime? confirm_date { get; set; }
        public string stop_man { get; set; }
        public string stop_man_name { get; set; }
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// May be null; CreateDetails turns each entry into a cert entity.
        /// </summary>
        public List<VipBdMarketingCertDTO> detail { get; set; }
    }

    /// <summary>
    /// Only cert_code and send_num reach the saved entity; CreateDetails ignores the other fields.
    /// </summary>
    public class VipBdMarketingCertDTO
    {
        public string cert_code { get; set; }
        public string cert_type { get; set; }
        public decimal? cert_amt { get; set; }
        public decimal? send_num { get; set; }
        public decimal? cert_num { get; set; }  //积分兑换数量
    }
}
