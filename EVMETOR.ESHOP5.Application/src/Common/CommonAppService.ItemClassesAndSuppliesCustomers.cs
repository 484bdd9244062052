/*
 * Looks up item class rows and supplier/customer rows and returns them as DTO lists. The two class
 * queries share a data-rights step: unless the operator id is "1001" or the price data
 * authorization setting is off, the operator's first rights entry decides access. If no rights are
 * found, the method returns null. If that entry is of type 按分类, results are restricted to class
 * numbers that begin with a granted prefix. The supplier/customer query has no rights step and
 * pages only when both paging values are given.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 查询商品父分类
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="currentOperId"></param>
        /// <returns></returns>
        public List<ItemClassDTO> QueryItemClsParents(string pid, string currentOperId)
        {
            var query = base.Repository.t_bd_item_cls.AsQueryable();
            // Any rights entry type other than 按分类 leaves the query unfiltered.
            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization())
            {
                var rights = _operGrant.GetDataRights(currentOperId.Trim());
                if (rights != null && rights.Count > 0)
                {
                    if (rights[0].dataRightType == DataRightType.按分类)
                    {
                        var rightStr = rights[0].typeList.ToArray();
                        var queryr = base.Repository.t_sys_oper_data_grant.Where(e => e.data_grant == "1" && e.data_type == "0" && e.oper_id == currentOperId.Trim());
                        // Cross-joins classes with the operator's grant rows, keeping a class when
                        // its number starts with a grant's trimmed code; a class matching two
                        // codes can appear twice.
                        query = from j in query from r in queryr where j.item_clsno.Substring(0, r.data_no.Trim().Length) == r.data_no.Trim() select j;
                    }
                }
                else
                {
                    // Null, not an empty list, signals that the operator has no data rights.
                    return null;
                }
            }

            if (string.IsNullOrEmpty(pid.Trim()))
            {
                // A null parent is mapped to "" so rows with a null or empty parent both count as
                // top-level classes.
                query = query.Where(e => (e.cls_parent == null ? "" : e.cls_parent) == "");
            }
            else
            {
                query = query.Where(e => e.cls_parent == pid);
            }

            var list = query.OrderBy(c => c.item_clsno).Select(c => new ItemClassDTO
             {
                 id = c.item_clsno,
                 name = c.item_clsname,
                 pid = c.cls_parent
             });

            return list.ToList();
        }
        /// <summary>
        /// 根据分类编号检索分类
        /// </summary>
        /// <param name="clsno"></param>
        /// <param name="currentOperId"></param>
        /// <returns></returns>
        public List<ItemClassDTO> QueryClassByClsNo(string clsno, string currentOperId)
        {
            if (string.IsNullOrEmpty(clsno.Trim()))
            {
                return null;
            }
            // Substring match, so "01" also finds "1012".
            var query = base.Repository.t_bd_item_cls.Where(e => e.item_clsno.Contains(clsno.Trim()));
            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization())
            {
                var rights = _operGrant.GetDataRights(currentOperId.Trim());
                if (rights != null && rights.Count > 0)
                {
                    if (rights[0].dataRightType == DataRightType.按分类)
                    {
                        var rightStr = rights[0].typeList.ToArray();
                        // Keeps a class when it starts with any granted prefix; an empty prefix
                        // list keeps nothing.
                        query = query.Where(e => rightStr.Any(x => e.item_clsno.StartsWith(x)));
                    }
                }
                else
                {
                    return null;
                }
            }
            var list = query.OrderBy(c => c.item_clsno).Select(c => new ItemClassDTO
            {
                id = c.item_clsno,
                name = c.item_clsname,
                pid = c.cls_parent
            });

            return list.ToList();



        }

        /// <summary>
        /// 查询供应商客户
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<SupplyCustomerDTO> QuerySuppliesCustomers(string clsNo, string query, int? pageIndex, int? pageSize, out int total)
        {

            // Sorting by the flag descending puts rows flagged "S" before rows whose flag sorts
            // lower.
            var queryobj = base.Repository.t_bd_supcust_info.OrderByDescending(s => s.supcust_flag);

            var list = queryobj.Select(s => new SupplyCustomerDTO
            {
                id = s.supcust_no,
                name = s.sup_name,
                flag = s.supcust_flag == "S" ? "供应商" : "客户"
            });

            // Total stays 0 whenever paging is skipped, even though every row is returned.
            total = 0;

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Counted before Skip/Take so it reports all matching rows.
                total = list.Count();
                // Page numbers start at 1: pageIndex 3 with pageSize 20 skips 40 rows and takes
                // 20.
                list = list.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }

            return list.ToList();
        }
    }
}
