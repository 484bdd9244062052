/*
 * Carries the header of a TY sheet: supplier, ordering and delivery branches, orderer, voucher,
 * order and audit status. It also holds two approval stages, the other and the area approval. Each
 * identifier field is paired with a matching display-name field.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TYMasterDTO : BaseBusinessMasterDTO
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
        /// The other-approval stage and the area-approval stage below follow the same pattern: a
        /// flag, the approver's id, the approver's name and the approval date.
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

        public string order_status { get; set; }

        public string audit_status { get; set; }//专柜审核
    }
}
