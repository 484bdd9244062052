/*
 * Holds one repository for the branch service.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class BranchAppService : BaseAppService
    {
        /// <summary>
        /// Being static readonly, one EvmetorRepository is created when the type is first
        /// initialized and shared by every BranchAppService instance.
        /// </summary>
        private static readonly EvmetorRepository _Repository = new EvmetorRepository();


    }
}
