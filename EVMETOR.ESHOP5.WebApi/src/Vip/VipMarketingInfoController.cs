/*
 * Exposes Web API actions for member marketing: listing member tags and coupon types, reading one
 * coupon type, and reading and saving the per-card-type "normal" gift settings for new, birthday
 * and referral members. Every action takes a JSON body, checks required keys in a fixed order,
 * calls the application service obtained by casting the base controller's service, and packs
 * either the result or an exception message into a response carrying success and message. Saving
 * fills nulls with defaults, stamps the operator, then validates each selected gift coupon before
 * the service writes and the stored settings are read back. The per-coupon validators throw on the
 * first broken rule, so the calling action's catch block turns the rule text into the response
 * message; ValidateCert runs the same validators for a single coupon.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 会员营销API控制器
    /// </summary>
    public class VipMarketingInfoController : BaseController
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public VipMarketingInfoController() : base(new VipMarketingInfoAppService())
        {
        }

        /// <summary>
        /// 会员营销应用服务引用
        /// </summary>
        VipMarketingInfoAppService AppService => (VipMarketingInfoAppService)this.BaseAS;
        /// <summary>
        /// 查询会员标签列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public List<JObject> QueryVipTypes([FromBody] JObject data)
        {
            // Errors are returned as a one-element list holding a success/message object, so a
            // caller tells an error from data rows by the presence of the "success" key.
            List<JObject> lstJ = new List<JObject>();
            JObject jObjResult = new JObject();

            try
            {
                // Keys are checked in the order data, rows, page; the first missing one decides
                // the message.
                if (data == null)
                {
                    jObjResult.Add("success", false);
                    jObjResult.Add("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data"));
                    lstJ.Add(jObjResult);

                    return lstJ;
                }

                if (data["rows"] == null)
                {
                    jObjResult.Add("success", false);
                    jObjResult.Add("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows"));
                    lstJ.Add(jObjResult);

                    return lstJ;
                }

                if (data["page"] == null)
                {
                    jObjResult.Add("success", false);
                    jObjResult.Add("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page"));
                    lstJ.Add(jObjResult);

                    return lstJ;
                }

                // ToObject<int?> maps a JSON null to null; a non-numeric value throws and is
                // reported through the catch block as its exception message.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();

                // With loadAll set, paging is cleared: {rows:20, page:3, loadAll:true} sends null
                // page and null rows to the service.
                rows = loadAll ? (int?)null : rows;
                page = loadAll ? (int?)null : page;

                // A missing query key becomes an empty string rather than null.
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();

                // Besides the paging values, the current login's area number, branch number and
                // area-login flag are passed on from the base controller.
                List<VipTypeDTO> lstDTO = AppService.QueryVipTypes(query, page, rows, out int total, CurrentAreaNo, CurrentBranchNo, IsAreaLogin);

                // When everything is loaded, total is replaced by the number of rows actually
                // returned.
                if (loadAll) total = lstDTO.Count;

                // A null or empty result gives an empty list with no success flag.
                if (lstDTO != null && lstDTO.Count > 0)
                {
                    // Each DTO is serialized to its own JObject, keeping the service's order.
                    lstDTO.ForEach(v => {
                        var jObj = JObject.FromObject(v);
                        lstJ.Add(jObj);
                    });
                }

                return lstJ;
            }
            catch (Exception ex)
            {
                // Any exception, including bad JSON conversions above, becomes a single failure
                // object with the exception text.
                jObjResult.Add("success", false);
                jObjResult.Add("message", ex.Message);
                lstJ.Add(jObjResult);

                return lstJ;
            }
        }

        /// <summary>
        /// 查询券类型参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public JObject QueryCouponType([FromBody] JObject data)
        {
            // Returns the coupon type's fields flattened into one object, with a readable type
            // name and a success flag appended.
            JObject jObjResult = new JObject();
            try
            {
                if (data == null)
                {
                    jObjResult.Add("success", false);
                    jObjResult.Add("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data"));
                    return jObjResult;
                }

                if (data["id"] == null)
                {
                    jObjResult.Add("success", false);
                    jObjResult.Add("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id"));
                    return jObjResult;
                }

                // The id is read as a string, so numeric JSON ids are accepted as their text.
                string id = string.Empty;
                id = data["id"] == null ? "" : data["id"].ToObject<string>();
                t_rm_giftcert_baseinfo Entity = new t_rm_giftcert_baseinfo();
                Entity = AppService.QueryCouponType(id);

                // The response is rebuilt from the entity, so all later keys are appended to the
                // entity's own properties.
                jObjResult = JObject.FromObject(Entity);

                // cert_type is compared after trimming: "0", "1" and "2" map to the three named
                // coupon kinds, anything else to the unknown label; a stored " 2 " therefore maps
                // like "2".
                string strTypeName = Entity.cert_type.Trim()=="0"  ? "代金券" : Entity.cert_type.Trim() == "1" ? "领用券" : Entity.cert_type.Trim() == "2" ? "折扣券" :  "未知券类型";
                jObjResult.Add("cert_name", strTypeName);

                jObjResult.Add("success", true);
                
                return jObjResult;
            }
            catch (Exception ex)
            {
                // If the failure happens after the entity was serialized, jObjResult already holds
                // its fields and the failure keys are added beside them.
                jObjResult.Add("success", false);
                jObjResult.Add("message", ex.Message);
                return jObjResult;
            }
        }

        /// <summary>
        /// 一次性查询券类型数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<CouponTypeDTO> QueryCouponTypeById([FromBody] JObject data)
        {
            // Looks up coupon types by an exact id and returns data only when exactly one record
            // matches.
            QueryOneResponseDTO<CouponTypeDTO> result = new QueryOneResponseDTO<CouponTypeDTO>();
            try
            {
                if (data == null)
                {

                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");

                    return result;
                }

                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id");
                    return result;
                }

                // Trimming means an id of only spaces is rejected like an empty one.
                string query = data["id"].ToObject<string>();

                if(string.IsNullOrEmpty(query.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入等级编码！", query);

                    return result;
                }

                // The second argument is passed as null here.
                var cards = AppService.QueryCouponTypeById(query, null);

                if (cards != null && cards.Count > 0)
                {
                    // More than one match leaves data null but reports the match count, so a
                    // caller can tell an ambiguous id from a missing one.
                    if(cards.Count > 1)
                    {
                        result.data = null;
                        result.count = cards.Count;                       
                    }
                    else
                    {
                        result.data = cards[0];
                        result.count = cards.Count;
                    }
                    
                }
                else
                {
                    // No match sets count 0 and a not-found message; success is not set here and
                    // keeps the response object's initial value.
                    result.data = null;
                    result.count = 0;

                    result.message = string.Format("会员标签【{0}】不存在！", query);
                }

                return result;
            }

            catch (Exception ex)
            {
                // The exception text replaces any message set earlier.
                result.success = false;
                result.message = ex.Message; ;
                return result;
            }
        }

        /// <summary>
        /// 查询券类型列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<CouponTypeDTO> QueryCouponTypes([FromBody] JObject data)
        {
            // Grid variant for coupon types: same key checks and paging rules as the member tag
            // list, but results go into rows and total.
            GridResponseDTO<CouponTypeDTO> result = new GridResponseDTO<CouponTypeDTO>();
            int total = 0;
            try
            {
                if (data == null)
                {

                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");

                    return result;
                }

                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");

                    return result;
                }

                if (data["page"] == null)
                {

                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");

                    return result;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll defaults to false when absent; when true, page and rows below are
                // cleared to null before the service call.
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();

                rows = loadAll ? (int?)null : rows;
                page = loadAll ? (int?)null : page;

                string query = data["query"] == null ? "" : data["query"].ToObject<string>();

                List<CouponTypeDTO> cards = AppService.QueryCouponTypes(query, page, rows, out total, CurrentAreaNo, CurrentBranchNo, IsAreaLogin);

                // Example: loadAll true and 57 coupon types returned gives total 57, whatever the
                // service wrote to its out parameter.
                if (loadAll) total = cards.Count;

                if (cards != null && cards.Count > 0)
                {
                    result.rows.AddRange(cards);
                }
                // total is set even for an empty result, so the grid sees 0 rows and the service's
                // count.
                result.total = total;
                return result;
            }

            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message; ;
                return result;
            }
        }

        /// <summary>
        /// 查询正常送赠券设置
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public JObject QueryNormalSett([FromBody] JObject data)
        {
            // The id is the card type key: SaveNormalSett reads settings back by passing card_type
            // to the same service call.
            JObject jObjResult = new JObject();
            try
            {
                if (data == null)
                {
                    jObjResult.Add("success", false);
                    jObjResult.Add("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data"));
                    return jObjResult;
                }

                if (data["id"] == null)
                {
                    jObjResult.Add("success", false);
                    jObjResult.Add("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id"));
                    return jObjResult;
                }

                string id = string.Empty;
                id = data["id"] == null ? "" : data["id"].ToObject<string>();
                VipNormalMarketingsetDTO Entity = new VipNormalMarketingsetDTO();
                Entity = AppService.QueryNormalSett(id);

                // The settings DTO is flattened into the response and success is appended
                // afterwards.
                jObjResult = JObject.FromObject(Entity);
                jObjResult.Add("success", true);

                return jObjResult;
            }
            catch (Exception ex)
            {
                jObjResult.Add("success", false);
                jObjResult.Add("message", ex.Message);
                return jObjResult;
            }
        }

        /// <summary>
        /// 保存正常送赠券设置
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public JObject SaveNormalSett([FromBody] JObject data)
        {
            // Saves the gift settings for one card type after filling defaults and checking every
            // selected coupon against its coupon type's limits.
            JObject jObjResult = new JObject();
            try
            {
                if (data == null)
                {
                    jObjResult.Add("success", false);
                    jObjResult.Add("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data"));
                    return jObjResult;
                }

                // card_type is the only key required up front; every other field is defaulted
                // below.
                if (data["card_type"] == null)
                {
                    jObjResult.Add("success", false);
                    jObjResult.Add("message", string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "card_type"));
                    return jObjResult;
                }

                bool result = false;
                string card_type = string.Empty;

                VipNormalMarketingsetDTO Entity = new VipNormalMarketingsetDTO();
                // The whole body is deserialized into the settings DTO, so field names in the JSON
                // must match the DTO's properties.
                Entity = data.ToObject<VipNormalMarketingsetDTO>();

                // Each of the three sections (New, Birth, Recom) gets the same defaults: check
                // flags "0", amounts and counts 0, gift lists empty; this keeps the flag
                // comparisons in OnValidateCert working on nulls.
                Entity.card_type = Entity.card_type ?? "";
                Entity.New_chk_giftcert = Entity.New_chk_giftcert ?? "0";
                Entity.New_gift_type = Entity.New_gift_type ?? new List<VipNormalCertDTO>();
                Entity.New_chk_amt = Entity.New_chk_amt ?? "0";
                Entity.New_amt = Entity.New_amt ?? 0;
                Entity.New_chk_acc = Entity.New_chk_acc ?? "0";
                Entity.New_acc_num = Entity.New_acc_num ?? 0;
                Entity.Birth_send_day = Entity.Birth_send_day ?? 0;
                Entity.Birth_chk_giftcert = Entity.Birth_chk_giftcert ?? "0";
                Entity.Birth_gift_type = Entity.Birth_gift_type ?? new List<VipNormalCertDTO>();
                Entity.Birth_chk_amt = Entity.Birth_chk_amt ?? "0";
                Entity.Birth_amt = Entity.Birth_amt ?? 0;
                Entity.Birth_chk_acc = Entity.Birth_chk_acc ?? "0";
                Entity.Birth_acc_num = Entity.Birth_acc_num ?? 0;
                Entity.Recom_chk_giftcert = Entity.Recom_chk_giftcert ?? "0";
                Entity.Recom_gift_type = Entity.Recom_gift_type ?? new List<VipNormalCertDTO>();
                Entity.Recom_chk_amt = Entity.Recom_chk_amt ?? "0";
                Entity.Recom_amt = Entity.Recom_amt ?? 0;
                Entity.Recom_chk_acc = Entity.Recom_chk_acc ?? "0";
                Entity.Recom_acc_num = Entity.Recom_acc_num ?? 0;
                

                // Operator and time are stamped server side, overriding anything sent in the body.
                Entity.Oper_date = DateTime.Now;
                Entity.Oper_id = CurrentOperId;

                // Validation runs before the save; a thrown rule message goes straight to the
                // catch block and nothing is written.
                OnValidateCert(Entity);
                
                string message = string.Empty;

                // The service reports success by its return value and fills message by reference
                // when it fails.
                result = AppService.SaveNormalSett(Entity, CurrentOperId, ref message);

                if (result)
                {
                    // On success the settings are read back by card type, so the response shows
                    // the stored state rather than the submitted body.
                    card_type = Entity.card_type;
                    Entity = AppService.QueryNormalSett(card_type);

                    jObjResult = JObject.FromObject(Entity);
                    jObjResult.Add("success", true);
                }
                else
                {
                    // A refused save returns the service's message without the settings.
                    jObjResult.Add("message",message);
                    jObjResult.Add("success", false);
                }

                return jObjResult;
            }
            catch (Exception ex)
            {
                jObjResult.Add("success", false);
                jObjResult.Add("message", ex.Message);
                return jObjResult;
            }
        }

        /// <summary>
        /// Only sections whose check flag is exactly "1" are validated; each then needs at least
        /// one coupon, and every coupon is checked in order New, Birth, Recom, stopping at the
        /// first exception.
        /// </summary>
        private void OnValidateCert(VipNormalMarketingsetDTO dto)
        {                  
            if (dto.New_chk_giftcert == "1")
            {
                if(dto.New_gift_type==null || dto.New_gift_type.Count <= 0)
                {
                    throw new Exception(string.Format("选择了新会员赠券，必须选择赠券类型！"));
                }

                foreach(var item in dto.New_gift_type)
                {
                    OnValidateNewCert(item);
                }
            }

            if (dto.Birth_chk_giftcert == "1")
            {
                if (dto.Birth_gift_type == null || dto.Birth_gift_type.Count <= 0)
                {
                    throw new Exception(string.Format("选择了会员生日赠券，必须选择赠券类型！"));
                }

                foreach (var item in dto.Birth_gift_type)
                {
                    OnValidateBirthCert(item);
                }
            }

            if (dto.Recom_chk_giftcert == "1")
            {
                if (dto.Recom_gift_type == null || dto.Recom_gift_type.Count <= 0)
                {
                    throw new Exception(string.Format("选择了会员推荐赠券，必须选择赠券类型！"));
                }

                foreach (var item in dto.Recom_gift_type)
                {
                    OnValidateRecomCert(item);
                }
            }
        }

        /// <summary>
        /// Checks one referral coupon against its coupon type: a pre-issue cap on the running
        /// total, then per-member total and daily caps on the requested quantity alone.
        /// </summary>
        private void OnValidateRecomCert(VipNormalCertDTO item)
        {
            var type = new t_rm_giftcert_baseinfo();

            type = AppService.QueryCouponType(item.cert_code);

            // cnt is the count the service reports for this coupon code, shown in the message as
            // the amount already issued.
            int cnt = AppService.QueryGiftCntBySend(item.cert_code);

            // A pre_nums of zero or less skips the cap. Example: pre_nums 100, cnt 95, send_num 10
            // gives 105 > 100 and throws.
            if (type.pre_nums > 0)
            {
                if (item.send_num + cnt > type.pre_nums)
                {
                    throw new Exception(string.Format("会员推荐赠券数量不能大于券类型预发数量<br>券类型{0}预发数量{1},当前已发{2}", item.cert_code, type.pre_nums, cnt));
                }
            }

            // A null limit makes the greater-than test false, so null, zero and negative limits
            // all mean no per-member total cap.
            if (type.limitget_all > 0 && type.limitget_all != null)
            {
                if (item.send_num > type.limitget_all)
                {
                    throw new Exception(string.Format("会员推荐赠券数量不能大于会员总共限领数量<br>券类型{0}会员总共限领数量为{1}", item.cert_code, type.limitget_all));
                }
            }

            // Same rule for the daily cap: send_num 3 against limitget_day 2 throws.
            if (type.limitget_day > 0 && type.limitget_day != null)
            {
                if (item.send_num > type.limitget_day)
                {
                    throw new Exception(string.Format("会员推荐赠券数量不能大于会员当日限领数量<br>券类型{0}会员当日限领数量为{1}", item.cert_code, type.limitget_day));
                }
            }
        }

        /// <summary>
        /// Same three checks as the referral validator; only the message wording differs, so a rule
        /// change has to be made in all three validators.
        /// </summary>
        private void OnValidateBirthCert(VipNormalCertDTO item)
        {
            var type = new t_rm_giftcert_baseinfo();

            type = AppService.QueryCouponType(item.cert_code);

            int cnt = AppService.QueryGiftCntBySend(item.cert_code);

            if (type.pre_nums > 0)
            {
                if (item.send_num + cnt > type.pre_nums)
                {
                    throw new Exception(string.Format("生日会员赠券数量不能大于券类型预发数量<br>券类型{0}预发数量{1},当前已发{2}", item.cert_code, type.pre_nums, cnt));
                }
            }

            if (type.limitget_all > 0 && type.limitget_all != null)
            {
                if (item.send_num > type.limitget_all)
                {
                    throw new Exception(string.Format("生日会员赠券数量不能大于会员总共限领数量<br>券类型{0}会员总共限领数量为{1}", item.cert_code, type.limitget_all));
                }
            }

            if (type.limitget_day > 0 && type.limitget_day != null)
            {
                if (item.send_num > type.limitget_day)
                {
                    throw new Exception(string.Format("生日会员赠券数量不能大于会员当日限领数量<br>券类型{0}会员当日限领数量为{1}", item.cert_code, type.limitget_day));
                }
            }
        }

        /// <summary>
        /// Same three checks again for new-member coupons, with their own message wording.
        /// </summary>
        private void OnValidateNewCert(VipNormalCertDTO item)
        {
            var type = new t_rm_giftcert_baseinfo();

            type = AppService.QueryCouponType(item.cert_code);

            int cnt = AppService.QueryGiftCntBySend(item.cert_code);

            if (type.pre_nums > 0)
            {
                if (item.send_num + cnt > type.pre_nums)
                {
                    throw new Exception(string.Format("新会员赠券数量不能大于券类型预发数量<br>券类型{0}预发数量{1},当前已发{2}", item.cert_code, type.pre_nums, cnt));
                }
            }

            if (type.limitget_all > 0 && type.limitget_all != null)
            {
                if(item.send_num > type.limitget_all)
                {
                    throw new Exception(string.Format("新会员赠券数量不能大于会员总共限领数量<br>券类型{0}会员总共限领数量为{1}", item.cert_code, type.limitget_all));
                }
            }

            if (type.limitget_day > 0 && type.limitget_day != null)
            {
                if (item.send_num > type.limitget_day)
                {
                    throw new Exception(string.Format("新会员赠券数量不能大于会员当日限领数量<br>券类型{0}会员当日限领数量为{1}", item.cert_code, type.limitget_day));
                }
            }
        }

        /// <summary>
        /// 校验赠券
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<VipNormalCertDTO> ValidateCert([FromBody] VipNormalCertDTO data)
        {
            // Validates a single gift coupon before it is added to a section; on a pass, success
            // is not set here and keeps the response object's initial value.
            QueryOneResponseDTO<VipNormalCertDTO> result = new QueryOneResponseDTO<VipNormalCertDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return result;
                }

                if (data.card_type == null || string.IsNullOrWhiteSpace(data.cert_code))
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "card_type");
                    return result;
                }

                if (data.cert_code == null || string.IsNullOrWhiteSpace(data.cert_code))
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "cert_code");
                    return result;
                }

                // send_type selects which section's validator runs further down.
                if (data.send_type == null || string.IsNullOrWhiteSpace(data.send_type))
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "send_type");
                    return result;
                }

                // The quantity must be positive: a null or 0 send_num is rejected before any
                // coupon type lookup.
                if (data.send_num == null || data.send_num <= 0)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.DbEntityValidationErrorMessage, "send_type","不能为0");
                    return result;
                }
                
                // Dispatch is an exact, case-sensitive match on "new", "birth" or "recom"; any
                // other value is rejected with the value echoed in the message.
                if(data.send_type == "new")
                {
                    OnValidateNewCert(data);
                }else if (data.send_type == "birth")
                {
                    OnValidateBirthCert(data);
                }
                else if (data.send_type == "recom")
                {
                    OnValidateRecomCert(data);
                }
                else
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.DbEntityValidationErrorMessage, "send_type", string.Format("不能为{0}", data.send_type));
                    return result;
                }
            }
            catch (Exception ex)
            {
                // A rule broken inside a validator reaches the client as this message.
                result.success = false;
                result.message = ex.Message;
            }
            // Reached both after a passing validation and after the catch block.
            return result;
        }

        /// <summary>
        /// 查询正常送赠券获赠券的单张卷的列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<VipNormalCertDTO> QueryNormalCertList([FromBody] JObject data)
        {
            // Lists the coupons saved for one card type and send type.
            QueryListResponseDTO<VipNormalCertDTO> result = new QueryListResponseDTO<VipNormalCertDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return result;
                }

                if (data["card_type"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "card_type");
                    return result;
                }

                if (data["send_type"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "send_type");
                    return result;
                }

                // Both keys are read as strings and passed to the service unchanged.
                string card_type = data["card_type"].ToObject<string>();
                string send_type = data["send_type"].ToObject<string>();

                var lst = AppService.QueryNormalCertList(card_type, send_type);
                // success starts false and is set true only when the list has entries, so an empty
                // result reads as a failure with no message.
                result.success = false;

                if(lst!=null && lst.Count > 0)
                {
                    result.data = lst;
                    result.success = true;
                }              

                return result;
            }
            catch (Exception ex)
            {
                // Any exception overrides the earlier success value and carries its text as the
                // message.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
    }
}
