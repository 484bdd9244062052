using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Infrastructure.Repositories
{
    /// <summary>
    /// 仓储的表集合(EvmetorRepository 实现)
    /// </summary>
    public interface IEvmetorRepository
    {
        DbSet<t_bd_branch_info> t_bd_branch_info { get; }
    }
}
