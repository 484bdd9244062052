/*
 * Adapts price feature codes to BaseInfoAppService. Each inserted or modified row is stamped with
 * the operator id and the current time, and lists sort by feature code.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// Cloth Property
    /// 价格特征应用服务类
    /// </summary>
    public partial class ClothPriceFeatureService : BaseInfoAppService<ClothPriceFeatureDTO, ClothPriceFeatureDetailDTO, t_bd_price_feature_code>
    {
        #region implemnet methods

        protected override void BeforeInsert(t_bd_price_feature_code entity, string operId, string operName, string branchNo, string branchName)
        {
            // The base hook runs first, so the operator id and time set below override anything it
            // writes to those fields.
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_id = operId;
            // DateTime.Now is local server time, not UTC.
            entity.oper_date = DateTime.Now;
        }


        protected override void BeforeModify(t_bd_price_feature_code entity, string operId, string operName, string branchNo, string branchName)
        {
            // The order is the same as on insert: base hook first, then the stamp, so every edit
            // carries the latest operator and time.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);

            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }

        protected override Expression<Func<ClothPriceFeatureDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<ClothPriceFeatureDTO, object>> expr = t => t.price_feature_id;
            return expr;
        }

        #endregion
    }
}
