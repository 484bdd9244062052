/*
 * Builds one AutoMessSettingDTO from key/value rows in two settings tables, t_sys_system and
 * mess_t_sys_system, looking up each setting by its sys_var_id and taking the first match. Plain
 * values are copied across as they are. Most message settings are slash-delimited strings: the
 * first field is "1" when the message is enabled, and the fields after it hold a number or time
 * and/or the message template. When a mess_t_sys_system row is missing, an unsaved in-memory row
 * is put in its place, holding empty slash fields or a fixed default. Splitting it then gives a
 * disabled flag and empty texts. Each setting is queried on its own, so one read does not depend
 * on another, and nothing is written back.
 */
using System;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using Evmetor.Payments;
using EVMETOR.ISHOP4.BLL;
using System.Net.Http;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// Runs one query per setting key. Calling it again re-reads every row, so the result
        /// reflects the tables at the moment of the call.
        /// </summary>
        public AutoMessSettingDTO QueryAutoMessSetting()
        {
            AutoMessSettingDTO dto = new AutoMessSettingDTO();
            // The Where only builds the query, and FirstOrDefault on the next line runs it. If a
            // key has duplicate rows, just the first one returned is used, and no ordering is
            // applied to choose it.
            var sysbg = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("send_type"));
            var sysm = sysbg.FirstOrDefault();
            // For keys read from t_sys_system with this null check, a missing row leaves the DTO
            // field at whatever value it had when the DTO was constructed.
            if (sysm != null)
            {
                dto.send_type = sysm.sys_var_value;
            }
            var sysm1 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("onlySendWx"));
            var sysm2 = sysm1.FirstOrDefault();
            if (sysm2 != null)
            {
                dto.onlySendWx = sysm2.sys_var_value;
            }

            // From here the code reads mess_t_sys_system for the message rules. Connection and
            // supplier settings come from t_sys_system, and the two tables are read side by side.
            var sysms = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("auto_time"));
            var sysms1 = sysms.FirstOrDefault();
            if (sysms1 != null)
            {
                dto.auto_time = sysms1.sys_var_value;
            }
            var sysbmsm = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("saleSMS_sendTitem"));
            
            var sysmsm = sysbmsm.FirstOrDefault();
            // The stored value is "start/end". A bare "/" counts as no window. For example,
            // "08:30:00/21:00:00" is parsed onto a date and trimmed to "08:30" and "21:00".
            if (sysmsm != null && sysmsm.sys_var_value != "/")
            {
                dto.saleSMS_sendbgTitem = System.Convert.ToDateTime(sysmsm.sys_var_value.Split('/')[0]).ToString("HH:mm");
                dto.saleSMS_sendedTitem = System.Convert.ToDateTime(sysmsm.sys_var_value.Split('/')[1]).ToString("HH:mm"); ;
            }
            else
            {
                // Fallback window when the row is missing or "/". Going back 24 hours or forward
                // 100 years keeps the same time of day, so at 14:05 both ends become "14:05".
                dto.saleSMS_sendbgTitem = System.Convert.ToDateTime(DateTime.Now.AddHours(-24)).ToString("HH:mm");
                dto.saleSMS_sendedTitem = System.Convert.ToDateTime(DateTime.Now.AddYears(100)).ToString("HH:mm"); ;
            }

            var sysms12 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("clearmsg_save"));

            var sysms13 = sysms12.FirstOrDefault();
            // Null-object pattern used throughout: the placeholder row is never added to the
            // repository, so nothing is saved. Its "/" splits into two empty strings, so the flag
            // comes out false and the day text comes out "".
            if (sysms13 == null)
            {
                sysms13 = new mess_t_sys_system();
                sysms13.sys_var_value = "/";
            }
            // Two-field layout flag/days. For example, "1/30" gives clearmsg_save = true and
            // daymsg = "30"; anything other than exactly "1" in the first field means false.
            dto.clearmsg_save = sysms13.sys_var_value.Split('/')[0] == "1";
            dto.daymsg = sysms13.sys_var_value.Split('/')[1];

            var sysms1d = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipbirthday_save"));
            var sysms1g = sysms1d.FirstOrDefault();
            if (sysms1g == null)
            {
                sysms1g = new mess_t_sys_system();
                sysms1g.sys_var_value = "/";
            }
            // Same flag/days layout as clearmsg_save, applied to the vipbirthday_save key.
            dto.cbvipbirthday_save = sysms1g.sys_var_value.Split('/')[0] == "1";
            dto.dayvipbirthday_save = sysms1g.sys_var_value.Split('/')[1];

            // The link_net_* and mess_supplier values are copied verbatim as strings, with no
            // parsing or defaults.
            var sysms2 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("mess_supplier"));
            var sysms3 = sysms2.FirstOrDefault();
            if (sysms3 != null)
            {
                dto.mess_supplier = sysms3.sys_var_value;
            }

            var sysms4 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_ref"));
            var sysms5 = sysms4.FirstOrDefault();
            if (sysms5 != null)
            {
                dto.link_net_ref = sysms5.sys_var_value;
            }

            var sysms6 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_id"));
            var sysms7 = sysms6.FirstOrDefault();
            if (sysms7 != null)
            {
                dto.link_net_id = sysms7.sys_var_value;
            }

            var sysms8 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_pass"));
            var sysms9 = sysms8.FirstOrDefault();
            if (sysms9 != null)
            {
                dto.link_net_pass = sysms9.sys_var_value;
            }

            var sysmsa = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_messname"));
            var sysmsb = sysmsa.FirstOrDefault();
            if (sysmsb != null)
            {
                dto.link_net_messname = sysmsb.sys_var_value;
            }

            #region 消费成功发送信息
            var sysps = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("consumer_auto"));
            var pvy = sysps.FirstOrDefault();
            if (pvy == null)
            {
                pvy = new mess_t_sys_system();
                // Three-field layout flag/value/template. The placeholder "//" splits into three
                // empty strings, so indexes 0 to 2 all exist. For example, "1/50/text" gives
                // ckVipPay = true, txtVipPay = "50" and VipPayMs = "text".
                pvy.sys_var_value = "//";
            }

            dto.ckVipPay = pvy.sys_var_value.Split('/')[0] == "1";
            dto.txtVipPay = pvy.sys_var_value.Split('/')[1];
            dto.VipPayMs = pvy.sys_var_value.Split('/')[2];
            #endregion

            #region 存储卡充值成功发送信息
            var sysps1 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("savecard_pay"));
            var pvy1 = sysps1.FirstOrDefault();
            if (pvy1 == null)
            {
                pvy1 = new mess_t_sys_system();
                // Two-field layout flag/template; the "/" placeholder is enough for indexes 0 and
                // 1.
                pvy1.sys_var_value = "/";
            }
            dto.ckStoredcm = pvy1.sys_var_value.Split('/')[0] == "1";
            dto.StoredcmMs = pvy1.sys_var_value.Split('/')[1];

            #endregion

            #region 会员兑换礼品消息
            var sysps2 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_giv3"));
            var pvy2 = sysps2.FirstOrDefault();
            if (pvy2 == null)
            {
                pvy2 = new mess_t_sys_system();
                pvy2.sys_var_value = "/";
            }
            // Flag/template pair for vip_giv3, read the same way as savecard_pay.
            dto.ckGiftExchange = pvy2.sys_var_value.Split('/')[0] == "1";
            dto.GiftExchangeMs = pvy2.sys_var_value.Split('/')[1];
            #endregion

            #region 会员成功退货信息
            var sysps3 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("th_save"));
            var pvy3 = sysps3.FirstOrDefault();
            if (pvy3 == null)
            {
                pvy3 = new mess_t_sys_system();
                // The placeholder has three fields, but only the first two are read for th_save.
                pvy3.sys_var_value = "//";
            }

            dto.ckRenturnGoods = pvy3.sys_var_value.Split('/')[0] == "1";
            dto.RenturnGoodsMs = pvy3.sys_var_value.Split('/')[1];
            #endregion

            #region 会员生日消息
            var sysps4 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip"));
            var pvy4 = sysps4.FirstOrDefault();
            if (pvy4 == null)
            {
                pvy4 = new mess_t_sys_system();
                pvy4.sys_var_value = "//";
            }
            // Flag/value/template, as with consumer_auto. The middle field is kept as text and is
            // not converted to a number here.
            dto.ckBirthday = pvy4.sys_var_value.Split('/')[0] == "1";
            dto.txtBirthday = pvy4.sys_var_value.Split('/')[1];
            dto.BirthdayMs = pvy4.sys_var_value.Split('/')[2];
            #endregion

            #region 会员的剩余积分消息
            var sysps5 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("remainderIntegral"));
            var pvy5 = sysps5.FirstOrDefault();
            if (pvy5 == null)
            {
                pvy5 = new mess_t_sys_system();
                pvy5.sys_var_value = "//";
            }

            // Three-field row for remainderIntegral, split the same way as the birthday row.
            dto.ckSurplusIntegral = pvy5.sys_var_value.Split('/')[0] == "1";
            dto.txtSurplusIntegral = pvy5.sys_var_value.Split('/')[1];
            dto.SurplusIntegralMs = pvy5.sys_var_value.Split('/')[2];

            #endregion

            #region 会员的累计积分消息
            var sysps6 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("acc_num"));
            var pvy6 = sysps6.FirstOrDefault();
            if (pvy6 == null)
            {
                pvy6 = new mess_t_sys_system();
                pvy6.sys_var_value = "//";
            }
            // Three-field row for acc_num.
            dto.ckCumulativeIntegral = pvy6.sys_var_value.Split('/')[0] == "1";
            dto.txtCumulativeIntegral = pvy6.sys_var_value.Split('/')[1];
            dto.CumulativeIntegralMs = pvy6.sys_var_value.Split('/')[2];
            #endregion

            #region 会员充值消息
            var sysps7 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("card_save"));
            var pvy7 = sysps7.FirstOrDefault();
            if (pvy7 == null)
            {
                pvy7 = new mess_t_sys_system();
                pvy7.sys_var_value = "/";
            }
            // Two-field flag/template row for card_save.
            dto.ckRecharge = pvy7.sys_var_value.Split('/')[0] == "1";
            dto.RechargeMS = pvy7.sys_var_value.Split('/')[1];
            #endregion
            #region 礼品将到期消息
            var sysps8 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_overdate"));
            var pvy8 = sysps8.FirstOrDefault();
            if (pvy8 == null)
            {
                pvy8 = new mess_t_sys_system();
                pvy8.sys_var_value = "//";
            }
            // Three-field row for gift_overdate; the middle field goes to txtVoucherDay as raw
            // text.
            dto.ckVoucherDay = pvy8.sys_var_value.Split('/')[0] == "1";//电子优惠券到期日期
            dto.txtVoucherDay = pvy8.sys_var_value.Split('/')[1];
            dto.VoucherDayMs = pvy8.sys_var_value.Split('/')[2];

            #endregion

            #region 新增会员消息
            var sysps9 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_new"));
            var pvy9 = sysps9.FirstOrDefault();
            if (pvy9 == null)
            {
                pvy9 = new mess_t_sys_system();
                pvy9.sys_var_value = "/";
            }
            // Two-field flag/template row for vip_new.
            dto.ckNewEstablish = pvy9.sys_var_value.Split('/')[0] == "1";
            dto.NewEstablishMs = pvy9.sys_var_value.Split('/')[1];

            #endregion


            #region 会员领了电子优惠券
            var sysps10 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_grant"));


            var pvy10 = sysps10.FirstOrDefault();
            if (pvy10 == null)
            {
                pvy10 = new mess_t_sys_system();
                pvy10.sys_var_value = "/";
            }
            // Two-field flag/template row for gift_grant.
            dto.ckCoupon = pvy10.sys_var_value.Split('/')[0] == "1";
            dto.CouponMs = pvy10.sys_var_value.Split('/')[1];
            #endregion

            #region 返利消息
            var sysps11 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("fanli_save"));


            var pvy11 = sysps11.FirstOrDefault();
            if (pvy11 == null)
            {
                pvy11 = new mess_t_sys_system();
                pvy11.sys_var_value = "/";
            }
            // Two-field flag/template row for fanli_save.
            dto.ckRevaluationRebate = pvy11.sys_var_value.Split('/')[0] == "1";
            dto.RevaluationRebateMs = pvy11.sys_var_value.Split('/')[1];
            #endregion
            #region 会员宝宝生日变成会员生日的消息
            var sysps12 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipbabybirthday"));


            var pvy12 = sysps12.FirstOrDefault();
            if (pvy12 == null)
            {
                pvy12 = new mess_t_sys_system();
                pvy12.sys_var_value = "//";
            }
            // Three-field flag/value/template row for vipbabybirthday.
            dto.ckBabyBirthday = pvy12.sys_var_value.Split('/')[0] == "1";
            dto.txtBabyBirthday = pvy12.sys_var_value.Split('/')[1];
            dto.BabyBirthdayMs = pvy12.sys_var_value.Split('/')[2];
            #endregion
            #region 会员升级通知消息
            var sysps13 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_grade"));


            var pvy13 = sysps13.FirstOrDefault();
            if (pvy13 == null)
            {
                pvy13 = new mess_t_sys_system();
                pvy13.sys_var_value = "/";
            }
            // Two-field flag/template row for vip_grade.
            dto.ckUpgrade = pvy13.sys_var_value.Split('/')[0] == "1";
            dto.UpgradeMs = pvy13.sys_var_value.Split('/')[1];
            #endregion

            #region 会员卡余额将不足消息
            var sysps14 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("card_little"));


            var pvy14 = sysps14.FirstOrDefault();
            if (pvy14 == null)
            {
                pvy14 = new mess_t_sys_system();
                pvy14.sys_var_value = "//";
            }
            // Three-field row for card_little; the middle field goes to txtCardLowerAmount
            // unparsed.
            dto.ckCardLowerAmount = pvy14.sys_var_value.Split('/')[0] == "1";
            dto.txtCardLowerAmount = pvy14.sys_var_value.Split('/')[1];
            dto.CardLowerAmountMs = pvy14.sys_var_value.Split('/')[2];
            #endregion
            //每天的时间段
            var cbxeverydayss = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("daysum"));


            var cbxeverydayss1 = cbxeverydayss.FirstOrDefault();
            // Unlike the other keys, an empty stored value also triggers the placeholder here.
            // "/23:59:59/" splits into "", "23:59:59" and "", which gives three fields.
            if (cbxeverydayss1 == null || cbxeverydayss1.sys_var_value == "")
            {
                cbxeverydayss1 = new mess_t_sys_system();
                cbxeverydayss1.sys_var_value = "/23:59:59/";
            }
            // Field layout is flag/time/mobile/desFlag/detailFlag. For example, "1/21:00:00/m/1/0"
            // gives cbxeveryday = true, txtMoblie = "m", ckbDesFlag = true, txtdtpTime =
            // "21:00:00" and IsSendDetailMessageToDecisionMaker = false.
            dto.cbxeveryday = cbxeverydayss1.sys_var_value.Split('/')[0] == "1";
            dto.txtMoblie = cbxeverydayss1.sys_var_value.Split('/')[2];
            // With only three fields, as with the placeholder, this block is skipped. In that case
            // txtdtpTime and ckbDesFlag are not set, even though the placeholder holds a time in
            // field 1.
            if (cbxeverydayss1.sys_var_value.Split('/').Length > 3)
            {
                //每日的结算统计信息手机
                dto.ckbDesFlag = cbxeverydayss1.sys_var_value.Split('/')[3] == "1";
                //每日的发送时间
                dto.txtdtpTime = cbxeverydayss1.sys_var_value.Split('/')[1];
            }
            // A fifth field is needed before the decision-maker detail flag is read; shorter
            // values leave that flag unset.
            if (cbxeverydayss1.sys_var_value.Split('/').Length > 4)
            {
                //每日是否发送明细提醒到决策者
                dto.IsSendDetailMessageToDecisionMaker = cbxeverydayss1.sys_var_value.Split('/')[4] == "1";
            }
            #region 会员预购商品到货提醒
            var sysps15 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipitem_advanceday"));

            var pvy15 = sysps15.FirstOrDefault();
            if (pvy15 == null)
            {
                pvy15 = new mess_t_sys_system();
                pvy15.sys_var_value = "//";
            }
            // Three-field flag/value/template row for vipitem_advanceday.
            dto.cbxVipUseDay = pvy15.sys_var_value.Split('/')[0] == "1";
            dto.txtVipUseDay = pvy15.sys_var_value.Split('/')[1];
            dto.VipUseDayMs = pvy15.sys_var_value.Split('/')[2];
            #endregion

            #region 会员优惠消息
            var sysps16 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_sale_single"));

            var pvy16 = sysps16.FirstOrDefault();
            if (pvy16 == null)
            {
                pvy16 = new mess_t_sys_system();
                pvy16.sys_var_value = "//";
            }
            // Only the flag is read from vip_sale_single; its other fields are ignored here.
            dto.cbxVipSale = pvy16.sys_var_value.Split('/')[0] == "1";
            #endregion

            // link_net_user is read from t_sys_system in the middle of the message rules and
            // handled like the other link_net_* keys.
            var sysps17 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_user"));
            var sysps18 = sysps17.FirstOrDefault();
            if (sysps18 != null)
            {
                dto.link_net_user = sysps18.sys_var_value;
            }

            #region 门店进出通知设置
            var sysps19 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_comein"));

            var pvy19 = sysps19.FirstOrDefault();
            if (pvy19 == null)
            {
                pvy19 = new mess_t_sys_system();
                pvy19.sys_var_value = "/";
            }
            // Two-field flag/template row for vip_comein.
            dto.cbxStoreSendVipMsg = pvy19.sys_var_value.Split('/')[0] == "1";
            dto.StoreSendVipMsg = pvy19.sys_var_value.Split('/')[1];
            #endregion

            #region 门店进出优惠商品通知设置
            var sysps20 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_discounts"));

            var pvy20 = sysps20.FirstOrDefault();
            if (pvy20 == null)
            {
                pvy20 = new mess_t_sys_system();
                pvy20.sys_var_value = "";
            }
            // vip_discounts stores a bare flag with no slashes. The "" placeholder therefore needs
            // no Split and simply compares as false.
            dto.cbxStoreSendVipProMsg = pvy20.sys_var_value == "1";

            #endregion
            #region 导购进出门店通知设置
            var sysps21 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipcome_man"));

            var pvy21 = sysps21.FirstOrDefault();
            if (pvy21 == null)
            {
                pvy21 = new mess_t_sys_system();
                pvy21.sys_var_value = "/";
            }
            // Two-field flag/template row for vipcome_man.
            dto.cbxStoreSendSaleManMsg = pvy21.sys_var_value.Split('/')[0] == "1";
            dto.StoreSendSaleManMsg = pvy21.sys_var_value.Split('/')[1];
            #endregion
            #region 门店经常性顾客通知
            var sysps22 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipoften_man"));

            var pvy22 = sysps22.FirstOrDefault();
            if (pvy22 == null)
            {
                pvy22 = new mess_t_sys_system();
                pvy22.sys_var_value = "";
            }
            // vipoften_man is another bare "1" flag with no slash fields.
            dto.cbxStoreSendVip = pvy22.sys_var_value == "1";

            #endregion

            #region 是否开启会员买中商品后发送商品说明
            var sysps23 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_iteminstructions"));

            var pvy23 = sysps23.FirstOrDefault();
            if (pvy23 == null)
            {
                pvy23 = new mess_t_sys_system();
                pvy23.sys_var_value = "/";
            }
            // Two-field flag/template row for vip_iteminstructions.
            dto.cbxVipItemInstructions = pvy23.sys_var_value.Split('/')[0] == "1";
            dto.VipItemInstructionsMs = pvy23.sys_var_value.Split('/')[1];

            #endregion
            #region 导购进入门店后推送导购打标签的（买中）信息
            var sysps24 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("marking_send"));

            var pvy24 = sysps24.FirstOrDefault();
            if (pvy24 == null)
            {
                pvy24 = new mess_t_sys_system();
                pvy24.sys_var_value = "/";
            }
            // Two-field flag/template row for marking_send.
            dto.cbxMarkingSend = pvy24.sys_var_value.Split('/')[0] == "1";
            dto.MarkingSendMs = pvy24.sys_var_value.Split('/')[1];
            #endregion

            #region 赠送电子优惠券限时使用提示
            var sysps25 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_grantxx"));

            var pvy25 = sysps25.FirstOrDefault();
            if (pvy25 == null)
            {
                pvy25 = new mess_t_sys_system();
                pvy25.sys_var_value = "//";
            }
            // In gift_grantxx the second field is a second "1" flag rather than text, and the
            // template moves to the third field.
            dto.ckxxCoupon = pvy25.sys_var_value.Split('/')[0] == "1";
            dto.onlySendMsg = pvy25.sys_var_value.Split('/')[1] == "1";//是否买中商品才推送
            dto.xxCouponMsg = pvy25.sys_var_value.Split('/')[2];//消息模板
            #endregion
            #region 加值会员购买消息
            var sysps26 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("plusvip_save"));
            var pvy26 = sysps26.FirstOrDefault();
            if (pvy26 == null)
            {
                pvy26 = new mess_t_sys_system();
                pvy26.sys_var_value = "//";
            }
            // The placeholder has three fields, but plusvip_save reads only the flag and the
            // template at index 1.
            dto.ckGoumaiPlus = pvy26.sys_var_value.Split('/')[0] == "1";
            dto.GoumaiPlusMsg = pvy26.sys_var_value.Split('/')[1];//购买加值会员后消息模板

            #endregion

            #region 即将到期的加值会员消息
            var sysps27 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("plusvip_overdate"));
            var pvy27 = sysps27.FirstOrDefault();
            if (pvy27 == null)
            {
                pvy27 = new mess_t_sys_system();
                pvy27.sys_var_value = "//";
            }
            // Three-field flag/days/template row for plusvip_overdate.
            dto.ckPulsLittle = pvy27.sys_var_value.Split('/')[0] == "1";
            dto.PulsLittleDay = pvy27.sys_var_value.Split('/')[1];
            dto.PulsLittleMsg = pvy27.sys_var_value.Split('/')[2];

            #endregion

            #region  加值会员生日消息
            var sysps28 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("plus_vip"));
            var pvy28 = sysps28.FirstOrDefault();
            if (pvy28 == null)
            {
                pvy28 = new mess_t_sys_system();
                pvy28.sys_var_value = "//";
            }
            // Three-field flag/value/template row for plus_vip.
            dto.ckPulsBirthday = pvy28.sys_var_value.Split('/')[0] == "1";
            dto.PulsBirthday = pvy28.sys_var_value.Split('/')[1];
            dto.PulsBirthdayMsg = pvy28.sys_var_value.Split('/')[2];

            #endregion
            #region 分销员绑定消息
            var sysps29 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_faplan"));

            var pvy29 = sysps29.FirstOrDefault();
            if (pvy29 == null)
            {
                pvy29 = new mess_t_sys_system();
                pvy29.sys_var_value = "//";
            }
            // Only the first two of the three placeholder fields are read for vip_faplan.
            dto.cbxFenxiao = pvy29.sys_var_value.Split('/')[0] == "1";
            dto.FenxiaoMsg = pvy29.sys_var_value.Split('/')[1];
            #endregion
            var careSMS_sendTitem = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("careSMS_sendTitem"));
            var careSMS_sendTitem1 = careSMS_sendTitem.FirstOrDefault();
            if (careSMS_sendTitem1 == null)
            {
                careSMS_sendTitem1 = new mess_t_sys_system();
                // The default window runs from 09:00:00 to 23:00:00. Unlike saleSMS_sendTitem,
                // both ends are passed on as raw strings, with no date parsing or HH:mm trimming.
                careSMS_sendTitem1.sys_var_value = "09:00:00/23:00:00";
            }
            dto.vipCareSendBeginTime = careSMS_sendTitem1.sys_var_value.Split('/')[0];
            dto.vipCareSendEndTime = careSMS_sendTitem1.sys_var_value.Split('/')[1];

            #region 在一天内只发送一次信息
            var allsalehh = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("allsalehh"));
            var allsalehh1 = allsalehh.FirstOrDefault();
            if (allsalehh1 == null)
            {
                allsalehh1 = new mess_t_sys_system();
                //每天的12的时间执行一次
                allsalehh1.sys_var_value = "12";
            }
            // allsalehh is a single value with no slash fields, defaulting to "12" when the row is
            // missing.
            dto.allsalehh = allsalehh1.sys_var_value;
            #endregion


            #region 24：00左右发送昨日消息 

            var onlineorlinunder = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("onlineorlinunder"));

            var onlineorlinunder1 = onlineorlinunder.FirstOrDefault();

            if (onlineorlinunder1 == null)
            {
                onlineorlinunder1 = new mess_t_sys_system();
                onlineorlinunder1.sys_var_value = "12:00:00";
            }
            // The default "12:00:00" is copied into Giftime as is.
            dto.Giftime = onlineorlinunder1.sys_var_value;
            #endregion





            #region 是否发送本日的信息
            var TodaysendTime = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("TodaysendTime"));
            var TodaysendTime1 = TodaysendTime.FirstOrDefault();
            if (TodaysendTime1 == null)
            {
                TodaysendTime1 = new mess_t_sys_system();
                //每天的12的时间执行一次
                TodaysendTime1.sys_var_value = "12";
            }
            // TodaysendTime is a single value defaulting to "12", handled the same way as
            // allsalehh.
            dto.TodaysendTime = TodaysendTime1.sys_var_value;
            #endregion

            #region 会员奖励积分消息

            var VipbonP = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_bonus_points"));
            var VipbonP1 = VipbonP.FirstOrDefault();
            if (VipbonP1 == null)
            {
                VipbonP1 = new mess_t_sys_system();
                VipbonP1.sys_var_value = "/";
            }
            // Two-field flag/template row for vip_bonus_points.
            dto.ckVipintegralreward = VipbonP1.sys_var_value.Split('/')[0] == "1";
            dto.VipintegralrewardMsg = VipbonP1.sys_var_value.Split('/')[1];

            #endregion

            #region 微信通版本

            var WeixintongVer = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("WeixintongVer"));
            var WeixintongVer1 = WeixintongVer.FirstOrDefault();
            if (WeixintongVer1 == null)
            {
                // This is the only t_sys_system key given an explicit default: a missing row
                // yields "0" instead of leaving the field unset.
                dto.WeixinVer = "0";
            }
            else {
                dto.WeixinVer = WeixintongVer1.sys_var_value;
            }

            #endregion
            // Every field is filled either from its row or from its placeholder, except the
            // t_sys_system keys and the conditional daysum fields noted above.
            return dto;

        }

    }
}
