using System;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Full editable plan. The chk_ flags sit alongside send_acc, send_amt and the cert list, and
    /// Insert and Modify copy all of them to the master.
    /// </summary>
    public class PJPlanDetailDTO : BaseEntityDTO
    {
        public DateTime oper_date { get; set; }
        public string oper_name { get; set; }
        public string oper_man { get; set; }
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string plan_memo { get; set; }
        public DateTime begin_date { get; set; }
        public DateTime end_date { get; set; }
        public string vip_type { get; set; }
        public string vip_type_name { get; set; }
        public bool chk_acc { get; set; }
        public Decimal send_acc { get; set; }
        public bool chk_amt { get; set; }
        public Decimal send_amt { get; set; }
        public bool chk_cert { get; set; }
        public bool is_approve { get; set; }
        public bool is_stop { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        public string stop_man_name { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public string confirm_man_name { get; set; }
        /// <summary>
        /// This is the complete cert set. Modify deletes every stored row for the plan and inserts
        /// these, so null or empty clears them.
        /// </summary>
        public List<PJPlanDetailCodeDTO> detail { get; set; }
    }

    public class PJPlanDetailCodeDTO
    {
        /// <summary>
        /// The code is trimmed before storage, and a null value fails the save.
        /// </summary>
        public string cert_code { get; set; }
        public string cert_type { get; set; }
        public Decimal cert_facevalue { get; set; }
        public int send_num { get; set; }
    }
}
