/*
 * Builds lookup lists of branch areas and of customer or supplier classes, all shaped as
 * BranchAreaDTO items with trimmed id and name. Each method turns its non-blank inputs into LINQ
 * filter expressions, passes them to the repository's Query ordered by class number, then projects
 * the rows. The two list queries page their results and report a count through total. The two ById
 * methods return unpaged matches of a class-number fragment, split by supcust_flag "C" or "S".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        //strBranchAreaNo 省市区的主键
        //检索门店地区
        //地区查询(key)
        public List<BranchAreaDTO> QueryBranchAreas(bool isArea, string areaNo, string strBranchAreaNo, string strBranchAreaQuery, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>> where = new List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>>();

            // Each string parameter is trimmed before it is checked, so passing null for any of
            // them throws rather than skipping the filter. Every non-blank input adds one
            // expression to where.
            if (!string.IsNullOrEmpty(strBranchAreaNo.Trim()))
            {
                where.Add(p => p.branch_clsno.Contains(strBranchAreaNo.Trim()));
            }
            //查询条件
            if (!string.IsNullOrEmpty(strBranchAreaQuery.Trim()))
            {
                where.Add(p => p.branch_clsno.Contains(strBranchAreaQuery.Trim()) || p.branch_clsname.Contains(strBranchAreaQuery.Trim()));
            }
            //地区查询
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                where.Add(p => p.branch_clsno.Equals(areaNo.Trim()) || p.branch_cls_parent.Contains(areaNo.Trim()));
            }
            IQueryable<t_bd_branch_area> listBranchArea = base.Repository.Query<t_bd_branch_area, string>(where, e => e.branch_clsno, true, pageIndex, pageSize, out total);
            IQueryable<t_bd_branch_area> branchAreaList = listBranchArea;
            // Root areas with a null or empty parent get pid "" instead of null. The projection is
            // deferred and only runs when ToList is called.
            var jsonBranchAreaList = branchAreaList.Select(t => new BranchAreaDTO
            {
                id = t.branch_clsno.Trim(),
                name = t.branch_clsname.Trim(),
                pid = string.IsNullOrEmpty(t.branch_cls_parent) ? "" : t.branch_cls_parent.Trim(),
            });

            return jsonBranchAreaList.ToList();
        }

        public List<BranchAreaDTO> QueryCusAreasById(bool isArea, string areaNo, string id)
        {
            // A blank id returns null, not an empty list, so callers must check for null. A null
            // id throws.
            if (String.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            // Contains matches anywhere in the number, so id "02" matches both "02" and "1020".
            // Flag "C" keeps only customer classes.
            IQueryable<t_bd_supcust_cls> ListSupplier = base.Repository.Query<t_bd_supcust_cls, string>(e => e.supcust_clsno.Contains(id.Trim()) &&
            e.supcust_flag == "C"
            , e => e.supcust_clsno, true);

            var JsonBranchSupplierDorshipReasonList = ListSupplier
                .OrderBy(b => b.supcust_clsno)
                .Select(b => new BranchAreaDTO
                {
                    id = b.supcust_clsno.Trim(),
                    name = b.supcust_clsname.Trim()
                });

            return JsonBranchSupplierDorshipReasonList.ToList();
        }




        public List<BranchAreaDTO> QueryCusAreas(string query, int? pageIndex, int? pageSize, out int total)
        {

            List<System.Linq.Expressions.Expression<Func<t_bd_supcust_cls, bool>>> where = new List<System.Linq.Expressions.Expression<Func<t_bd_supcust_cls, bool>>>();
            where.Add(e => e.supcust_flag == "C");

            // With a blank query, only the customer flag filter remains, so all customer classes
            // are paged.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                where.Add(p => p.supcust_clsno.Contains(query.Trim()) || p.supcust_clsname.Contains(query.Trim()));
            }
            IQueryable<t_bd_supcust_cls> list = base.Repository.Query<t_bd_supcust_cls, string>(where, e => e.supcust_clsno, true, pageIndex, pageSize, out total);
            IQueryable<t_bd_supcust_cls> branchAreaList = list;
            var jsonBranchAreaList = branchAreaList.Select(t => new BranchAreaDTO
            {
                id = t.supcust_clsno.Trim(),
                name = t.supcust_clsname.Trim(),
            });

            return jsonBranchAreaList.ToList();
        }

        /// <summary>
        /// 获取xunh要查询的供应商地区
        /// </summary>
        public List<BranchAreaDTO> QuerySupAreasById(bool isArea, string areaNo, string id)
        {
            if (String.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            // This works the same way as the customer lookup above, except that flag "S" keeps
            // only supplier classes.
            IQueryable<t_bd_supcust_cls> ListSupplier = base.Repository.Query<t_bd_supcust_cls, string>(e => e.supcust_clsno.Contains(id.Trim()) &&
            e.supcust_flag == "S"
            , e => e.supcust_clsno, true);

            var JsonBranchSupplierDorshipReasonList = ListSupplier
                .OrderBy(b => b.supcust_clsno)
                .Select(b => new BranchAreaDTO
                {
                    id = b.supcust_clsno.Trim(),
                    name = b.supcust_clsname.Trim()
                });

            return JsonBranchSupplierDorshipReasonList.ToList();
        }
    }
}
