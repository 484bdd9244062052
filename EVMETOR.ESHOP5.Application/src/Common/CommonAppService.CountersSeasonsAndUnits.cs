/*
 * Provides three paged lookups that return id and name pairs: one for counters, one for seasons,
 * and one for units from the base code table. Each method collects filter expressions in a list
 * and passes them to Repository.Query. The repository call also gets a sort key, the flag true,
 * the optional page index and size, and an out parameter for the total. The returned rows are then
 * projected into small DTOs. The three methods share no state, so they can be called in any order.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Linq;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Drawing.Imaging;
using EVMETOR.ISHOP4.BLL;
using System.Data.Entity.SqlServer;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Quartz.Impl.Matchers;
using Quartz.Impl;
using Quartz;


namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共应用服务
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {
        #region 获取业务数据

        /// <summary>
        /// 根据档口查询
        /// </summary>
        /// <param name="queryText"></param>
        /// <param name="currentOperId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<ItemCounterDTO> QueryCounter(string queryText, string currentOperId, int? pageIndex, int? pageSize, out int total)
        {
            // The filters are gathered in a list so that Repository.Query receives all conditions
            // together; an empty list puts no condition on the counters.
            List<Expression<Func<t_rm_counter, bool>>> whereLambdas = new List<Expression<Func<t_rm_counter, bool>>>();
            // queryText must not be null, because Trim is called on it before any check. A blank
            // or whitespace-only text adds no filter, so every counter is paged.
            if (!string.IsNullOrEmpty(queryText.Trim()))
            {
                // The search is a substring match on either column. For example, the text " 01 "
                // is trimmed to "01" and matches any id or name that contains "01".
                whereLambdas.Add(p => p.counter_id.Contains(queryText.Trim()) || p.counter_name.Contains(queryText.Trim()));
            }
            // total is set by the repository call, and the rows are ordered by counter_id.
            var query = Repository.Query(whereLambdas, e => e.counter_id, true, pageIndex, pageSize, out total);
            // ToList runs the projection right away, so the caller receives a finished list.
            var query1 = query.Select(c => new ItemCounterDTO
            {
                id = c.counter_id,
                name = c.counter_name
            }).ToList();
            return query1;
        }

        /// <summary>
        /// 查询季节
        /// </summary>
        /// <param name="queryText"></param>
        /// <param name="currentOperId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<ItemBrandDTO> QuerySeasons(string queryText, string currentOperId, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_bd_season_code, bool>>> whereLambdas = new List<Expression<Func<t_bd_season_code, bool>>>();
            // The same null and blank rules apply here as in QueryCounter.
            if (!string.IsNullOrEmpty(queryText.Trim()))
            {
                whereLambdas.Add(p => p.season_id.Contains(queryText.Trim()) || p.season_name.Contains(queryText.Trim()));
            }
            // Seasons are sorted by season_id and paged with the same arguments as counters.
            var query = Repository.Query(whereLambdas, e => e.season_id, true, pageIndex, pageSize, out total);
            var query1 = query.Select(c => new ItemBrandDTO
            {
                id = c.season_id,
                name = c.season_name
            }).ToList();
            return query1;
        }

        /// <summary>
        /// 查询单位
        /// </summary>
        /// <param name="queryText"></param>
        /// <param name="currentOperId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<ItemUnitDTO> QueryUnit(string queryText, string currentOperId, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_bd_base_code, bool>>> whereLambdas = new List<Expression<Func<t_bd_base_code, bool>>>();
            // This condition is always added, so only base codes whose type_no equals "DW" are
            // returned, whatever the search text is.
            whereLambdas.Add(p => p.type_no == "DW");
            if (!string.IsNullOrEmpty(queryText.Trim()))
            {
                // The search condition is combined with the type condition above. A unit therefore
                // has to satisfy both of them.
                whereLambdas.Add(p => p.code_id.Contains(queryText.Trim()) || p.code_name.Contains(queryText.Trim()));
            }
            var query = Repository.Query(whereLambdas, e => e.code_id, true, pageIndex, pageSize, out total);
            var ienm = query.Select(c => new ItemUnitDTO
            {
                id = c.code_id,
                name = c.code_name
            }).ToList();
            return ienm;
        }
        #endregion
    }
}
