namespace EVMETOR.ESHOP5.Domain.Rtm.Contract
{
    /// <summary>
    /// 零售参数服务
    /// </summary>
    public interface ISaleSettingService
    {
        /// <summary>营业员提成报表是否计算毛利(1 是)</summary>
        int RptSalemanProfit();
        /// <summary>交款上限提醒</summary>
        int JKUpAlert();
        /// <summary>交款下限提醒</summary>
        int JKDownAlert();
        /// <summary>交款上限</summary>
        int JKUpAmt();
        /// <summary>交款下限</summary>
        int JKDownAmt();
        /// <summary>交款分数</summary>
        int JKAmtFs();
    }
}
