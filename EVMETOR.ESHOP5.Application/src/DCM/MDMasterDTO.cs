/*
 * Header data for a business sheet, adding to BaseBusinessMasterDTO the supplier, branch and
 * delivery branch numbers and names, the order person, a voucher number, md_flag and a nullable
 * stop flag.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class MDMasterDTO : BaseBusinessMasterDTO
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
        /// The two approval stages, other_appr_* and area_appr_*, each keep their own flag,
        /// approver id, approver name and nullable date.
        /// </summary>
        public string other_appr_flag { get; set; }
        public string other_appr_man { get; set; }
        public string other_appr_manName { get; set; }
        public DateTime? other_appr_date { get; set; }
        public string area_appr_flag { get; set; }
        public string area_appr_man { get; set; }
        public string area_appr_manName { get; set; }
        public DateTime? area_appr_date { get; set; }
        public string voucher_no { get; set; }
        public string md_flag { get; set; }
    }
}
