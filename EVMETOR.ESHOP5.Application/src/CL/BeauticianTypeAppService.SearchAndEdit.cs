/*
 * Lists, creates, edits and deletes beautician type rows in the repository's t_cl_beautician_type
 * set, and reports each outcome as a Result with a state code and a message. Search builds one
 * query from an optional substring filter, counts it, and then pages it. The three writers
 * validate their input and check related rows before calling SaveChanges once. A write counts as
 * successful only when SaveChanges reports more than zero affected rows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.CL
{
    public partial class BeauticianTypeAppService
    {

        public Result<ListPage<BeauticianTypeDTO>> Search(string search, GridPager pager)
        {
            var types = _evmetorRepository.t_cl_beautician_type.AsQueryable();
            if (!string.IsNullOrWhiteSpace(search))
            {
                // A match anywhere in either the code or the name keeps the row, so "01" finds
                // both code A01 and a name containing 01.
                types = types.Where(item => item.type_no.Contains(search) || item.type_name.Contains(search));
            }
            // The ordering must come before paging so that Skip and Take cut pages from a fixed
            // sequence.
            types = types.OrderBy(item => item.type_no);

            // The count is taken before paging, so the total covers every filtered row and not
            // just the current page.
            var count = types.Count();
            if (!pager.IgoredPager)
            {
                // RowFrom rows are skipped, and RowTo is passed to Take as the number of rows to
                // return.
                types = types.Skip(pager.RowFrom).Take(pager.RowTo);
            }

            var data = types.Select(ToDto).ToList();
            var result = new Result<ListPage<BeauticianTypeDTO>>
            {
                Data = new ListPage<BeauticianTypeDTO>(data, pager, count)
            };
            return result;
        }

        public Result Add(string typeNo, string typeName, string memo)
        {
            // A string of only spaces passes these checks, unlike the whitespace check in Remove.
            if (string.IsNullOrEmpty(typeNo))
            {
                return new Result(StateCode.Failure, "类型编码不能为空。");
            }
            if (string.IsNullOrEmpty(typeName))
            {
                return new Result(StateCode.Failure, "类型名称不能为空。");
            }

            //检查编码是否重复
            if (_evmetorRepository.t_cl_beautician_type.Any(type => type.type_no == typeNo))
            {
                return new Result(StateCode.Failure, "类型编码与已有数据重复，请重新输入。");
            }

            //检查名称是否重复
            if (_evmetorRepository.t_cl_beautician_type.Any(type => type.type_name == typeName))
            {
                return new Result(StateCode.Failure, "类型名称与已有数据重复，请重新输入。");
            }

            // Code and name are both unique among the stored rows by this point.
            var t_bas_beauticiantype = new t_cl_beautician_type
            {
                type_no = typeNo,
                type_name = typeName,
                memo = memo
            };
            _evmetorRepository.t_cl_beautician_type.Add(t_bas_beauticiantype);

            // A save that affects no row becomes a failure result rather than an exception.
            var result = _evmetorRepository.SaveChanges() > 0;
            var msg = result ? "技师类型已成功保存。" : "技师类型保存失败。";
            return new Result(result.ToStateCode(), msg);
        }

        public Result Update(string typeNo, string typeName, string memo)
        {
            if (string.IsNullOrEmpty(typeNo))
            {
                return new Result(StateCode.Failure, "类型编码不能为空。");
            }
            if (string.IsNullOrEmpty(typeName))
            {
                return new Result(StateCode.Failure, "类型名称不能为空。");
            }

            //检查名称是否重复
            if (_evmetorRepository.t_cl_beautician_type.Any(type => type.type_no != typeNo && type.type_name == typeName))
            {
                return new Result(StateCode.Failure, "类型名称与已有数据重复，请重新输入。");
            }

            //检查编码是否已有数据
            if (!_evmetorRepository.t_cl_beautician_type.Any(type => type.type_no == typeNo))
            {
                return new Result(StateCode.Failure, "没有此类型编码，更新失败。");
            }

            // A detached entity marked Modified makes the save overwrite the stored row for typeNo
            // with these values, so a null memo clears the stored memo.
            var entity = new t_cl_beautician_type
            {
                type_no = typeNo,
                type_name = typeName,
                memo=memo
            };
            _evmetorRepository.Entry(entity).State = System.Data.Entity.EntityState.Modified;

            var result = _evmetorRepository.SaveChanges() > 0;
            var msg = result ? "技师类型已成功修改。" : "技师类型修改失败。";
            return new Result(result.ToStateCode(), msg);
        }

        public Result Remove(string typeNo)
        {
            if (string.IsNullOrWhiteSpace(typeNo))
            {
                // This failure is returned as the generic Result<BeauticianTypeDTO>, and its
                // message names the typeNo argument.
                return new Result<BeauticianTypeDTO>(StateCode.Failure, string.Format(Message.ArgNull, "typeNo"));
            }

            //检查是否仍然存在技师信息
            if (_evmetorRepository.t_cl_beautician_info.Any(info => info.type_no == typeNo.Trim()))
            {
                return new Result(StateCode.Failure, "该技师类型下存在技师信息，不允许删除。");
            }

            // The code is trimmed for both the reference check and the key lookup, so " A01 "
            // removes A01.
            var entity = _evmetorRepository.t_cl_beautician_type.Find(typeNo.Trim());
            if (entity == null)
            {
                // An unknown code gives the same message as a failed save.
                return new Result(StateCode.Failure, "技师类型删除失败。");
            }
            _evmetorRepository.t_cl_beautician_type.Remove(entity);

            var result = _evmetorRepository.SaveChanges() > 0;
            var msg = result ? "技师类型已成功删除。" : "技师类型删除失败。";
            return new Result(result.ToStateCode(), msg);
        }

    }

}
