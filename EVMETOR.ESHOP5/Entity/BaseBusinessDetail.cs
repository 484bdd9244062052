namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// 业务单据明细基类
    /// </summary>
    public partial class BaseBusinessDetail : BaseSheetDetail
    {
    }
}
