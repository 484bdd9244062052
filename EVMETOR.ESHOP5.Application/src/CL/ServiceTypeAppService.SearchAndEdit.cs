/*
 * Provides paged search, add, update and remove for service-type rows in the repository's
 * t_cl_service_type set, reporting validation failures as a Result with a state code and message
 * rather than as exceptions. The constructor creates an EvmetorRepository that every method uses
 * for both queries and SaveChanges. Search filters by substring on number or name, orders by
 * number, counts before paging, then maps rows through ToDto. Add and Update check for empty
 * fields and duplicate names before writing, and Remove refuses types still referenced by
 * t_cl_beautician_info rows.
 */
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.CL
{
    /// <summary>
    /// 服务类型应用服务
    /// </summary>
    public partial class ServiceTypeAppService
    {

        public ServiceTypeAppService()
        {
            // Each service object gets its own repository instance, which all of its methods
            // share.
            _evmetorRepository = new EvmetorRepository();
        }
        /// <summary>
        /// 根据服务类型编号和名称获取服务类型列表
        /// </summary>
        /// <returns></returns>
        public Result<ListPage<ServiceTypeDTO>> Search(string search, GridPager pager)
        {
            IQueryable<t_cl_service_type> query = _evmetorRepository.t_cl_service_type.AsQueryable();
            if (!string.IsNullOrWhiteSpace(search))
            {
                // The search text matches as a substring of either the number or the name; a null,
                // empty or whitespace-only search leaves the query unfiltered.
                query = query.Where(item => item.type_no.Contains(search) || item.type_name.Contains(search));
            }
            query = query.OrderBy(item => item.type_no);
            // Counting after filtering but before paging makes rowCount the total number of
            // matches, not the size of the returned page.
            int rowCount = query.Count();
            if (!pager.IgoredPager)
            {
                // The type_no ordering above gives Skip a stable order; when the pager ignores
                // paging, all matching rows are returned.
                query = query.Skip(pager.RowFrom).Take(pager.RowTo);
            }
            // ToDto is a method group, so this binds to Enumerable.Select: the filtered, paged
            // query runs in the database and the mapping happens in memory.
            var items = query.Select(ToDto).ToList();
            return new Result<ListPage<ServiceTypeDTO>>
                {
                    Data = new ListPage<ServiceTypeDTO>(items, pager, rowCount)
                };
        }
        /// <summary>
        /// 新增服务类型信息
        /// </summary>
        /// <param name="typeNo">类型编号</param>
        /// <param name="typeName">类型名称</param>
        /// <param name="memo">备注</param>
        /// <returns></returns>
        public Result Add(string typeNo, string typeName, string memo)
        {

            // These are empty-string checks only, so a whitespace-only number or name passes here,
            // unlike the check in Remove.
            if (string.IsNullOrEmpty(typeNo))
            {
                return new Result(StateCode.Error, "类型编码不能为空。");
            }

            if (string.IsNullOrEmpty(typeName))
            {
                return new Result(StateCode.Error, "类型名称不能为空。");
            }

            // Number and name must each be unique, and each is checked with a separate query
            // before the insert.
            if (_evmetorRepository.t_cl_service_type.Any(service_type => service_type.type_no == typeNo))
            {
                return new Result(StateCode.Error, "类型编码与已有数据重复，请重新输入。");
            }

            if (_evmetorRepository.t_cl_service_type.Any(service_type => service_type.type_name == typeName))
            {
                return new Result(StateCode.Error, "类型名称与已有数据重复，请重新输入。");
            }

            var entity = new t_cl_service_type
            {
                type_no = typeNo,
                type_name = typeName,
                memo = memo
            };
            _evmetorRepository.t_cl_service_type.Add(entity);
            // success is true when SaveChanges reports at least one affected row.
            var success = _evmetorRepository.SaveChanges() > 0;
            string message = success ? "服务类型已成功保存。" : "服务类型保存失败。";
            return new Result(success.ToStateCode(), message);
        }

        /// <summary>
        /// 修改服务类型信息
        /// </summary>
        /// <param name="typeNo">类型编号</param>
        /// <param name="typeName">类型名称</param>
        /// <param name="memo">备注</param>
        /// <returns></returns>
        public Result Update(string typeNo, string typeName, string memo)
        {

            if (string.IsNullOrEmpty(typeNo))
            {
                return new Result(StateCode.Error, "类型编码不能为空。");
            }

            if (string.IsNullOrEmpty(typeName))
            {
                return new Result(StateCode.Error, "类型名称不能为空。");
            }

            // The row being updated is excluded, so keeping its own name passes; for example, if
            // type A02 is already named X, updating A01 to name X fails.
            if (_evmetorRepository.t_cl_service_type.Any(service_type => service_type.type_no != typeNo && service_type.type_name == typeName))
            {
                return new Result(StateCode.Error, "类型名称与已有数据重复，请重新输入。");
            }

            // The existence check runs after the name check, so an unknown number whose name
            // clashes reports the name error first.
            if (!_evmetorRepository.t_cl_service_type.Any(service_type => service_type.type_no == typeNo))
            {
                return new Result(StateCode.Error, "没有此类型编码，更新失败。");
            }

            var entity = new t_cl_service_type
            {
                type_no = typeNo,
                type_name = typeName,
                memo = memo
            };
            // Attaching a new entity as Modified updates the row by key without loading it first,
            // overwriting every mapped column, including memo even when it is null.
            _evmetorRepository.Entry(entity).State = System.Data.Entity.EntityState.Modified;
            var success = _evmetorRepository.SaveChanges() > 0;
            string message = success ? "服务类型已成功修改。" : "服务类型修改失败。";
            return new Result(success.ToStateCode(), message);
        }

        /// <summary>
        /// 删除服务类型信息
        /// </summary>
        /// <param name="typeNo">类型编号</param>
        /// <returns></returns>
        public Result Remove(string typeNo)
        {

            // Unlike Add and Update, this rejects whitespace-only input and trims the number
            // before each lookup.
            if (string.IsNullOrWhiteSpace(typeNo))
            {
                return new Result<ServiceTypeDTO>(StateCode.Error, string.Format(Message.ArgNull, "typeNo"));
            }

            // Deletion is refused while any t_cl_beautician_info row still refers to this type
            // number.
            if (_evmetorRepository.t_cl_beautician_info.Any(info => info.type_no == typeNo.Trim()))
            {
                return new Result(StateCode.Error, "该服务类型下存在服务项目信息，不允许删除。");
            }

            // Find looks up by key with the trimmed number; a missing row returns the same message
            // as a failed save.
            t_cl_service_type entity = _evmetorRepository.t_cl_service_type.Find(typeNo.Trim());
            if (entity == null)
            {
                return new Result(StateCode.Error, "服务类型删除失败。");
            }
            _evmetorRepository.t_cl_service_type.Remove(entity);
            var success = _evmetorRepository.SaveChanges() > 0;
            string message = success ? "服务类型已成功删除。" : "服务类型删除失败。";
            return new Result(success.ToStateCode(), message);
        }

        #region DTO
        /// <summary>
        /// Copies the three fields one to one.
        /// </summary>
        private static ServiceTypeDTO ToDto(t_cl_service_type entity)
        {
            return new ServiceTypeDTO
                {
                    type_no = entity.type_no,
                    type_name = entity.type_name,
                    memo = entity.memo,
                };
        }
        #endregion
    }
}
