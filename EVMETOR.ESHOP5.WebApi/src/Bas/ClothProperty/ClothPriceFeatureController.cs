/*
 * Exposes price feature records through the generic base controller, backed by a
 * ClothPriceFeatureService. The DTO filter builder can add an exact price_feature_id filter and a
 * keyword filter, each as its own list entry. The entity filter builder adds only the exact id to
 * the base class's list. ValidClothPriceFeature checks that the request body has the id key and a
 * non-blank name.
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
    /// 价格特征控制器类
    /// </summary>
    public class ClothPriceFeatureController : BaseInfoController<ClothPriceFeatureDTO, ClothPriceFeatureDetailDTO,t_bd_price_feature_code>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ClothPriceFeatureController()
            : base(new ClothPriceFeatureService()) { }


        #region  继承的 CRUD 操作


        protected override List<Expression<Func<ClothPriceFeatureDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var whereLambda = new List<Expression<Func<ClothPriceFeatureDTO, bool>>>();

            if (data != null && data["price_feature_id"] != null)
            {
                // Exact match on the trimmed id; a blank id adds nothing here, and a keyword can
                // still add its own filter.
                string pricefeatureId = data["price_feature_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(pricefeatureId))
                {
                    whereLambda.Add(t => t.price_feature_id == pricefeatureId);
                }                
            }
            // Checked separately from the id, so a body that has both yields two entries in the
            // list.
            if (data != null && data["keyword"] != null)
            {
                string keyword = (data["keyword"].ToObject<string>() ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(keyword))
                {
                    // Substring match across id, name and operator name; e.g. keyword "A1" matches
                    // id "PA1" or any name containing "A1".
                    whereLambda.Add(t => t.price_feature_id.Contains(keyword) || t.price_feature_name.Contains(keyword)
                    || t.oper_name.Contains(keyword));
                }
            }

            return whereLambda;
        }

        protected override List<Expression<Func<t_bd_price_feature_code, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Extends the base list; unlike the DTO builder, it ignores keyword for entity
            // queries.
            var whereLambda = base.CreateQueryEntityWhereExpression(data);

            if (data != null && data["price_feature_id"] != null)
            {
                string pricefeatureId = data["price_feature_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(pricefeatureId))
                {
                    whereLambda.Add(t => t.price_feature_id == pricefeatureId);
                }                
            }
            return whereLambda;
        }


        #endregion

        /// <summary>
        /// 验证价格特征代码
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<ClothPriceFeatureDTO> ValidClothPriceFeature([FromBody]JObject data)
        {
            var response = new QueryOneResponseDTO<ClothPriceFeatureDTO>();

            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // The id only has to exist as a key and its value is not inspected, while the name
                // below must also be non-blank.
                if (data["price_feature_id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "price_feature_id");
                    return response;
                }
                // Appending "" turns the token into its text, so a name that is empty or only
                // whitespace fails the check.
                if (data["price_feature_name"] == null || string.IsNullOrWhiteSpace(data["price_feature_name"]+""))
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "price_feature_name");
                    return response;
                }

                // When every check passes, the response is returned unchanged, so in this method
                // only the failure paths set success and message.
                return response;
            }
            catch (Exception ex)
            {
                // Exceptions become a failure response that carries the exception message.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
