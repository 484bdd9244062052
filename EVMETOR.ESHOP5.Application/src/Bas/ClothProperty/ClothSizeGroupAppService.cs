/*
 * Adapts size groups to BaseInfoAppService with a default sort by group id. It also removes single
 * sizes from a group by working directly on the shared Repository.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    public partial class ClothSizeGroupAppService : BaseInfoAppService<ClothSizeGroupDTO, ClothSizeGroupDetailDTO, t_bd_size_group>
    {
        #region implement methods

        protected override System.Linq.Expressions.Expression<Func<ClothSizeGroupDTO, object>> CreateDefaultOrderByExpression()
        {
            // Size group lists sort by size_group_id by default.
            System.Linq.Expressions.Expression<Func<ClothSizeGroupDTO, object>> expr = t => t.size_group_id;
            return expr;
        }

        /// <summary>
        /// 从规格组中移除一个规格
        /// </summary>
        /// <param name="sizeId"></param>
        /// <param name="sizeGroupId"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool DeleteSize(string sizeId, string sizeGroupId, ref string errMsg)
        {
            try
            {
                // The entity carries only the two keys that identify the membership row, so the
                // row is removed without being read first.
                t_bd_size_group_detail entity = new t_bd_size_group_detail
                {
                    size_id = sizeId,
                    size_group_id = sizeGroupId
                };
                this.Repository.Remove(entity);
                int rows = this.Repository.SaveChanges();
                // A false result with errMsg unchanged means no row matched; a false result with
                // errMsg set means the save threw.
                return rows > 0;
            }
            catch (Exception ex)
            {
                // Only the outer exception's message is kept.
                errMsg = ex.Message;
                return false;
            }
        }

        #endregion
    }
}
