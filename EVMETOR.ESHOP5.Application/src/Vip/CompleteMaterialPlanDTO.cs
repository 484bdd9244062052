/*
 * Carries plan data between the application service and its callers. A flat summary row is used
 * for lists, and a full record nests cert, store and project lists. Flags and check options travel
 * as strings, while amounts and counts are nullable decimals, so an unset value stays null instead
 * of becoming zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Summary row for lists; plan_no is the default sort key used by
    /// CompleteMaterialPlanAppService.
    /// </summary>
    public class CompleteMaterialPlanDTO : BaseEntityDTO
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
    }

    /// <summary>
    /// Full plan record; operator ids and their *_name counterparts are separate fields, so filling
    /// one does not fill the other.
    /// </summary>
    public class CompleteMaterialPlanDetailDTO : BaseEntityDTO
    {
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string plan_memo { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        /// <summary>
        /// Unlike the other numeric fields, send_type is a non-nullable int, so a missing value
        /// arrives as 0.
        /// </summary>
        public int send_type { get; set; }
        public string vip_type { get; set; }
        public string vip_type_name { get; set; }
        public string chk_amt { get; set; }
        public decimal? send_amt { get; set; }
        public string chk_acc { get; set; }
        public decimal? send_acc { get; set; }
        public string chk_cert { get; set; }
        public string chk_stored { get; set; }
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
        /// The three child lists stay null when not supplied; no default instance is created here.
        /// </summary>
        public List<CompleteMaterialPlanCertDTO> detail { get; set; }
        public List<CompleteMaterialPlanStoredDTO> stored { get; set; }
        public List<CompleteMaterialPlanProjectDTO> projects { get; set; }
    }

    /// <summary>
    /// Cert line; its decimal fields are nullable, so an omitted amount or count remains null
    /// rather than 0.
    /// </summary>
    public class CompleteMaterialPlanCertDTO
    {
        public string cert_code { get; set; }
        public string cert_type { get; set; }
        public decimal? cert_amt { get; set; }
        public decimal? send_num { get; set; }
        public decimal? cert_num { get; set; }
    }
    public class CompleteMaterialPlanStoredDTO
    {
        public string server_no { get; set; }
        public string server_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
    public class CompleteMaterialPlanProjectDTO
    {
        public string plan_no { get; set; }
        public string project_no { get; set; }
        public string project_name { get; set; }
    }
}
