namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员评价方案的单据审核标志(t_vip_pj_plan_master.approve_flag)：0 制单，1 审核，2 终止
    /// </summary>
    public static class pj_approve_flag
    {
        public const string 未审批 = "0";
        public const string 已审核 = "1";
        public const string 已终止 = "2";
    }
}
