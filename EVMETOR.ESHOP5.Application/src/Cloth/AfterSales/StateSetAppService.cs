/*
 * Maps after-sales state settings between DTOs and t_bd_base_code rows through the generic
 * BaseInfoAppService, which receives the entities these overrides build. Each entity built here is
 * tagged with type_no "ZT", the code type the after-sales query joins on for state names, which
 * keeps states apart from other base codes.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Cloth.AfterSales
{
    /// <summary>
    /// 联络单状态设置应用服务
    /// </summary>
    public partial class StateSetAppService : BaseInfoAppService<StateSetListDTO, StateSetDetailDTO, t_bd_base_code>
    {
        /// <summary>
        /// dto.type_no is not read; the type is forced to "ZT", so a detail DTO cannot move a code
        /// into another type.
        /// </summary>
        protected override t_bd_base_code CreateEntity(StateSetDetailDTO dto, string operId)
        {
            var entity = new t_bd_base_code()
            {
                type_no = "ZT",
                code_id = dto.code_id,
                code_name = dto.code_name,
                english_name = dto.english_name,
                code_type = dto.code_type,
                memo = dto.memo,
            };

            return entity;
        }

        /// <summary>
        /// The delete entity carries only type_no and code_id; every other column is left unset.
        /// </summary>
        protected override t_bd_base_code CreateEntityForDelete(StateSetListDTO dto)
        {
            var entity = new t_bd_base_code()
            {
                type_no = "ZT",
                code_id = dto.code_id
            };

            return entity;
        }

        protected override Expression<Func<StateSetListDTO, object>> CreateDefaultOrderByExpression()
        {
            // Lists sort by code_id unless another order is given.
            Expression<Func<StateSetListDTO, object>> defaultOrderExpression = t => t.code_id;
            return defaultOrderExpression;
        }
    }

    /// <summary>
    /// 联络单状态设置详情DTO
    /// </summary>
    public class StateSetDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// Carried on the DTO, but CreateEntity does not read it.
        /// </summary>
        public string type_no { get; set; }
        public string code_id { get; set; }
        public string code_name { get; set; }
        public string english_name { get; set; }
        public string code_type { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// 状态设置界面显示树
    /// </summary>
    public class StateSetTree
    {
        /// <summary>
        /// 状态id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 状态名
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// 第一级节点
        /// </summary>
        public List<StateSetTree> children { get; set; }
    }

    /// <summary>
    /// 联络单状态设置列表DTO
    /// </summary>
    public partial class StateSetListDTO : BaseEntityDTO
    {
        public string code_id { get; set; }
        public string code_name { get; set; }
        public string english_name { get; set; }
        public string code_type { get; set; }
        public string memo { get; set; }
    }
}
