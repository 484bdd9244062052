namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// 实体基类:仓储的增删改只接受它的派生类(一表一类,类名即表名)
    /// </summary>
    public partial class BaseEntity
    {
    }
}
