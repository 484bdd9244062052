/*
 * Handles membership-card requests from the phone client by converting JSON bodies to entity
 * models and handing them to a new PosServiceBll per call. MInsertVipInfo is the main path: it
 * checks four date fields through checkDt and overwrites session-owned fields. It then rejects
 * inverted date ranges, a duplicate card number, a missing parent card and, when system settings
 * ask for it, duplicate mobile or ID numbers before sending the record. MInsertMombabySpecInfo
 * passes its model straight to the business layer. Both actions report results and exceptions
 * through a BaseResponseDTO.
 */
using EVMETOR.ESHOP5.Application.Phone.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ISHOP4.WEBSERVICE;

namespace EVMETOR.ESHOP5.WebApi.Phone.Vip
{
    public class MMakeVipCardController : BaseController
    {
        public MMakeVipCardController()
            : base(new MMakeVipCardAppService())
        { }

        /// <summary>
        /// Casts BaseAS on each access, which works because the constructor passes an
        /// MMakeVipCardAppService; used here only to read system settings.
        /// </summary>
        public MMakeVipCardAppService _appSvc
        {
            get
            {
                return (MMakeVipCardAppService)BaseAS;
            }
        }

        #region 补换卡
        #region 补卡
        #endregion
        #endregion
        #region 新办业务
        #region 寄存商品
        #endregion
        #region 继续教育
        public BaseResponseDTO MInsertMombabySpecInfo([FromBody] JObject data)
        {
            var retDto = new BaseResponseDTO();

            try
            {
                if (data == null)
                {
                    retDto.success = false;
                    retDto.message = string.Format(Message.ArgNull, "data");
                    return retDto;
                }
                // Apart from the null check, the body is converted as is, with no field validation
                // in this action.
                var info_spec_mombaby = ((JToken)data).ToObject<t_rm_vip_info_spec_mombaby>();
                PosServiceBll bll = new PosServiceBll();

                string errmsgs = "";
                // Success comes from the return value, while a non-empty errmsgs replaces the
                // message; an empty one leaves the DTO's message as it was.
                retDto.success = bll.InsertMombabySpecInfo(info_spec_mombaby, out errmsgs);
                if (!string.IsNullOrEmpty(errmsgs))
                {
                    retDto.message = errmsgs;
                }

                return retDto;
            }
            catch (Exception ex)
            {
                retDto.success = false;
                retDto.message = ex.Message;
                return retDto;
            }
        }
        #endregion
        #region 营销活动办卡
        #endregion
        #region 通用办会员卡接口
        public BaseResponseDTO MInsertVipInfo([FromBody] JObject data)
        {
            var retDto = new BaseResponseDTO();

            try
            {
                if (data == null)
                {
                    retDto.success = false;
                    retDto.message = string.Format(Message.ArgNull, "data");
                    return retDto;
                }

                // The date fields are checked on the raw JSON before ToObject runs, so a missing
                // or unparsable value produces a field-specific message; a failing check has
                // already written success and message into retDto.
                if (!checkDt(data, "vip_start_date", "积分有效起始", retDto))
                    return retDto;
                if (!checkDt(data, "vip_end_date", "积分有效截止", retDto))
                    return retDto;
                if (!checkDt(data, "sav_start_date", "储值有效起始", retDto))
                    return retDto;
                if (!checkDt(data, "sav_end_date", "储值有效截止", retDto))
                    return retDto;

                t_rm_vip_info model = ((JToken)data).ToObject<t_rm_vip_info>();
                // Operator, branch and timestamps come from the server session, so values sent by
                // the client for these fields are replaced. A new card carries no stored balance
                // (null reads as 0 wherever the balance is read).
                model.oper_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                model.oper_id = this.CurrentOperId;
                model.modify_oper = this.CurrentOperId;
                model.modify_date = DateTime.Now;
                model.branch_no = this.CurrentBranchNo;
                model.residual_amt = null;

                PosServiceBll bll = new PosServiceBll();
                // Range checks run after conversion; equal start and end dates pass, and only a
                // start later than the end is rejected.
                if (model.vip_start_date > model.vip_end_date)
                {
                    retDto.success = false;
                    retDto.message = "积分有效日期的起始日期不能大于截止日期！";
                    return retDto;
                }
                if (Convert.ToDateTime(model.sav_start_date) > Convert.ToDateTime(model.sav_end_date))
                {
                    retDto.success = false;
                    retDto.message = "储值有效日期的起始日期不能大于截止日期！";
                    return retDto;
                }
                // 检查卡号是否重复
                if (bll.CheckVipCardId(model.card_id))
                {
                    retDto.success = false;
                    retDto.message = "卡号已存在！";
                    return retDto;
                }

                //检查手机号是否存在
                if (!string.IsNullOrEmpty(model.mobile) && _appSvc.GetSystemValByVarId("can_vip_tel_same","0").Equals("1") && bll.ExistsMobileSame(model.card_id, model.mobile))
                {
                    // Reached only when a mobile is given, the can_vip_tel_same setting reads as
                    // "1" and the business layer reports a duplicate; short-circuit evaluation
                    // skips ExistsMobileSame otherwise.
                    retDto.success = false;
                    retDto.message = "手机号重复！";
                    return retDto;
                }

                //检查父卡是否存在
                if (!string.IsNullOrEmpty(model.father_card))
                {
                    // A true result from CheckVipCardId means the number exists: for card_id that
                    // rejected the request above, while for father_card a false result rejects it
                    // here.
                    if(!bll.CheckVipCardId(model.father_card))
                    {
                        retDto.success = false;
                        retDto.message = "父卡号不存在！";
                        return retDto;
                    }
                }

                //检查证件
                if (!string.IsNullOrEmpty(model.social_id) && _appSvc.GetSystemValByVarId("can_vip_social_same", "0").Equals("1") && bll.ExistsSocialSame(model.card_id, model.social_id))
                {
                    // Same pattern as the mobile check, gated by can_vip_social_same and applied
                    // to social_id.
                    retDto.success = false;
                    retDto.message = "证件号重复！";
                    return retDto;
                }

                // A positive return from SendVipInfo counts as issued and the DTO goes back
                // unchanged; zero or a negative value becomes a retry message.
                if (bll.SendVipInfo(model) > 0)
                {
                    return retDto;
                }
                retDto.success = false;
                retDto.message = "发卡失败,请重试！";

                return retDto;
            }
            catch (Exception ex)
            {
                retDto.success = false;
                retDto.message = ex.Message;
                return retDto;
            }
        }

        /// <summary>
        /// Returns false and fills retDTO when the key is missing, blank or not parseable by
        /// Convert.ToDateTime under the current culture; a value of "abc", for example, gives the
        /// title followed by the format-error text. The parsed value is discarded; only whether
        /// parsing succeeds matters.
        /// </summary>
        private Boolean checkDt([FromBody] JObject data, string keyName, string title, BaseResponseDTO retDTO)
        {
            bool flag = true;
            if (data[keyName] == null || String.IsNullOrWhiteSpace(data[keyName].ToString()))
            {
                retDTO.success = false;
                retDTO.message = "请输入" + title + "日期";
                return false;
            }

            try
            {
                Convert.ToDateTime(data[keyName].ToString());
            }
            catch (Exception)
            {
                retDTO.success = false;
                retDTO.message = title + "日期格式有误";
                flag = false;
            }

            return flag;
        }
        #endregion
        #endregion
    }
}
