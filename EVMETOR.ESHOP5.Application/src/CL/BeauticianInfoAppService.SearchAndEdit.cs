/*
 * Lists, adds and updates beautician records for the partial BeauticianInfoAppService through the
 * shared _evmetorRepository. Search joins beautician info to beautician types and applies the
 * optional type and text filters. It then orders the rows by beautician_no, counts them and
 * optionally pages them. Add and Update check their input in a fixed order and return the first
 * failure as an error Result without saving. Both convert the DTO with ToEntity and report success
 * only when SaveChanges reports at least one affected row.
 */
namespace EVMETOR.ESHOP5.Application.CL
{
    using Core;
    using Entity;
    using Infrastructure.Repositories;
    using EVMETOR.ESHOP5.Common;
    using System;
    using System.Linq;

    public partial class BeauticianInfoAppService
    {

        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="typeNo"></param>
        /// <param name="search"></param>
        /// <param name="pager"></param>
        /// <returns></returns>
        public Result<ListPage<BeauticianInfoDTO>> Search(string typeNo, string search, GridPager pager)
        {
            // The inner join drops beauticians whose type_no has no matching type row, and status
            // becomes display text: "启用" when stored as "0", "禁用" for any other value.
            var list = from info in _evmetorRepository.t_cl_beautician_info.AsQueryable()
                       join type in _evmetorRepository.t_cl_beautician_type
                       on info.type_no equals type.type_no
                       select new BeauticianInfoDTO
                       {
                           beautician_no = info.beautician_no,
                           beautician_name = info.beautician_name,
                           type_no = info.type_no,
                           type_name = type.type_name,
                           status = info.status == "0" ? "启用" : "禁用",
                           memo = info.memo
                       };

            if (!string.IsNullOrWhiteSpace(typeNo))
            {
                list = list.Where(item => item.type_no == typeNo);
            }

            if (!string.IsNullOrWhiteSpace(search))
            {
                // Matches a substring of either the code or the name, e.g. search "01" finds code
                // "B010" or any name containing "01".
                list = list.Where(item => item.beautician_no.Contains(search) || item.beautician_name.Contains(search));
            }

            list = list.OrderBy(item => item.beautician_no);

            // Counted after filtering but before paging, so the ListPage total is the number of
            // all matching rows, not just the current page.
            var count = list.Count();

            if (!pager.IgoredPager)
            {
                list = list.Skip(pager.RowFrom).Take(pager.RowTo);
            }

            var masters = list.ToList();

            return new Result<ListPage<BeauticianInfoDTO>>
            {
                Data = new ListPage<BeauticianInfoDTO>(masters, pager, count)
            };
        }

        public Result Add(BeauticianInfoDTO beautician)
        {
            if (string.IsNullOrEmpty(beautician.beautician_no))
            {
                return new Result(StateCode.Error, "技师编码不能为空。");
            }
            if (string.IsNullOrEmpty(beautician.beautician_name))
            {
                return new Result(StateCode.Error, "技师名称不能为空。");
            }
            // Code and name must each be unique across all beautician records, and these checks
            // run before the type checks, so a duplicate is reported even when type_no is empty.
            if (_evmetorRepository.t_cl_beautician_info.Any(type => type.beautician_no == beautician.beautician_no))
            {
                return new Result(StateCode.Error, "技师编码与已有数据重复，请重新输入。");
            }
            if (_evmetorRepository.t_cl_beautician_info.Any(type => type.beautician_name == beautician.beautician_name))
            {
                return new Result(StateCode.Error, "技师名称与已有数据重复，请重新输入。");
            }
            if (string.IsNullOrEmpty(beautician.type_no))
            {
                return new Result(StateCode.Error, "类型编码不能为空。");
            }
            if (!_evmetorRepository.t_cl_beautician_type.Any(t => t.type_no == beautician.type_no))
            {
                return new Result(StateCode.Error, "类型编码不存在。");
            }

            var entity = ToEntity(beautician);
            _evmetorRepository.t_cl_beautician_info.Add(entity);
            // Zero affected rows from SaveChanges is turned into a failure message in the Result.
            var result = _evmetorRepository.SaveChanges() > 0;
            var message = result ? "技师信息已成功保存。" : "技师信息保存失败。";
            return new Result(result.ToStateCode(), message);
        }

        public Result Update(BeauticianInfoDTO beautician)
        {


            if (string.IsNullOrEmpty(beautician.beautician_no))
            {
                return new Result(StateCode.Error, "技师编码不能为空。");
            }
            if (string.IsNullOrEmpty(beautician.beautician_name))
            {
                return new Result(StateCode.Error, "技师名称不能为空。");
            }
            // The name check skips the record being edited, so keeping the same name passes while
            // taking another beautician's name fails.
            if (_evmetorRepository.t_cl_beautician_info.Any(type => type.beautician_no != beautician.beautician_no && type.beautician_name == beautician.beautician_name))
            {
                return new Result(StateCode.Error, "技师名称与已有数据重复，请重新输入。");
            }
            if (!_evmetorRepository.t_cl_beautician_info.Any(type => type.beautician_no == beautician.beautician_no))
            {
                return new Result(StateCode.Error, "没有此技师编码，更新失败。");
            }
            // Update has no separate empty check for type_no, but it must still match an existing
            // type.
            if (!_evmetorRepository.t_cl_beautician_type.Any(t => t.type_no == beautician.type_no))
            {
                return new Result(StateCode.Error, "类型编码不存在。");
            }
            var entity = ToEntity(beautician);
            // Attaching the entity as Modified makes SaveChanges update every column of the stored
            // row it maps to, instead of inserting a new one.
            _evmetorRepository.Entry(entity).State = System.Data.Entity.EntityState.Modified;
            var result = _evmetorRepository.SaveChanges() > 0;
            var message = result ? "技师信息已成功修改。" : "技师信息修改失败。";
            return new Result(result.ToStateCode(), message);
        }

    }
}
