/*
 * Flat summary of a plan sheet: its key, name, memo, validity dates, VIP type name, approval and
 * stop state with who and when, and the creating operator. Delete, StopSheet and
 * CreateEntityForDelete read only plan_no from it.
 */
using System;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class PJPlanDTO : BaseEntityDTO
    {
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string plan_memo { get; set; }
        public DateTime begin_date { get; set; }
        public DateTime end_date { get; set; }
        public string vip_type_name { get; set; }
        public bool is_approve { get; set; }
        public bool is_stop { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man_name { get; set; }
        public string oper_man { get; set; }
        public string oper_name { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man_name { get; set; }
        public DateTime oper_date { get; set; }
    }
}
