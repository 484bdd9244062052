namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// 单据明细基类
    /// </summary>
    public partial class BaseSheetDetail : BaseEntity
    {
    }
}
