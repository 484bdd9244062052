/*
 * Carries the automatic message settings as a plain property bag. No property checks or converts
 * its value. Most settings come in groups that share a name: a bool switch (ck, cbx or cb prefix),
 * a message text (Ms or Msg suffix) and, for some, a txt value kept as a string. Numbers, days and
 * times are all held as strings, so callers must parse them.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 短信设置对象类
    /// </summary>
    public partial class AutoMessSettingDTO
    {
        /// <summary>
        /// send_type reads and writes the _send_type field instead of an auto-property.
        /// </summary>
        public string send_type { get { return _send_type; } set { _send_type = value; } }
        public string onlySendWx { get { return _onlySendWx; } set { _onlySendWx = value; } }
        /// <summary>
        /// Starts as "0", so onlySendWx reads "0" until it is set. It is a string, unlike the bool
        /// onlySendMsg further down.
        /// </summary>
        private string _onlySendWx = "0";
        /// <summary>
        /// auto_time only passes the value to _auto_time and back, with no checks.
        /// </summary>
        public string auto_time { get {
                return _auto_time;
            } set {
                _auto_time = value;
            } }
        public string saleSMS_sendedTitem { get; set; }
        /// <summary>
        /// mess_supplier wraps _mess_supplier the same way.
        /// </summary>
        public string mess_supplier { get { return _mess_supplier; } set { _mess_supplier = value; } }
        /// <summary>
        /// The four link_net fields and link_net_user are plain strings with no checks, so empty
        /// values pass through as given.
        /// </summary>
        public string link_net_ref { get; set; }
        public string link_net_id { get; set; }
        public string link_net_pass { get; set; }
        public string link_net_messname { get; set; }

        /// <summary>
        /// clearmsg_save is the switch, and daymsg below holds its day count as text.
        /// </summary>
        public bool clearmsg_save { get; set; }

        public string daymsg { get; set; }   //会员流失后铅规

        public bool cbvipbirthday_save { get; set; }   //会员生日自动发送短信

        public string dayvipbirthday_save { get; set; }     //多少天内会员生日

        /// <summary>
        /// ckVipPay, txtVipPay and VipPayMs form the first switch, value and message group. The
        /// groups that follow use the same pattern.
        /// </summary>
        public bool ckVipPay { get; set; }
        public string txtVipPay { get; set; }
        public string VipPayMs { get; set; }
        public bool ckStoredcm { get; set; }
        public string StoredcmMs { get; set; }
        public bool ckGiftExchange { get; set; }
        public string GiftExchangeMs { get; set; }
        /// <summary>
        /// The switch is spelled ckGountConsumption, and it is paired with txtGountConsumption and
        /// GountConsumptionMs.
        /// </summary>
        public bool ckGountConsumption { get; set; }
        public string txtGountConsumption { get; set; }
        public string GountConsumptionMs { get; set; }
        public bool ckDeposit { get; set; }
        public string DepositMs { get; set; }
        public bool ckPickGoods { get; set; }
        public string PickGoodsMs { get; set; }
        /// <summary>
        /// RenturnGoods is spelled the same way in the switch and the message, so both names must
        /// change together.
        /// </summary>
        public bool ckRenturnGoods { get; set; }
        public string RenturnGoodsMs { get; set; }
        public bool ckBirthday { get; set; }
        public string txtBirthday { get; set; }
        public string BirthdayMs { get; set; }
        public bool ckSurplusIntegral { get; set; }
        public string txtSurplusIntegral { get; set; }
        public string SurplusIntegralMs { get; set; }
        public bool ckCumulativeIntegral { get; set; }
        public string txtCumulativeIntegral { get; set; }
        public string CumulativeIntegralMs { get; set; }
        /// <summary>
        /// Some groups end in MS rather than Ms, as RechargeMS does, so the suffixes are not
        /// uniform.
        /// </summary>
        public bool ckRecharge { get; set; }
        public string RechargeMS { get; set; }
        /// <summary>
        /// Here the txt value comes after the message, unlike in the earlier groups.
        /// </summary>
        public bool ckVoucherDay { get; set; }
        public string VoucherDayMs { get; set; }
        public string txtVoucherDay { get; set; }
        public bool ckNewEstablish { get; set; }
        public string NewEstablishMs { get; set; }
        public bool ckCoupon { get; set; }
        public string CouponMs { get; set; }
        public bool ckRevaluationRebate { get; set; }
        public string RevaluationRebateMs { get; set; }
        public bool ckCountRecharge { get; set; }
        public string CountRechargeMs { get; set; }
        public bool ckBabyBirthday { get; set; }
        public string BabyBirthdayMs { get; set; }
        public string txtBabyBirthday { get; set; }
        public bool ckUpgrade { get; set; }
        public string UpgradeMs { get; set; }
        public bool ckVipStoredExpireWarn { get; set; }
        public string VipStoredExpireWarnMs { get; set; }
        public string txtVipStoredExpireWarn { get; set; }
        public bool ckCardLowerAmount { get; set; }
        public string txtCardLowerAmount { get; set; }
        public string CardLowerAmountMs { get; set; }
        /// <summary>
        /// cbxeveryday is paired with txtdtpTime, a time kept as a string.
        /// </summary>
        public bool cbxeveryday { get; set; }
        public string txtdtpTime { get; set; }
        public string txtMoblie { get; set; }
        public bool ckbDesFlag { get; set; }
        /// <summary>
        /// IsSendDetailMessageToDecisionMaker is a bare bool with no message or value property
        /// beside it.
        /// </summary>
        public bool IsSendDetailMessageToDecisionMaker { get; set; }
        /// <summary>
        /// txtNoteTitle, txtNotePhone and txtNoteContent are free text with no switch of their own.
        /// </summary>
        public string txtNoteTitle { get; set; }
        public string txtNotePhone { get; set; }
        public string txtNoteContent { get; set; }
        public bool cbxVipUseDay { get; set; }
        public string txtVipUseDay { get; set; }
        public string VipUseDayMs { get; set; }
        public bool cbxVipSale { get; set; }
        public string link_net_user { get; set; }
        public bool cbxStoreSendVipMsg { get; set; }     //门店登录用户创建的会员卡消息是否发送（true:发送   false:不发送）
        /// <summary>
        /// StoreSendVipMsg holds the message for the cbxStoreSendVipMsg switch.
        /// </summary>
        public string StoreSendVipMsg { get; set; }
        public bool cbxStoreSendVipProMsg { get; set; }     //门店登录用户创建会员卡内容设置
        public bool cbxStoreSendSaleManMsg { get; set; }    //营业员登录用户创建的会员卡消息是否发送
        public string StoreSendSaleManMsg { get; set; }
        /// <summary>
        /// cbxStoreSendVip and cbxVipSale are bare switches with no message property.
        /// </summary>
        public bool cbxStoreSendVip { get; set; }
        public bool cbxVipItemInstructions { get; set; }
        public string VipItemInstructionsMs { get; set; }
        public bool cbxMarkingSend { get; set; }
        public string MarkingSendMs { get; set; }
        /// <summary>
        /// ckxxCoupon pairs with xxCouponMsg. onlySendMsg sits between them and is not part of that
        /// pair.
        /// </summary>
        public bool ckxxCoupon { get; set; } 
        public bool onlySendMsg { get; set; } 
        public string xxCouponMsg { get; set; }
        public bool cbyuye1 { get; set; } 
        public string yuyMsg { get; set; }
        public bool cbcancelyuye { get; set; } 
        public string cancelyuyueMsg { get; set; }
        public bool ckGoumaiPlus { get; set; } 
        public string GoumaiPlusMsg { get; set; }
        /// <summary>
        /// PulsLittleDay and PulsBirthday hold their values without a txt prefix, unlike the
        /// earlier groups.
        /// </summary>
        public bool ckPulsLittle { get; set; } 
        public string PulsLittleDay { get; set; }
        public string PulsLittleMsg { get; set; }
        public bool ckPulsBirthday { get; set; } 
        public string PulsBirthday { get; set; }
        public string PulsBirthdayMsg { get; set; }
        public bool cbxFenxiao { get; set; } 
        public string FenxiaoMsg { get; set; }
        /// <summary>
        /// vipCareSendBeginTime is a time kept as a string with no switch.
        /// </summary>
        public string vipCareSendBeginTime { get; set; }
        public string allsalehh { get; set; }  //客户价格最低销售百分比
        public string Giftime { get; set; }   // 会员营销短信发送时间
        public string TodaysendTime { get; set; }   // 当日发送会员营销短信时间
        public bool ckVipjicitc { get; set; } 
        public string VipjicitcMsg { get; set; }
        public bool ckVipintegralreward { get; set; } 
        public string VipintegralrewardMsg { get; set; }
      
        /// <summary>
        /// WeixinVer is a free string with no checks.
        /// </summary>
        public string WeixinVer { get; set; } 
    }
}
