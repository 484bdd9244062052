/*
 * Builds the price-feature service's queries that turn t_bd_price_feature_code rows into list and
 * detail DTOs, converts DTOs back into entities for saving or deleting, and supplies the checks
 * run before insert, modify and delete. Both queries inner-join the operator table to fill
 * oper_name. Insert validation runs in a fixed order: the generic input check, then a duplicate-id
 * lookup, then the base class check.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common.Extensions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 价格因子信息服务类。
    /// 主模型。
    /// </summary>
    public partial class ClothPriceFeatureService : BaseInfoAppService<ClothPriceFeatureDTO, ClothPriceFeatureDetailDTO, t_bd_price_feature_code>
    {
        protected override IQueryable<ClothPriceFeatureDTO> CreateBaseEntityDTO(IQueryable<t_bd_price_feature_code> entities)
        {
            // The inner join on oper_id drops any price feature whose oper_id has no row in
            // t_sys_operator, rather than returning it with an empty name.
            return from e in entities
                   join rs in Repository.t_sys_operator on e.oper_id equals rs.oper_id
                   select new ClothPriceFeatureDTO()
                   {
                       price_feature_id = e.price_feature_id,
                       price_feature_name = e.price_feature_name,
       					   memo = e.memo,
       					   oper_id = e.oper_id,
       					   oper_name = rs.oper_name,
       					   oper_date = e.oper_date
                   };
        }

        protected override IQueryable<ClothPriceFeatureDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_price_feature_code> entities)
        {
            // Same join as the list query, so the detail view likewise omits rows without a
            // matching operator.
            return from e in entities
                   join o in Repository.t_sys_operator on e.oper_id equals o.oper_id
                   select new ClothPriceFeatureDetailDTO()
                   {
                       price_feature_id = e.price_feature_id,
                       price_feature_name = e.price_feature_name,
                       memo = e.memo,
                       oper_id = e.oper_id,
                       oper_date = e.oper_date,
                       oper_name = o.oper_name
                   };
        }

        protected override t_bd_price_feature_code CreateEntity(ClothPriceFeatureDetailDTO dto, string operId)
        {
            // Operator id and date are copied from the DTO as given, alongside the key, name and
            // memo.
            t_bd_price_feature_code entity = new t_bd_price_feature_code()
            {
                oper_id = dto.oper_id,
                oper_date = dto.oper_date,
                price_feature_id = dto.price_feature_id,
                price_feature_name = dto.price_feature_name,
                memo = dto.memo
            };

            return entity;
        }

        protected override t_bd_price_feature_code CreateEntityForDelete(ClothPriceFeatureDTO dto)
        {
            // Only the key is set, because deleting needs nothing but price_feature_id to identify
            // the row.
            t_bd_price_feature_code entity = new t_bd_price_feature_code()
            {
                price_feature_id = dto.price_feature_id
            };

            return entity;
        }

        protected override bool ValidateBeforeInsert(t_bd_price_feature_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // If the generic check fails, it has already filled message, and the method returns
            // before any database query runs.
            if (!ValidCustomberInput<t_bd_price_feature_code>.ValidateInput(entity, ref message))
            {
                return false;
            }

            // Any existing row with the same id rejects the insert. For example, inserting id 01
            // when 01 is already stored returns false with a message naming 01.
            var exist = from t in Repository.t_bd_price_feature_code
									          where t.price_feature_id.Equals(entity.price_feature_id)
										        select t;
            if (exist.Count() > 0)
            {
                message = string.Format("已存在编码[{0}]！", entity.price_feature_id);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        protected override bool ValidateBeforeModify(t_bd_price_feature_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // No duplicate-id lookup is made here, since the edited row's own id would always
            // match itself.
            if (!ValidCustomberInput<t_bd_price_feature_code>.ValidateInput(entity, ref message))
            {
                return false;
            }

            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }

        protected override bool ValidateBeforeDelete(t_bd_price_feature_code entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Delete adds no checks of its own and leaves the decision entirely to the base class.
            return base.ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref message);
        }
    }
}
