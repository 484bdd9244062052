namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// 业务单据主表基类
    /// </summary>
    public partial class BaseBusinessMaster : BaseSheetMaster
    {
        public string approve_flag { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
    }
}
