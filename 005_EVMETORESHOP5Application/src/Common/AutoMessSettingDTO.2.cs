namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// Holds the automatic member-message settings. Everything except the bool switches is kept as
    /// a string, so whoever reads these values must parse any numbers or times.
    /// </summary>
    public class AutoMessSettingDTO
    {
        /// <summary>
        /// Unlike the auto-properties below, these four fields start with non-null defaults. A new
        /// instance reports "0" here, and so does one filled by Newtonsoft.Json from input that
        /// omits the key.
        /// </summary>
        private string _send_type = "0";
        public string send_type
        {
            get
            {
                return this._send_type;
            }
            set
            {
                // The setter stores whatever it is given. Assigning null leaves null and does not
                // restore the default.
                this._send_type = value;
            }
        }
        private string _onlySendWx = "0";
        public string onlySendWx
        {
            get
            {
                return this._onlySendWx;
            }
            set
            {
                this._onlySendWx = value;
            }
        }
        /// <summary>
        /// The default "5" is only text. No range or number check is made when it is set.
        /// </summary>
        private string _auto_time = "5";
        public string auto_time
        {
            get
            {
                return this._auto_time;
            }
            set
            {
                this._auto_time = value;
            }
        }
        /// <summary>
        /// From here on, auto-properties default to null for strings and false for bools, so a
        /// switch that is never set is always off.
        /// </summary>
        public string saleSMS_sendbgTitem { get; set; }
        public string saleSMS_sendedTitem { get; set; }

        public bool clearmsg_save { get; set; }
        public string daymsg { get; set; }

        public bool cbvipbirthday_save { get; set; }
        public string dayvipbirthday_save { get; set; }

        /// <summary>
        /// Defaults to "NONE" rather than null, so a settings object that never names a supplier
        /// still has a value here.
        /// </summary>
        private string _mess_supplier = "NONE";
        public string mess_supplier
        {
            get
            {
                return this._mess_supplier;
            }
            set
            {
                this._mess_supplier = value;
            }
        }
        public string link_net_ref { get; set; }
        public string link_net_id { get; set; }
        public string link_net_pass { get; set; }
        public string link_net_messname { get; set; }

        /// <summary>
        /// Each switch is listed with the string fields that follow it. Turning a switch on does
        /// not check that those strings are filled.
        /// </summary>
        public bool ckVipPay { get; set; }
        public string txtVipPay { get; set; }
        public string VipPayMs { get; set; }

        public bool ckStoredcm { get; set; }
        public string StoredcmMs { get; set; }

        public bool ckGiftExchange { get; set; }
        public string GiftExchangeMs { get; set; }

        public bool ckGountConsumption { get; set; }
        public string txtGountConsumption { get; set; }
        public string GountConsumptionMs { get; set; }

        public bool ckDeposit { get; set; }
        public string DepositMs { get; set; }

        public bool ckPickGoods { get; set; }
        public string PickGoodsMs { get; set; }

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

        public bool ckRecharge { get; set; }
        public string RechargeMS { get; set; }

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

        public bool cbxeveryday { get; set; }
        public string txtdtpTime { get; set; }
        public string txtMoblie { get; set; }
        public bool ckbDesFlag { get; set; }

        public bool IsSendDetailMessageToDecisionMaker { get; set; }

        public string txtNoteTitle { get; set; }
        public string txtNotePhone { get; set; }
        public string txtNoteContent { get; set; }

        public bool cbxVipUseDay { get; set; }
        public string txtVipUseDay { get; set; }
        public string VipUseDayMs { get; set; }

        public bool cbxVipSale { get; set; }
        public string link_net_user { get; set; }

        public bool cbxStoreSendVipMsg { get; set; }
        public string StoreSendVipMsg { get; set; }

        public bool cbxStoreSendVipProMsg { get; set; }

        public bool cbxStoreSendSaleManMsg { get; set; }
        public string StoreSendSaleManMsg { get; set; }

        public bool cbxStoreSendVip { get; set; }
        

        public bool cbxVipItemInstructions { get; set; }
        public string VipItemInstructionsMs { get; set; }

        public bool cbxMarkingSend { get; set; }
        public string MarkingSendMs { get; set; }

        public bool ckxxCoupon { get; set; }
        public bool onlySendMsg { get; set; }
        public string xxCouponMsg { get; set; }

        public bool cbyuye1 { get; set; }
        public string yuyMsg { get; set; }

        public bool cbcancelyuye { get; set; }
        public string cancelyuyueMsg { get; set; }

        public bool ckGoumaiPlus { get; set; }
        public string GoumaiPlusMsg { get; set; }

        public bool ckPulsLittle { get; set; }
        public string PulsLittleDay { get; set; }
        public string PulsLittleMsg { get; set; }



        public bool ckPulsBirthday { get; set; }

        public string PulsBirthday { get; set; }

        public string PulsBirthdayMsg { get; set; }

        public bool cbxFenxiao { get; set; }
        public string FenxiaoMsg { get; set; }

        /// <summary>
        /// 关怀消息发送时间periodtime
        /// </summary>
        public string vipCareSendBeginTime { get; set; }
        /// <summary>
        /// 关怀消息发送时间periodtimeend
        /// </summary>
        public string vipCareSendEndTime { get; set; }

        /// <summary>
        /// Stored as plain strings with no format check, so an empty or malformed value passes
        /// through unchanged.
        /// </summary>
        public string allsalehh { get; set; }

        public string Giftime { get; set; }

        public string TodaysendTime { get; set; }

        public bool ckVipjicitc { get; set; }
        public string VipjicitcMsg { get; set; }

        public bool ckVipintegralreward { get; set; }
        public string VipintegralrewardMsg { get; set; }

        public string WeixinVer { get; set; }

    }
}
