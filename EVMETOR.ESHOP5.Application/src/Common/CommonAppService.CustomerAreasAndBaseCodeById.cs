/*
 * Supplies dropdown data. One method returns customer-area classes one tree level at a time, keyed
 * by a parent id. The other looks up code rows by id, choosing the fabric, lining, price-feature
 * or general base-code table from typeNo. Both shape rows into id/name DTOs and run the query with
 * ToList.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 通用帮助应用服务
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {
        #region 客户地区信息下拉框
        /// <summary>
        /// 查询客户地区信息
        /// </summary>
        /// <param name="pid">父级节点的id</param>
        public List<CustomerAreaDTO> QueryCustomerAreas(string pid)
        {
            var data = Repository.t_bd_supcust_cls.Where(e => e.supcust_flag == "C");
            // pid must not be null, since Trim is called on it; a blank or whitespace-only pid
            // selects the top level, meaning rows whose parent is null or empty.
            if (string.IsNullOrEmpty(pid.Trim()))
            {
                data = data.Where(e => e.supcust_cls_parent == null || e.supcust_cls_parent == "");
            }
            else
            {
                data = data.Where(e => e.supcust_cls_parent == pid.Trim());
            }
            // Ordered by class number; the label wraps the trimmed number in brackets, e.g. number
            // "01 " and name "East" give "[01]East", while id keeps the untrimmed number.
            var result = data.OrderBy(p => p.supcust_clsno).Select(p => new CustomerAreaDTO()
            {
                id = p.supcust_clsno,
                name = "[" + p.supcust_clsno.Trim() + "]" + p.supcust_clsname
            });
            return result.ToList();
        }
        #endregion

        #region 代码基础设置帮助中心下拉加载数据QueryBaseCodeById(string id,string typeNo)
        /// <summary>
        /// 代码基础设置帮助中心下拉加载数据
        /// </summary>
        /// <param name="id">code_id</param>
        /// <param name="typeNo">type_no</param>
        public List<BaseCodeDTO> QueryBaseCodeById(string id, string typeNo)
        {
            // A blank or whitespace-only id returns null rather than an empty list; id must not be
            // null, since Trim is called on it.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;              
            //加载面料
            if (string.Equals(typeNo, "Fabric"))
            {
                // The fabric, lining and price branches match id exactly and untrimmed, so an id
                // with surrounding spaces finds nothing.
                var result = Repository.t_bd_fabric_code
                             .Where(o => o.fabric_id == id)
                             .Select(o => new BaseCodeDTO()
                             {
                                 id = o.fabric_id,
                                 name = o.fabric_name
                             });
                return result.ToList();
            }
            //加载里料
            else if (string.Equals(typeNo, "Lining"))
            {
                var result = Repository.t_bd_lining_code
                             .Where(o => o.lining_id == id)
                             .Select(o => new BaseCodeDTO()
                             {
                                 id = o.lining_id,
                                 name = o.lining_name
                             });
                return result.ToList();
            }
            //价格特征代码
            else if (string.Equals(typeNo, "Price"))
            {
                var result = Repository.t_bd_price_feature_code
                             .Where(o => o.price_feature_id == id)
                             .Select(o => new BaseCodeDTO()
                             {
                                 id = o.price_feature_id,
                                 name = o.price_feature_name
                             });
                return result.ToList();
            }
            //加载基础代码
            else
            {
                // Base codes match by substring on the trimmed id, e.g. "01" matches both "A01"
                // and "0105".
                var result = Repository.t_bd_base_code
                             .Where(o => o.code_id.Contains(id.Trim()));
                if (!string.IsNullOrEmpty(typeNo))
                {
                    // Only a non-empty typeNo narrows the rows, and only then is ordering by
                    // code_id applied.
                    result = result.Where(p => p.type_no == typeNo).OrderBy(p => p.code_id);
                }
                // Both id and name are trimmed here, unlike the other branches.
                return result.Select(q => new BaseCodeDTO()
                {                 
                     id = q.code_id.Trim(),
                     name = q.code_name.Trim(),
                }).ToList();  
            }           
        }
        #endregion
    }
}
