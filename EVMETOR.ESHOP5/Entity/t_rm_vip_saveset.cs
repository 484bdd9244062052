namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_saveset : BaseEntity
    {
    }
}
