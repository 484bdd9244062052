using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// 首页提示：某类单据的待处理条数
    /// </summary>
    public class TipModData
    {
        /// <summary>单据类型(trans_no)</summary>
        public string MenuID { get; set; }
        public string MenuName { get; set; }
        public int MsgNum { get; set; }
        public bool IsShow { get; set; }
    }

    /// <summary>
    /// 首页消息：各类提示及总条数
    /// </summary>
    public class MailMsgData
    {
        public int MsgNum { get; set; }
        public List<TipModData> Tips { get; set; }

        public MailMsgData()
        {
            Tips = new List<TipModData>();
        }
    }

    /// <summary>
    /// 首页销售统计
    /// </summary>
    public class SaleStatistic
    {
        /// <summary>销售额(销售减退货)</summary>
        public decimal SaleAmt { get; set; }
        /// <summary>销售毛利</summary>
        public decimal SaleSaleProfitAmt { get; set; }
        /// <summary>销售笔数</summary>
        public int SaleBillNum { get; set; }
    }

    /// <summary>
    /// 首页提示服务
    /// </summary>
    public interface ITipMessageService
    {
        MailMsgData GetMailMsgs(string operId, string tradeType, string branch, bool isArea, string branchArea);
        List<TipModData> GetNoticeTip(string operId, string branch, string tradeType, string dataGrant, string dataItemClsv,
            string dataItemBrandv, bool isArea, string branchAreav);
        List<TipModData> GetNoticeTip(string operId);
        List<TipModData> GetUnApproveSheetTip(string operId, string branch, string tradeType, string dataGrant, string dataItemClsv,
            string dataItemBrandv, bool isArea, string branchAreav);
        List<TipModData> GetUnApproveSheetTip(string operId);
    }

    /// <summary>
    /// 首页销售统计服务
    /// </summary>
    public interface IHomeSheetService
    {
        SaleStatistic SaleStatistics(DateTime beginDate, DateTime endDate, string branchNo);
        /// <summary>dateFlag："0" 今日，"1" 昨日，"2" 本周，"3" 上周，"4" 本月，"5" 上月</summary>
        SaleStatistic SaleStatistics(string operId, string dateFlag, string branchNo);
    }

    /// <summary>
    /// 操作员退出登录
    /// </summary>
    public interface ILogOutService
    {
        /// <summary>记录操作员最后操作(退出)时间</summary>
        void RecordLastTime(string operId);
        /// <summary>PAD 端锁定退出：记录退出时间并写操作日志</summary>
        void LockLogOut(string operGuid, string serverIP, string branchNo, string operId, ref string msg, string oneKey = "");
    }
}
