/*
 * Returns item classes as id, name and parent DTOs, filtered by a class number and a free-text
 * term and optionally paged. The filter conditions are first collected as expression predicates so
 * that either query path can apply them. When the operator is not 1001, price data authorization
 * is enabled and the operator's first data right is partial edit, classes are limited to those
 * whose number begins with a granted data number, and ordering and paging are done inline.
 * Otherwise the filters, ordering key and paging go to the repository's Query helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data;
using Evmetor.Payments;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using System.Web;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Drawing.Imaging;


namespace EVMETOR.ESHOP5.Application.Common
{
   public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// Both strings are trimmed before their empty check, so they must not be null. On the
        /// grant path, total is counted only when both pageIndex and pageSize are given; otherwise
        /// it stays 0.
        /// </summary>
        public List<ItemClassDTO> QueryItemCls(string currentOperId, string strClsNo, string strClsQuery, int? pageIndex, int? pageSize,out int total)
        {

            //数据权限筛选
            List<Expression<Func<t_bd_item_cls, bool>>> exque = new List<Expression<Func<t_bd_item_cls, bool>>>();
            if (!string.IsNullOrEmpty(strClsNo.Trim()))
            {
                // Matches the class itself plus classes whose parent code starts with strClsNo,
                // e.g. "01" returns "01" and children whose parent is "01" or "0102". Classes with
                // a null or empty parent are kept only through the equality test.
                exque.Add(p => p.item_clsno.Equals(strClsNo.Trim()) || (p.cls_parent.StartsWith(strClsNo.Trim()) && !(p.cls_parent == null ? "" : p.cls_parent).Equals("")));//查询父类,0级类时不让它显示在查询其他的类的情况下
            }
            if (!string.IsNullOrEmpty(strClsQuery.Trim()))
            {
                exque.Add(p => p.item_clsno.Contains(strClsQuery.Trim()) || p.item_clsname.Contains(strClsQuery.Trim()));
            }
            bool dataGrant = false;
            if (currentOperId.Trim() != "1001" && _sysSet.UsePriceDataAuthorization())
            {
                var list = _operGrant.GetDataRights(currentOperId.Trim());
                if (list != null && list.Count > 0)
                {
                    // Only the first returned data right decides whether the grant filter is used.
                    if (list[0].dataRightType == DataRightType.PartDataEdit)
                    {
                        var dataList = list[0].typeList.ToArray();
                        dataGrant = true;

                    }
                }

            }
            IQueryable<t_bd_item_cls> query = null;
            if (dataGrant)
            {
                var queryr = Repository.t_sys_oper_data_grant.AsQueryable()
                .Where(e => e.data_grant == "1" && e.data_type == "0" && e.oper_id == currentOperId.Trim());

                // Cross-joins each class with the operator's grant rows and keeps classes whose
                // number begins with a granted data_no, e.g. grant "01" keeps "01" and "0103".
                // Distinct removes repeats when several grants match one class.
                query = Repository.t_bd_item_cls.AsQueryable()
                .SelectMany(j => queryr, (j, r) => new { j = j, r = r })
                .Where(t => t.j.item_clsno.Substring(0, t.r.data_no.Trim().Length) == t.r.data_no.Trim())
                .Select(gc => gc.j)
                .Distinct();

                total = 0;
                if (exque != null)
                {
                    exque = exque.Where(w => w != null).ToList();
                    foreach (var ex in exque)
                    {
                        query = query.Where(ex);
                    }
                }
                //处理分页问题
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    total = query.Count();
                }
                // Ordering must come before Skip and Take so that pages are stable.
                query = query.OrderBy(e => e.item_clsno);
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    // Page numbers start at 1: pageIndex 2 with pageSize 20 skips 20 rows and
                    // takes the next 20.
                    query = query.Skip<t_bd_item_cls>(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                }
            }
            else
            {
                query = Repository.Query(exque, e => e.item_clsno, true, pageIndex, pageSize, out total);
            }

            // The query runs here, and only the number, name and parent are copied into each DTO.
            var items = query
                .Select(c => new ItemClassDTO { id = c.item_clsno, name = c.item_clsname, pid = c.cls_parent })
                .ToList();

            return items;
        }
    }
}
