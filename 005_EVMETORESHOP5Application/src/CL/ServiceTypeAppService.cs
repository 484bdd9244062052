using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Repositories;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.CL
{
    /// <summary>
    /// Service for service types: lookup by key and filtered search with optional paging.
    /// </summary>
    public class ServiceTypeAppService
    {
        private readonly EvmetorRepository _evmetorRepository;

        public ServiceTypeAppService()
        {
            _evmetorRepository = new EvmetorRepository();
        }

        public Result<ServiceTypeDTO> Find(string typeNo)
        {
            if (string.IsNullOrWhiteSpace(typeNo))
            {
                // A blank type number is rejected before the repository is queried.
                return new Result<ServiceTypeDTO>(StateCode.InvalidParameter, string.Format(Message.ArgNull, "typeNo"));
            }

            var entity = _evmetorRepository.t_cl_service_type.Find(typeNo);
            return new Result<ServiceTypeDTO>
            {
                Data = ToDto(entity)
            };
        }

        public Result<ListPage<ServiceTypeDTO>> Search(string search, GridPager pager)
        {
            IQueryable<Entity.t_cl_service_type> query = from item in _evmetorRepository.t_cl_service_type select item;
            if (!string.IsNullOrWhiteSpace(search))
            {
                // Matches a substring of either the code or the name; blank search leaves the
                // query unfiltered.
                query = query.Where(item => item.type_no.Contains(search)
                                              || item.type_name.Contains(search)
                    );
            }
            // Sorting by code before Skip keeps page contents stable.
            query = query.OrderBy(item => item.type_no);
            // Total of matching rows, taken before paging so the pager can show the full count.
            var count = query.Count();
            if (!pager.IgoredPager)
            {
                query = query.Skip(pager.RowFrom).Take(pager.RowTo);
            }

            // ToDto as a method group runs the mapping in memory after the query.
            var data = query.Select(ToDto).ToList();

            var result = new ListPage<ServiceTypeDTO>(data, pager, count);
            return new Result<ListPage<ServiceTypeDTO>> { Data = result };
        }

        #region 映射
        // 转成 DTO
        private static ServiceTypeDTO ToDto(Entity.t_cl_service_type entity)
        {
            return new ServiceTypeDTO
            {
                type_no = entity.type_no,
                type_name = entity.type_name,
                memo = entity.memo
            };
        }
        #endregion
    }
}
