/*
 * Look-up queries for delivery staff, POS front counters and deduction types, each filtering rows
 * from the shared Repository and projecting them into DTOs. The staff and deduction-type queries
 * collect expression conditions in a list. They pass the list with a key selector to
 * Repository.Query, and the paged forms also get the total row count back from it. The counter
 * queries filter Repository.t_rm_counter directly. Ids and query strings are trimmed without a
 * null check, so a null id or query throws.
 */
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 通用应用服务
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {

        /// <summary>
        /// 根据用户名编号查询配送员信息
        /// </summary>
        /// <param name="id">配送员工号</param>
        /// <param name="is_use">true:启用,false:禁用</param>
        /// <returns></returns>
        public List<DeliveryStaffDTO> QueryDeliveryStaffById(string id, bool is_use, string branchNo)
        {
            //查询条件集合
            var conditions = new List<Expression<Func<t_rm_delivery_staff, bool>>>();
            // An empty or whitespace-only id returns null, not an empty list, so callers must
            // check for null.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The trimmed id is matched as a substring, so "12" matches both "0012" and
                // "1234".
                conditions.Add(e => e.id.Contains(id.Trim()));
            }
            else
            {
                return null;
            }
            conditions.Add(e => e.is_use == is_use);
            // Branch "0000" skips the branch filter and returns staff of every branch. Any other
            // branch keeps only rows whose branch_no equals it exactly.
            if (branchNo != "0000")
            {
                conditions.Add(e => e.branch_no == branchNo);
            }

            // Rows come back ordered by id, with padding trimmed from names.
            var result = Repository.Query(conditions, e => e.id).Select(o => new DeliveryStaffDTO() { id = o.id, name = o.name.Trim() });
            return result.ToList();
        }

        /// <summary>
        /// 查询配送员列表
        /// </summary>
        /// <param name="query">支持工号，名称查询</param>
        /// <param name="is_use">true:启用,false:禁用</param>
        /// <param name="pageIndex">页号</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="branchNo">当前酒店编码</param>
        /// <param name="total">返回总行数</param>
        /// <returns></returns>
        public List<DeliveryStaffDTO> QueryDeliveryStaffs(string query, bool is_use, int? pageIndex, int? pageSize, string branchNo, out int total)
        {
            //查询条件集合
            var conditions = new List<Expression<Func<t_rm_delivery_staff, bool>>>();

            // A blank query adds no text filter, so every staff row passing the is_use and branch
            // filters is paged.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                conditions.Add(e => e.id.Contains(query.Trim()) || e.name.Contains(query.Trim()));
            }
            conditions.Add(e => e.is_use == is_use);
            if (branchNo != "0000")
            {
                // Unlike QueryDeliveryStaffById, rows whose branch_no is "ALL" also match, so
                // shared staff appear under every branch.
                conditions.Add(e => e.branch_no.Equals(branchNo) || e.branch_no.Equals("ALL"));
            }

            // Repository.Query fills total alongside the page it returns.
            var result = Repository.Query(conditions, e => e.id, true, pageIndex, pageSize, out total).Select(e => new DeliveryStaffDTO { id = e.id, name = e.name.Trim() });

            return result.ToList();

        }

        /// <summary>
        /// 根据编号查询pos前台柜号
        /// </summary>
        /// <param name="id">柜台编号</param>
        /// <returns></returns>
        public List<RmCounterInfoDTO> QueryRmCounterInfoById(string id, string branchNo, string status, string currentOperId)
        {
            // A blank id returns null, while an id with no match returns an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(status))
            {
                // A missing status defaults to "1", the same value the keyword search maps the 开启
                // description to.
                status = 1.ToString();
            }
            // The counter id must match exactly here, unlike the substring matching in the staff
            // queries.
            var result = Repository.t_rm_counter.Where(b => (b.sale_status == status) && (b.counter_id == id)).ToList();
            if (result == null || result.Count<t_rm_counter>() < 1)
            {
                return new List<RmCounterInfoDTO>();
            }
            return result.Select(p => new RmCounterInfoDTO()
            {
                counter_id = p.counter_id,
                counter_name = p.counter_name,
                sale_status = p.sale_status,
                memo = p.memo
            }).ToList();

        }

        /// <summary>
        /// 查询pos前台柜台信息
        /// </summary>
        /// <returns></returns>
        public List<RmCounterInfoDTO> QueryRmCounters(string branchNo, string status, string currentOperId, string queryKeyWord)
        {
            if (string.IsNullOrWhiteSpace(status))
            {
                status = 1.ToString();
            }
            var result = Repository.t_rm_counter.Where(b => (b.sale_status == status));
            if (!string.IsNullOrWhiteSpace(queryKeyWord))
            {
                var keyVal = queryKeyWord.Trim();
                // A keyword equal to the 开启 or 关闭 description becomes "1" or "0" so it can match
                // sale_status. This check compares the untrimmed keyword. The value is still also
                // matched against id and name: with status "1" and keyword 关闭, keyVal is "0", so
                // open counters whose id or name contains "0" are returned.
                if (queryKeyWord == EnumExtension.GetDescription(ESaleStatus.开启))
                {
                    keyVal = 1.ToString();
                }
                else if (queryKeyWord == EnumExtension.GetDescription(ESaleStatus.关闭))
                {
                    keyVal = 0.ToString();
                }
                result = result.Where(t => (t.counter_id.Contains(keyVal) || t.counter_name.Contains(keyVal) || t.sale_status.Contains(keyVal)));
            }


            // Count runs a separate count query before the projection query.
            if (result == null || result.Count<t_rm_counter>() < 1)
            {
                return new List<RmCounterInfoDTO>();
            }
            return result.Select(p => new RmCounterInfoDTO()
            {
                counter_id = p.counter_id,
                counter_name = p.counter_name,
                sale_status = p.sale_status,
                memo = p.memo
            }).ToList();

        }

        /// <summary>
        /// 查询抵用类型列表
        /// </summary>
        /// <param name="query">支持名称查询</param>
        /// <param name="pageIndex">页号</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="total">返回总行数</param>
        /// <returns></returns>
        public List<DeductTypeDTO> QueryDeductTypes(string query, string tradeVersions, int? pageIndex, int? pageSize, out int total)
        {
            //查询条件集合
            var conditions = new List<Expression<Func<t_vip_saleman_deduct_type, bool>>>();

            if (!string.IsNullOrEmpty(query.Trim()))
            {
                conditions.Add(e => e.deduct_no.Contains(query.Trim()) || e.deduct_name.Contains(query.Trim()));
            }
            // Deduct type "0002" is hidden unless tradeVersions is "2". Types "0014" and "0015"
            // are excluded in every case.
            if (tradeVersions != "2")
            {
                conditions.Add(e => e.deduct_no != "0002");
            }
            conditions.Add(e => e.deduct_no != "0014" && e.deduct_no != "0015");


            // Results are ordered by deduct_no, which becomes the DTO id.
            var result = Repository.Query(conditions, e => e.deduct_no, true, pageIndex, pageSize, out total).Select(e => new DeductTypeDTO { id = e.deduct_no, name = e.deduct_name });

            return result.ToList();

        }

        

    }
}
