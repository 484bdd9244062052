/*
 * A list query response that can carry its results as a typed list, as a DataTable, or both. It
 * also has an optional typed sum row and free-form extra fields.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Data;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 一般列表查询响应
    /// </summary>
    /// <typeparam name="T">DTO类型</typeparam>
    public class QueryListResponseDTO<T> : BaseResponseDTO
    {
        /// <summary>
        /// Only data and rows get non-null defaults. sum stays default(T), Type stays null and
        /// otherInfo stays null until a caller sets them.
        /// </summary>
        public QueryListResponseDTO()
        {
            data = new List<T>();
            rows = new DataTable();
        }
        /// <summary>
        /// 列表数据
        /// </summary>
        public List<T> data { get; set; }

        /// <summary>
        /// DataTable
        /// </summary>
        public DataTable rows { get; set; }

        /// <summary>
        /// 合计
        /// </summary>
        public T sum { get; set; }

        public string Type { set; get; }
        /// <summary>
        /// Extra loosely typed values, null unless assigned.
        /// </summary>
        public List<object> otherInfo { get; set; }
    }
}
