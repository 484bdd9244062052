// Stands in for: JALVINO.Mall.Service, the maker's client for its WeChat mall 3.0 server (lottery
// activities, winning records, prize exchange). Plain stand-in: no mall server is reachable, so each
// service answers as a mall that holds no records would. Only the members the code calls.
using System;
using System.Collections.Generic;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using Newtonsoft.Json;

namespace JALVINO.Mall.Service
{
    /// <summary>商城连接配置（店铺号、密钥、偏移量、是否测试环境）</summary>
    public static class MSConfig
    {
        public static bool IsTest { get; set; }
        public static string ShopId { get; set; }
        public static string PrivateKey { get; set; }
        public static string IV { get; set; }
    }
}

namespace JALVINO.Mall.Service.Model
{
    /// <summary>接口调用结果</summary>
    public class MInvokeResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }
}

namespace JALVINO.Mall.Service.Model.Web
{
    public class WinningRecordRequest
    {
        public string activityAgg { get; set; }
        public string prizeItemAgg { get; set; }
        public int cashStatus { get; set; }
        public string userPhone { get; set; }
        public int pageSize { get; set; }
        public int pageNumber { get; set; }
    }

    public class LWinningRecordIndex
    {
        public string id { get; set; }
        public string activityId { get; set; }
        public string lotteryActivityId { get; set; }
        public string lotteryRecordId { get; set; }
        public string cardId { get; set; }
        public int cashStatus { get; set; }
        public string cashTime { get; set; }
        public string prizeItemName { get; set; }
        public string prizeValue { get; set; }
        public string userPhone { get; set; }
        public string createdTime { get; set; }
        public string deliveryType { get; set; }
        public string receiverName { get; set; }
        public string receiverPhone { get; set; }
        public string receiverAddresss { get; set; }
    }

    public class WinningRecordPageResponse
    {
        public List<LWinningRecordIndex> records { get; set; }
        public int total { get; set; }
    }

    /// <summary>兑奖请求</summary>
    public class LExchangePrize
    {
        public long id { get; set; }
        public long lotteryActivityId { get; set; }
    }

    public class LItem
    {
        public string prizeItemAgg { get; set; }
        public string name { get; set; }
    }

    public class LotteryActivity
    {
        public string activityAgg { get; set; }
        public string activityName { get; set; }
        public List<LItem> prizeItems { get; set; }
    }

    public class LRecordRequest
    {
        public string activityAgg { get; set; }
        public string cardId { get; set; }
        public long lotteryTimeStart { get; set; }
        public long lotteryTimeEnd { get; set; }
        public int pageSize { get; set; }
        public int pageNumber { get; set; }
    }

    public class LRecordIndex
    {
        public string cardId { get; set; }
        public string createdTime { get; set; }
        public string remark { get; set; }
    }

    public class LRecordPageResponse
    {
        public List<LRecordIndex> records { get; set; }
        public int total { get; set; }
    }
}

namespace JALVINO.Mall.Service.Service
{
    /// <summary>
    /// 商城接口调用：应答正文交给调用方挂接的反序列化方法（未挂接时用 Json.NET）。
    /// 此处无商城服务器，应答为空商城的应答。
    /// </summary>
    public abstract class MallService
    {
        public event Func<object, string> SerializeObjectCompleted;
        public event Func<string, Type, object> DeserializeObjectCompleted;

        protected abstract Type ResultType { get; }

        /// <summary>空商城对该请求的应答正文</summary>
        protected abstract string EmptyMallAnswer { get; }

        /// <summary>空商城拒绝该请求时的原因，否则为 null</summary>
        protected virtual string Refuse(object request) { return null; }

        public MInvokeResult Invoke(object request)
        {
            if (string.IsNullOrEmpty(MSConfig.ShopId))
                return new MInvokeResult { Success = false, Message = "未配置商城店铺号" };
            string error = Refuse(request);
            if (error != null)
                return new MInvokeResult { Success = false, Message = error };
            object result = DeserializeObjectCompleted != null
                ? DeserializeObjectCompleted(EmptyMallAnswer, ResultType)
                : JsonConvert.DeserializeObject(EmptyMallAnswer, ResultType);
            return new MInvokeResult { Success = true, Result = result };
        }
    }

    /// <summary>中奖记录分页查询</summary>
    public class LWinningRecordService : MallService
    {
        protected override Type ResultType { get { return typeof(WinningRecordPageResponse); } }
        protected override string EmptyMallAnswer { get { return "{\"records\":[],\"total\":0}"; } }
    }

    /// <summary>抽奖记录分页查询</summary>
    public class LRecordService : MallService
    {
        protected override Type ResultType { get { return typeof(LRecordPageResponse); } }
        protected override string EmptyMallAnswer { get { return "{\"records\":[],\"total\":0}"; } }
    }

    /// <summary>抽奖活动列表</summary>
    public class LActivityService : MallService
    {
        protected override Type ResultType { get { return typeof(List<LotteryActivity>); } }
        protected override string EmptyMallAnswer { get { return "[]"; } }
    }

    /// <summary>批量兑奖：空商城里没有可兑的中奖记录</summary>
    public class BatchExchangePrizeService : MallService
    {
        protected override Type ResultType { get { return typeof(object); } }
        protected override string EmptyMallAnswer { get { return "null"; } }

        protected override string Refuse(object request)
        {
            var prizes = request as List<LExchangePrize>;
            return prizes != null && prizes.Count > 0 ? "中奖记录不存在：" + prizes[0].id : null;
        }
    }
}
