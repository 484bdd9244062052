/*
 * Exposes fabric records through the generic base controller, backed by a ClothFabricAppService,
 * and builds the DTO filter that a keyword in the JSON query body produces.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Bas.ClothProperty
{
    /// <summary>
    /// 布种控制器类
    /// </summary>
    public class ClothFabricController : BaseInfoController<ClothFabricListDTO, ClothFabricDetailDTO,t_bd_fabric_code>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ClothFabricController()
            : base(new ClothFabricAppService()) { }

        #region  继承的 CRUD 操作

        protected override List<Expression<Func<ClothFabricListDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var whereLambda = new List<Expression<Func<ClothFabricListDTO, bool>>>();

            if (data != null && data["keyword"] != null)
            {
                // A null keyword becomes empty, and a keyword that is blank after trimming adds no
                // filter.
                string keyword = (data["keyword"].ToObject<string>() ?? string.Empty).Trim();
                if (!String.IsNullOrEmpty(keyword))
                {
                    // One keyword is tested as a substring of id, name and operator name, so "cot"
                    // matches a record when any of the three contains it.
                    whereLambda.Add(t => t.fabric_id.Contains(keyword) || t.fabric_name.Contains(keyword) || t.oper_name.Contains(keyword));
                }
            }

            return whereLambda;
        }


        #endregion

    }
}
