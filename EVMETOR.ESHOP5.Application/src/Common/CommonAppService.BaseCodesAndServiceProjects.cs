/*
 * Looks up code tables for selection lists and returns id/name pairs as BaseCodeDTO, with both
 * values trimmed. QueryBaseCodes routes on typeNo: "Fabric", "Lining" and "Price" go to their own
 * tables, and any other value filters the general base code table by type_no. Each query collects
 * predicate expressions, passes them to Repository.Query with the table's key column as the sort
 * key, the paging values and the out total, and then maps the rows. The service project lookups
 * also restrict rows to the caller's branch unless the branch number is "0000".
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 查询基本码表数据
        /// </summary>
        /// <param name="query">编码/名称</param>
        /// <param name="typeNo">查询的码表类型</param>
        /// <param name="pageIndex">当前页，null则查全部</param>
        /// <param name="pageSize">每页行数，null则查全部</param>
        /// <returns>符合条件的码表数据和数量</returns>
        public List<BaseCodeDTO> QueryBaseCodes(string query
            , string typeNo, int? pageIndex, int? pageSize,
            out int total)
        {
            //处理面料和里料的查询
            if (string.Equals(typeNo, "Fabric"))
            {
                // string.Equals is ordinal and case-sensitive, so "fabric" is not routed here and
                // instead searches the base code table for type_no "fabric".
                return QueryFabrics(query, pageIndex, pageSize, out total);
            }
            else if (string.Equals(typeNo, "Lining"))
            {
                return QueryLinings(query, pageIndex, pageSize, out total);
            }
            else if (string.Equals(typeNo, "Price"))
            {
                return QueryPriceOption(query, pageIndex, pageSize, out total);
            }


            // Both query and typeNo are trimmed below, so neither may be null once this generic
            // path is reached.
            var iQueryableResult = new List<System.Linq.Expressions.Expression<Func<t_bd_base_code, bool>>>();

            //多个参数只要满足一个条件就返回数据
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // A query of only whitespace adds no condition, so every code of the type is
                // returned. Otherwise a row matches when the text occurs anywhere in its code or
                // its name, e.g. "12" matches code "A120".
                iQueryableResult.Add(e => e.code_id.Contains(query.Trim()) || e.code_name.Contains(query.Trim()));
            }

            //如果指定了typeno 则增加条件，表示为指定的类型。
            if (!string.IsNullOrEmpty(typeNo.Trim()))
            {
                // typeNo is trimmed before the comparison, so "Color " filters on type_no "Color".
                // A blank typeNo leaves the type unfiltered.
                iQueryableResult.Add(e => e.type_no == typeNo.Trim());
            }


            #region 分页数据

            // The code_id column is the sort key. Paging and the total count are handled by
            // Repository.Query, and the doc comment says a null page value returns everything.
            var list = Repository.Query<t_bd_base_code, string>(iQueryableResult, e => e.code_id, true, pageIndex, pageSize, out total);

            //给指定字段赋值
            return list.Select(e => new BaseCodeDTO
            {
                id = e.code_id.Trim(),
                name = e.code_name.Trim(),
            }).ToList();
            #endregion
        }

        /// <summary>
        /// 查询面料列表(增加查询条件的灵活性)
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        private List<BaseCodeDTO> QueryFabrics(string query
            , int? pageIndex, int? pageSize,
            out int total)
        {

            //添加查询条件
            var iQueryableResult = new List<System.Linq.Expressions.Expression<Func<t_bd_fabric_code, bool>>>();

            //多个参数只要满足一个条件就返回数据
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // This uses the same blank-query rule and code-or-name substring match as the base
                // code search, applied to fabric id and name.
                iQueryableResult.Add(e => e.fabric_id.Contains(query.Trim()) || e.fabric_name.Contains(query.Trim()));
            }

            #region 分页数据

            // Fabric rows are not filtered by any type and are sorted by fabric_id.
            var list = Repository.Query<t_bd_fabric_code, string>(iQueryableResult, e => e.fabric_id, true, pageIndex, pageSize, out total);

            //自动赋值面料数据
            var result = list.Select(e => new BaseCodeDTO
            {
                id = e.fabric_id.Trim(),
                name = e.fabric_name.Trim(),
            }).ToList();

            // Callers receive the same DTO shape as generic codes, so a fabric list is handled
            // like any other code list.
            return result;

            #endregion
        }


        /// <summary>
        /// 查询里料列表(增加查询条件的灵活性)
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        private List<BaseCodeDTO> QueryLinings(string query
            , int? pageIndex, int? pageSize,
            out int total)
        {

            //添加查询条件
            var iQueryableResult = new List<System.Linq.Expressions.Expression<Func<t_bd_lining_code, bool>>>();

            //多个参数只要满足一个条件就返回数据
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Lining id and name are matched by substring. A blank query returns all linings.
                iQueryableResult.Add(e => e.lining_id.Contains(query.Trim()) || e.lining_name.Contains(query.Trim()));
            }

            #region 分页数据

            // Lining rows are sorted by lining_id.
            var list = Repository.Query<t_bd_lining_code, string>(iQueryableResult, e => e.lining_id, true, pageIndex, pageSize, out total);

            //自动赋值里料数据
            var result = list.Select(e => new BaseCodeDTO
            {
                id = e.lining_id.Trim(),
                name = e.lining_name.Trim(),
            }).ToList();

            // The trimmed lining id and name fill the shared DTO fields.
            return result;

            #endregion
        }

        /// <summary>
        /// 查询加价选项列表(用于增加加价弹窗的查询条件的灵活性)
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        private List<BaseCodeDTO> QueryPriceOption(string query
            , int? pageIndex, int? pageSize,
            out int total)
        {

            //添加查询条件
            var iQueryableResult = new List<System.Linq.Expressions.Expression<Func<t_bd_price_feature_code, bool>>>();

            //多个参数只要满足一个条件就返回数据
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Price feature id and name are matched by substring. A blank query returns all
                // price features.
                iQueryableResult.Add(e => e.price_feature_id.Contains(query.Trim()) || e.price_feature_name.Contains(query.Trim()));
            }

            #region 分页数据

            // Price feature rows are sorted by price_feature_id.
            var list = Repository.Query<t_bd_price_feature_code, string>(iQueryableResult, e => e.price_feature_id, true, pageIndex, pageSize, out total);

            //自动赋值加价选项数据
            var result = list.Select(e => new BaseCodeDTO
            {
                id = e.price_feature_id.Trim(),
                name = e.price_feature_name.Trim(),
            }).ToList();

            // The trimmed price feature id and name fill the shared DTO fields.
            return result;

            #endregion
        }

        /// <summary>
        /// 通过编号查询门店所拥有的服务项目
        /// </summary>
        /// <param name="id"></param>
        /// <param name="loginBranchNo"></param>
        /// <returns></returns>
        public List<BaseCodeDTO> QueryServiceProjectById(string id, string loginBranchNo)
        {
            //返回项目的dto
            if (string.IsNullOrEmpty(id.Trim()))
                return null;
            // A blank id returns null rather than an empty list. The match is a substring match,
            // not an exact one, so id "01" also returns "S010".
            var items = Repository.t_rm_vip_storedinfo.Where(o => o.server_no.Contains(id.Trim()));
            // "0000" is compared against the untrimmed branch number, while the filter below trims
            // it, so "0000 " is still restricted to branch "0000".
            if (loginBranchNo != "0000")
            {
                items = items.Where(e => e.branch_no == loginBranchNo.Trim());
            }
            // The query runs at ToList and is neither paged nor sorted here.
            return items.Select(q => new BaseCodeDTO
            {
                id = q.server_no.Trim(),
                name = q.server_name.Trim(),
            }).ToList();
        }

        /// <summary>
        /// 查询门店服务项目
        /// </summary>
        /// <param name="query"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<BaseCodeDTO> QueryServiceProjects(string query,
            string loginBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            // This mirrors QueryBaseCodes but runs over the store service records.
            var iQueryableResult = new List<System.Linq.Expressions.Expression<Func<t_rm_vip_storedinfo, bool>>>();

            //多个参数只要满足一个条件就返回数据
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // A blank query adds no condition, so all of a branch's services are listed.
                iQueryableResult.Add(e => e.server_no.Contains(query.Trim()) || e.server_name.Contains(query.Trim()));
            }

            // Any branch other than "0000" adds a second condition that limits rows to that
            // branch.
            if (loginBranchNo != "0000")
            {
                iQueryableResult.Add(e => e.branch_no == loginBranchNo.Trim());
            }


            // Rows are sorted by server_no, and total receives the count that Repository.Query
            // reports.
            var list = Repository.Query<t_rm_vip_storedinfo, string>(iQueryableResult, e => e.server_no, true, pageIndex, pageSize, out total);

            //自动赋值门店的服务项目 
            var result = list.Select(e => new BaseCodeDTO
            {
                id = e.server_no.Trim(),
                name = e.server_name.Trim(),
            }).ToList();

            // Ids and names come back trimmed, in the same DTO shape as the other lookups.
            return result;
        }
    }
}
