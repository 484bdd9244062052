/*
 * Builds one AutoMessSettingDTO from name/value configuration rows by looking up fixed sys_var_id
 * keys in two tables, t_sys_system and mess_t_sys_system, and copying or unpacking each value into
 * DTO properties. Keys from t_sys_system, plus auto_time, are copied verbatim when a row exists.
 * Most mess_t_sys_system keys hold slash-separated strings: the first part is an on/off flag that
 * counts as true only when it is exactly "1", and later parts are text such as a number or a
 * message template. A missing row is replaced by a placeholder value with enough slashes for every
 * index read, so the Split calls do not run out of elements. The blocks share no state, so their
 * order does not matter, and nothing is written back.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using Gma.QrCodeNet.Encoding.Windows.Render;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;



namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共业务
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 查询自动信息设置
        /// </summary>
        public AutoMessSettingDTO QueryAutoMessSettingOld()
        {
            // Properties whose key is not found stay at their type defaults, for example null for
            // the plain string settings copied from t_sys_system.
            AutoMessSettingDTO autoMessSetting = new AutoMessSettingDTO();
            // When several rows share a sys_var_id, FirstOrDefault takes whichever row is returned
            // first, because no ordering is applied. When there is no row, send_type is simply
            // left unset.
            var system = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("send_type"));
            var t_sys = system.FirstOrDefault();
            if (t_sys != null)
            {
                autoMessSetting.send_type = t_sys.sys_var_value;
            }

            var sysWx = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("onlySendWx"));
            var onlySendWx = sysWx.FirstOrDefault();
            if (onlySendWx != null)
            {
                autoMessSetting.onlySendWx = onlySendWx.sys_var_value;
            }


            //自动信息设置
            var serSysAuto = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("auto_time"));
            // auto_time is copied as a whole string and is not split, unlike the other
            // mess_t_sys_system keys below.
            var serAuto = serSysAuto.FirstOrDefault();
            if (serAuto != null)
            {
                autoMessSetting.auto_time = serAuto.sys_var_value;
            }

            //售后短信
            var smsSale = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("saleSMS_sendTitem"));
            var sms_sale = smsSale.FirstOrDefault();
            // A stored value of exactly "/" means no window is configured and falls through to the
            // else branch. Any other value must contain a slash, so that both halves exist for the
            // indexing below.
            if (sms_sale != null && sms_sale.sys_var_value != "/")
            {
                // Each half is parsed with Convert.ToDateTime using the current culture and
                // reduced to hour:minute. For example, "08:30/21:00" yields "08:30" and "21:00". A
                // half that does not parse as a date or time throws FormatException.
                autoMessSetting.saleSMS_sendbgTitem = System.Convert.ToDateTime(sms_sale.sys_var_value.Split('/')[0]).ToString("HH:mm");
                autoMessSetting.saleSMS_sendedTitem = System.Convert.ToDateTime(sms_sale.sys_var_value.Split('/')[1]).ToString("HH:mm");
            }
            else
            {
                // Shifting by exactly 24 hours or by 100 years leaves the clock time unchanged, so
                // both fields get the current time. For example, when called at 14:05, both
                // saleSMS fields become "14:05".
                autoMessSetting.saleSMS_sendbgTitem = System.Convert.ToDateTime(DateTime.Now.AddHours(-24)).ToString("HH:mm");
                autoMessSetting.saleSMS_sendedTitem = System.Convert.ToDateTime(DateTime.Now.AddYears(100)).ToString("HH:mm");
            }

            var sysClearmsg = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("clearmsg_save"));
            var clearmsgs = sysClearmsg.FirstOrDefault();
            // The "/" placeholder splits into two empty strings. The flag therefore reads false
            // and daymsg becomes "", instead of the [1] index throwing on a one-element array.
            if (clearmsgs == null)
            {
                clearmsgs = new mess_t_sys_system();
                clearmsgs.sys_var_value = "/";
            }

            // Only the exact text "1" sets the flag. "0", "true", " 1" and "" all read as false.
            // The same test is used for every flag in this method.
            autoMessSetting.clearmsg_save = clearmsgs.sys_var_value.Split('/')[0] == "1";
            // If a stored value contains further slashes, the text field gets only the segment up
            // to the next slash. For example, "1/7/extra" gives daymsg "7". A stored value with no
            // slash at all has a single element, and [1] throws IndexOutOfRangeException.
            autoMessSetting.daymsg = clearmsgs.sys_var_value.Split('/')[1];

            var sysVipbirthday = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipbirthday_save"));
            var vipbirthday = sysVipbirthday.FirstOrDefault();
            if (vipbirthday == null)
            {
                vipbirthday = new mess_t_sys_system();
                vipbirthday.sys_var_value = "/";
            }

            // Same flag/value layout as clearmsg_save. With the default "/", cbvipbirthday_save is
            // false and dayvipbirthday_save is "".
            autoMessSetting.cbvipbirthday_save = vipbirthday.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.dayvipbirthday_save = vipbirthday.sys_var_value.Split('/')[1];

            // The link_net_* and mess_supplier keys come from t_sys_system, not mess_t_sys_system.
            // Each one is copied unchanged only when its row exists.
            var systemSupplier = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("mess_supplier"));
            var t_sys_supplier = systemSupplier.FirstOrDefault();
            if (t_sys_supplier != null)
            {
                autoMessSetting.mess_supplier = t_sys_supplier.sys_var_value;
            }

            var systemRef = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_ref"));
            var t_sys_ref = systemRef.FirstOrDefault();
            if (t_sys_ref != null)
            {
                autoMessSetting.link_net_ref = t_sys_ref.sys_var_value;
            }

            var systemId = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_id"));
            var t_sys_id = systemId.FirstOrDefault();
            if (t_sys_id != null)
            {
                autoMessSetting.link_net_id = t_sys_id.sys_var_value;
            }

            var systemPass = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_pass"));
            var t_sys_pass = systemPass.FirstOrDefault();
            if (t_sys_pass != null)
            {
                // The stored value goes into the DTO as it is, with no transformation.
                autoMessSetting.link_net_pass = t_sys_pass.sys_var_value;
            }

            var systemName = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_messname"));
            var t_sys_name = systemName.FirstOrDefault();
            if (t_sys_name != null)
            {
                autoMessSetting.link_net_messname = t_sys_name.sys_var_value;
            }

            //会员消费设置
            var serSysVipCount = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("consumer_auto"));
            var vipCount = serSysVipCount.FirstOrDefault();

            // Three-part keys use "//", which splits into three empty strings so that indexes 0 to
            // 2 all exist.
            if (vipCount == null)
            {
                vipCount = new mess_t_sys_system();
                vipCount.sys_var_value = "//";
            }

            // For example, the value "1/500/Thanks" gives ckVipPay true, txtVipPay "500" and
            // VipPayMs "Thanks". The middle part stays a string here and is not parsed as a
            // number.
            autoMessSetting.ckVipPay = vipCount.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.txtVipPay = vipCount.sys_var_value.Split('/')[1];
            autoMessSetting.VipPayMs = vipCount.sys_var_value.Split('/')[2];


            //储值消费
            var serSysVipSavecmPay = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("savecard_pay"));
            var vipSavecmPay = serSysVipSavecmPay.FirstOrDefault();
            if (vipSavecmPay == null)
            {
                vipSavecmPay = new mess_t_sys_system();
                // Two-part key: flag then message. A "/" placeholder is enough because only
                // indexes 0 and 1 are read.
                vipSavecmPay.sys_var_value = "/";
            }

            autoMessSetting.ckStoredcm = vipSavecmPay.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.StoredcmMs = vipSavecmPay.sys_var_value.Split('/')[1];

            //会员积分兑换
            var serSysGiftExchange = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_giv3"));
            var giftExchange = serSysGiftExchange.FirstOrDefault();

            if (giftExchange == null)
            {
                giftExchange = new mess_t_sys_system();
                // vip_giv3 follows the two-part flag/message layout, so only indexes 0 and 1 are
                // read.
                giftExchange.sys_var_value = "/";
            }

            autoMessSetting.ckGiftExchange = giftExchange.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.GiftExchangeMs = giftExchange.sys_var_value.Split('/')[1];


            //消费累计
            var serSysGountConsumption = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("consumer_jici"));
            var gountConsumption = serSysGountConsumption.FirstOrDefault();
            if (gountConsumption == null)
            {
                gountConsumption = new mess_t_sys_system();
                // consumer_jici uses the same three-part flag/threshold/message layout as
                // consumer_auto.
                gountConsumption.sys_var_value = "//";
            }

            autoMessSetting.ckGountConsumption = gountConsumption.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.txtGountConsumption = gountConsumption.sys_var_value.Split('/')[1];
            autoMessSetting.GountConsumptionMs = gountConsumption.sys_var_value.Split('/')[2];

            //充值
            var serSysDeposit = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("jc_save"));
            var deposit = serSysDeposit.FirstOrDefault();
            if (deposit == null)
            {
                deposit = new mess_t_sys_system();
                // The placeholder has three parts, but only the flag and the message at index 1
                // are read for jc_save. Any third stored segment is ignored.
                deposit.sys_var_value = "//";
            }
            autoMessSetting.ckDeposit = deposit.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.DepositMs = deposit.sys_var_value.Split('/')[1];

            //取货
            var serSysPickGoods = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("qh_save"));
            var pickGoods = serSysPickGoods.FirstOrDefault();
            if (pickGoods == null)
            {
                pickGoods = new mess_t_sys_system();
                // qh_save is read the same way as jc_save: flag and index 1 only.
                pickGoods.sys_var_value = "//";
            }
            autoMessSetting.ckPickGoods = pickGoods.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.PickGoodsMs = pickGoods.sys_var_value.Split('/')[1];

            //退货
            var serSysRenturnGoods = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("th_save"));
            var renturnGoods = serSysRenturnGoods.FirstOrDefault();
            if (renturnGoods == null)
            {
                renturnGoods = new mess_t_sys_system();
                renturnGoods.sys_var_value = "//";
            }
            autoMessSetting.ckRenturnGoods = renturnGoods.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.RenturnGoodsMs = renturnGoods.sys_var_value.Split('/')[1];

            //生日
            var serSysBirthday = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip"));
            // The key "vip" holds three parts: flag, a text value at index 1, and a message at
            // index 2.
            var birthday = serSysBirthday.FirstOrDefault();
            if (birthday == null)
            {
                birthday = new mess_t_sys_system();
                birthday.sys_var_value = "//";
            }

            autoMessSetting.ckBirthday = birthday.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.txtBirthday = birthday.sys_var_value.Split('/')[1];
            autoMessSetting.BirthdayMs = birthday.sys_var_value.Split('/')[2];
            //剩余积分
            var serSysSurplusIntegral = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("remainderIntegral"));
            var surplusIntegral = serSysSurplusIntegral.FirstOrDefault();
            if (surplusIntegral == null)
            {
                surplusIntegral = new mess_t_sys_system();
                // remainderIntegral and the acc_num key below both use the three-part
                // flag/value/message layout.
                surplusIntegral.sys_var_value = "//";
            }
            autoMessSetting.ckSurplusIntegral = surplusIntegral.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.txtSurplusIntegral = surplusIntegral.sys_var_value.Split('/')[1];
            autoMessSetting.SurplusIntegralMs = surplusIntegral.sys_var_value.Split('/')[2];

            //累计积分
            var serSysCumulativeIntegral = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("acc_num"));
            var cumulativeIntegral = serSysCumulativeIntegral.FirstOrDefault();
            if (cumulativeIntegral == null)
            {
                cumulativeIntegral = new mess_t_sys_system();
                cumulativeIntegral.sys_var_value = "//";
            }
            autoMessSetting.ckCumulativeIntegral = cumulativeIntegral.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.txtCumulativeIntegral = cumulativeIntegral.sys_var_value.Split('/')[1];
            autoMessSetting.CumulativeIntegralMs = cumulativeIntegral.sys_var_value.Split('/')[2];

            //会员卡充值
            var serSysRecharge = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("card_save"));
            var recharge = serSysRecharge.FirstOrDefault();
            if (recharge == null)
            {
                recharge = new mess_t_sys_system();
                // card_save is two-part, so a stored value without a slash throws at index 1.
                recharge.sys_var_value = "/";
            }
            autoMessSetting.ckRecharge = recharge.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.RechargeMS = recharge.sys_var_value.Split('/')[1];

            //优惠券到期
            var serSysVoucherDay = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_overdate"));
            var voucherDay = serSysVoucherDay.FirstOrDefault();
            if (voucherDay == null)
            {
                voucherDay = new mess_t_sys_system();
                // gift_overdate is three-part. txtVoucherDay is taken as text from index 1.
                voucherDay.sys_var_value = "//";
            }

            autoMessSetting.ckVoucherDay = voucherDay.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.txtVoucherDay = voucherDay.sys_var_value.Split('/')[1];
            autoMessSetting.VoucherDayMs = voucherDay.sys_var_value.Split('/')[2];


            //新建会员欢迎
            var serSysNewEstablish = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_new"));
            var newEstablish = serSysNewEstablish.FirstOrDefault();
            if (newEstablish == null)
            {
                newEstablish = new mess_t_sys_system();
                // The next several keys (vip_new, gift_grant, fanli_save, jici_save) all use the
                // two-part flag/message layout with a "/" placeholder.
                newEstablish.sys_var_value = "/";
            }
            autoMessSetting.ckNewEstablish = newEstablish.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.NewEstablishMs = newEstablish.sys_var_value.Split('/')[1];

            //优惠券赠送
            var serSysCoupon = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_grant"));
            var coupon = serSysCoupon.FirstOrDefault();
            if (coupon == null)
            {
                coupon = new mess_t_sys_system();
                coupon.sys_var_value = "/";
            }

            autoMessSetting.ckCoupon = coupon.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.CouponMs = coupon.sys_var_value.Split('/')[1];

            //反利返现
            var serSysRevaluationRebate = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("fanli_save"));
            var revaluationRebate = serSysRevaluationRebate.FirstOrDefault();
            if (revaluationRebate == null)
            {
                revaluationRebate = new mess_t_sys_system();
                revaluationRebate.sys_var_value = "/";
            }
            autoMessSetting.ckRevaluationRebate = revaluationRebate.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.RevaluationRebateMs = revaluationRebate.sys_var_value.Split('/')[1];

            //余额统计
            var serSysCountRecharge = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("jici_save"));
            var countRecharge = serSysCountRecharge.FirstOrDefault();
            if (countRecharge == null)
            {
                countRecharge = new mess_t_sys_system();
                countRecharge.sys_var_value = "/";
            }
            autoMessSetting.ckCountRecharge = countRecharge.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.CountRechargeMs = countRecharge.sys_var_value.Split('/')[1];

            //宝宝生日
            var serSysBabyBirthday = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipbabybirthday"));
            var babyBirthday = serSysBabyBirthday.FirstOrDefault();
            if (babyBirthday == null)
            {
                babyBirthday = new mess_t_sys_system();
                // vipbabybirthday is three-part, like the "vip" key above.
                babyBirthday.sys_var_value = "//";
            }
            autoMessSetting.ckBabyBirthday = babyBirthday.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.txtBabyBirthday = babyBirthday.sys_var_value.Split('/')[1];
            autoMessSetting.BabyBirthdayMs = babyBirthday.sys_var_value.Split('/')[2];

            //会员升级
            var serSysUpgrade = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_grade"));
            var upgrade = serSysUpgrade.FirstOrDefault();
            if (upgrade == null)
            {
                upgrade = new mess_t_sys_system();
                // vip_grade is two-part: flag and message only.
                upgrade.sys_var_value = "/";
            }
            autoMessSetting.ckUpgrade = upgrade.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.UpgradeMs = upgrade.sys_var_value.Split('/')[1];



            //储值到期
            var serSysStoredExpireWarn = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("stored_expire_warn"));
            var storedExpireWarn = serSysStoredExpireWarn.FirstOrDefault();
            // Here an empty stored value is also replaced by the placeholder. For most other keys,
            // an empty string splits into a single element, and reading [1] would throw.
            if (storedExpireWarn == null || storedExpireWarn.sys_var_value == "")
            {
                storedExpireWarn = new mess_t_sys_system();
                storedExpireWarn.sys_var_value = "//";
            }
            autoMessSetting.ckVipStoredExpireWarn = storedExpireWarn.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.txtVipStoredExpireWarn = storedExpireWarn.sys_var_value.Split('/')[1];
            autoMessSetting.VipStoredExpireWarnMs = storedExpireWarn.sys_var_value.Split('/')[2];

            //会员卡限充值
            var serSysCardLowerAmount = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("card_little"));
            var cardLowerAmount = serSysCardLowerAmount.FirstOrDefault();
            if (cardLowerAmount == null)
            {
                cardLowerAmount = new mess_t_sys_system();
                cardLowerAmount.sys_var_value = "//";
            }
            // card_little is three-part: flag, text value and message.
            autoMessSetting.ckCardLowerAmount = cardLowerAmount.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.txtCardLowerAmount = cardLowerAmount.sys_var_value.Split('/')[1];
            autoMessSetting.CardLowerAmountMs = cardLowerAmount.sys_var_value.Split('/')[2];




            //经营统计
            var system_daysum = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("daysum"));
            var system_daysums = system_daysum.FirstOrDefault();
            // daysum uses the layout flag/time/text/flag/flag. An empty value is treated like a
            // missing row, as with stored_expire_warn.
            if (system_daysums == null || system_daysums.sys_var_value == "")
            {
                system_daysums = new mess_t_sys_system();
                // The placeholder splits into three parts: "", "23:59:59" and "". Because the
                // Length > 3 check below fails for it, txtdtpTime is not set from this default
                // time and stays at its default.
                system_daysums.sys_var_value = "/23:59:59/";
            }

            autoMessSetting.cbxeveryday = system_daysums.sys_var_value.Split('/')[0] == "1";
            // Index 2 is read even when there are only three parts, so every stored daysum value
            // needs at least two slashes.
            autoMessSetting.txtMoblie = system_daysums.sys_var_value.Split('/')[2];
            // The time at index 1 and the flag at index 3 are read only when a fourth segment
            // exists. For example, "1/08:00:00/m/0/1" gives cbxeveryday true, txtMoblie "m",
            // ckbDesFlag false and txtdtpTime "08:00:00".
            if (system_daysums.sys_var_value.Split('/').Length > 3)
            {
                autoMessSetting.ckbDesFlag = system_daysums.sys_var_value.Split('/')[3] == "1";
                autoMessSetting.txtdtpTime = system_daysums.sys_var_value.Split('/')[1];
            }

            // The fifth segment is optional. In the example above, index 4 is "1", so
            // IsSendDetailMessageToDecisionMaker becomes true. With four or fewer parts, the
            // property keeps its default.
            if (system_daysums.sys_var_value.Split('/').Length > 4)
            {
                autoMessSetting.IsSendDetailMessageToDecisionMaker = system_daysums.sys_var_value.Split('/')[4] == "1";
            }

            //会员有效期
            var serSysVipUseDay = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_useday"));
            var vipUseday = serSysVipUseDay.FirstOrDefault();
            if (vipUseday == null)
            {
                vipUseday = new mess_t_sys_system();
                // vip_useday is three-part: flag, text value and message.
                vipUseday.sys_var_value = "//";
            }
            autoMessSetting.cbxVipUseDay = vipUseday.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.txtVipUseDay = vipUseday.sys_var_value.Split('/')[1];
            autoMessSetting.VipUseDayMs = vipUseday.sys_var_value.Split('/')[2];

            //会员单笔消费超过XX元预警
            var serSysVipSale = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_sale_single"));
            var vipSale = serSysVipSale.FirstOrDefault();
            if (vipSale == null)
            {
                vipSale = new mess_t_sys_system();
                vipSale.sys_var_value = "//";
            }
            // Only the flag is taken from vip_sale_single. Its other segments, even when present,
            // are not copied to the DTO.
            autoMessSetting.cbxVipSale = vipSale.sys_var_value.Split('/')[0] == "1";



            // link_net_user is read from t_sys_system here, separately from the other link_net_*
            // keys, and is copied unchanged when present.
            var systemUser = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_user"));
            var t_sys_user = systemUser.FirstOrDefault();
            if (t_sys_user != null)
            {
                autoMessSetting.link_net_user = t_sys_user.sys_var_value;
            }



            #region 会员到店(内部)
            var serStorestoreSendVipMsg = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_comein"));
            var StorestoreSendVipMsg = serStorestoreSendVipMsg.FirstOrDefault();
            // vip_comein is two-part: flag and message.
            if (StorestoreSendVipMsg == null)
            {
                StorestoreSendVipMsg = new mess_t_sys_system();
                StorestoreSendVipMsg.sys_var_value = "/";
            }
            autoMessSetting.cbxStoreSendVipMsg = StorestoreSendVipMsg.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.StoreSendVipMsg = StorestoreSendVipMsg.sys_var_value.Split('/')[1];

            #endregion

            #region 会员优惠



            var serStorestoreSendVipProMsg = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_discounts"));
            var StorestoreSendVipProMsg = serStorestoreSendVipProMsg.FirstOrDefault();
            if (StorestoreSendVipProMsg == null)
            {
                StorestoreSendVipProMsg = new mess_t_sys_system();
                // The placeholder here is "", not "/", because this key is not split. The whole
                // stored value must equal "1" for the flag to be true, so "1/anything" reads as
                // false.
                StorestoreSendVipProMsg.sys_var_value = "";
            }
            autoMessSetting.cbxStoreSendVipProMsg = StorestoreSendVipProMsg.sys_var_value == "1";

            #endregion

            #region 导购到店提醒

            var severcome_man = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipcome_man"));
            var comeMan = severcome_man.FirstOrDefault();
            if (comeMan == null)
            {
                comeMan = new mess_t_sys_system();
                // vipcome_man is two-part: flag and message.
                comeMan.sys_var_value = "/";
            }
            autoMessSetting.cbxStoreSendSaleManMsg = comeMan.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.StoreSendSaleManMsg = comeMan.sys_var_value.Split('/')[1];

            #endregion

            #region 常购会员营销


            var serStorestoreSendVipMsgOften = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipoften_man"));
            var StorestoreSendVipMsgOften = serStorestoreSendVipMsgOften.FirstOrDefault();
            if (StorestoreSendVipMsgOften == null)
            {
                StorestoreSendVipMsgOften = new mess_t_sys_system();
                StorestoreSendVipMsgOften.sys_var_value = "";
            }
            // Like vip_discounts, the whole value of vipoften_man is compared with "1", with no
            // splitting.
            autoMessSetting.cbxStoreSendVip = StorestoreSendVipMsgOften.sys_var_value == "1";
            #endregion

            var serSysVipItemInstructions = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_iteminstructions"));
            var vipItemInstructions = serSysVipItemInstructions.FirstOrDefault();
            if (vipItemInstructions == null)
            {
                vipItemInstructions = new mess_t_sys_system();
                vipItemInstructions.sys_var_value = "/";
            }
            // vip_iteminstructions and marking_send below are both two-part flag/message keys with
            // a "/" placeholder.
            autoMessSetting.cbxVipItemInstructions = vipItemInstructions.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.VipItemInstructionsMs = vipItemInstructions.sys_var_value.Split('/')[1];

            //销售助手
            var serSysMarkingSend = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("marking_send"));
            var markingSend = serSysMarkingSend.FirstOrDefault();
            if (markingSend == null)
            {
                markingSend = new mess_t_sys_system();
                markingSend.sys_var_value = "/";
            }
            autoMessSetting.cbxMarkingSend = markingSend.sys_var_value.Split('/')[0] == "1";
            autoMessSetting.MarkingSendMs = markingSend.sys_var_value.Split('/')[1];


            // The DTO returned is filled only from database reads. Placeholder rows are local
            // objects and are never saved.
            return autoMessSetting;
        }
    }
}
