/*
 * Declares the header records for three bill kinds, each built on BaseBusinessMasterDTO.
 * TIMasterDTO and TOMasterDTO carry the same field set, and DOMasterDTO repeats it with one extra
 * order_manMobile field. Codes travel beside their display names, as with sup_no and sup_name or
 * order_man and order_manName. Two approval groups, other_appr_ and area_appr_, each hold a flag,
 * a _man code, a _manName and a date. None of the properties carry converter attributes.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TIMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// Nullable, so a header with no value stays null instead of reading as false.
        /// </summary>
        public bool? isStop { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string branch_name { get; set; }
        public string order_man { get; set; }
        public string order_manName { get; set; }
        public string other_appr_flag { get; set; }
        public string other_appr_man { get; set; }
        public string other_appr_manName { get; set; }
        /// <summary>
        /// Nullable so that this approval group can be left without a date while its flag and _man
        /// fields are set or empty.
        /// </summary>
        public DateTime? other_appr_date { get; set; }
        public string area_appr_flag { get; set; }
        public string area_appr_man { get; set; }
        public string area_appr_manName { get; set; }
        /// <summary>
        /// Same shape as the other_appr_ group; the two groups are independent fields and nothing
        /// here ties one to the other.
        /// </summary>
        public DateTime? area_appr_date { get; set; }
        public string voucher_no { get; set; }
        public string audit_status { get; set; }

    }
    public class TOMasterDTO : BaseBusinessMasterDTO
    {
        public bool? isStop { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string branch_name { get; set; }
        public string order_man { get; set; }
        public string order_manName { get; set; }
        public string other_appr_flag { get; set; }
        public string other_appr_man { get; set; }
        public string other_appr_manName { get; set; }
        public DateTime? other_appr_date { get; set; }
        public string area_appr_flag { get; set; }
        public string area_appr_man { get; set; }
        public string area_appr_manName { get; set; }
        public DateTime? area_appr_date { get; set; }
        public string voucher_no { get; set; }
        public string audit_status { get; set; }
    }
    public class DOMasterDTO : BaseBusinessMasterDTO
    {
        public bool? isStop { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string branch_name { get; set; }
        public string order_man { get; set; }
        public string order_manName { get; set; }
        /// <summary>
        /// Present only on this DTO; the TI and TO headers have no mobile field for order_man.
        /// </summary>
        public string order_manMobile { get; set; }

        public string other_appr_flag { get; set; }
        public string other_appr_man { get; set; }
        public string other_appr_manName { get; set; }
        public DateTime? other_appr_date { get; set; }
        public string area_appr_flag { get; set; }
        public string area_appr_man { get; set; }
        public string area_appr_manName { get; set; }
        public DateTime? area_appr_date { get; set; }
        public string voucher_no { get; set; }
        public string audit_status { get; set; }
    }
}
