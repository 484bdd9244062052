using System;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 许可服务请求类型
    /// </summary>
    public enum LicenseRequestId
    {
        iRequestLoginV2,
        iRequestOnLineV2,
        iRequestLogout,
        iRequestPrint,
        iRequestForciblyOut,
        iRequestGrantInfoV2,
        iRequestRegistered,
        iRequestDelay,
        iRequestCheckFunValueV2,
        iRequestCheckFaceRecognitionV2,
        iRequestWebDataEncrypt,
    }

    /// <summary>
    /// 许可服务请求数据
    /// </summary>
    public class LicenseRequest
    {
        public LicenseRequestId RequId { get; set; }
        public int ProductId { get; set; }
        public string BranchNo { get; set; }
        public string OperId { get; set; }
        public string DbCheck { get; set; }
        public string DbHost { get; set; }
        public string DbName { get; set; }
        public int Flag { get; set; }
        public string SysGuid { get; set; }
        public string OneKey { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// 许可服务报文：请求
    /// </summary>
    public class Request<T>
    {
        public string Version { get; set; }
        public T Data { get; set; }
    }

    /// <summary>
    /// 许可服务报文：应答（Code 为 0 表示成功）
    /// </summary>
    public class Response<T>
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string Version { get; set; }
        public T Data { get; set; }
    }

    /// <summary>
    /// 报文内容（加密后的文本）
    /// </summary>
    public class Default
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// 带签名的报文内容
    /// </summary>
    public class DataContent
    {
        public string Content { get; set; }
        public string Sign { get; set; }
    }

    /// <summary>
    /// 许可操作结果码
    /// </summary>
    public enum LockOperResultCode
    {
        Failed = -1,
        Sucess = 0,
        成功 = 0,
    }

    /// <summary>
    /// 加密狗状态
    /// </summary>
    public enum LockState
    {
        LockUnRegist = 0,
        LockRegisted = 1,
        集散型 = 2,
    }

    /// <summary>
    /// 加密狗类型（许可服务返回的整数）
    /// </summary>
    public enum LockType
    {
    }

    /// <summary>
    /// 许可操作结果
    /// </summary>
    public class LockOperResult<T>
    {
        public LockOperResultCode Code { get; set; }
        public string Message { get; set; }
        public string Version { get; set; }
        public T Data { get; set; }
    }

    /// <summary>
    /// 登录、在线、注册类许可结果
    /// </summary>
    public class LockLoginResultData
    {
        public string Content { get; set; }
        public string Sign { get; set; }
        public bool IsOnline { get; set; }
        public string DynamicKey { get; set; }
        public LockState State { get; set; }
        public LockType Type { get; set; }
        public string LockNo { get; set; }
        public string SerialNo { get; set; }
        public string SysNewDate { get; set; }
        public string ControlIdentification { get; set; }
        public string RegNum { get; set; }
        public string BranchRegNum { get; set; }
        public string Customer { get; set; }
    }

    /// <summary>
    /// 许可授权信息
    /// </summary>
    public class LockGrantResultData
    {
        public string LockNo { get; set; }
        public string SerialNo { get; set; }
        public LockState State { get; set; }
        public int ClientNumber { get; set; }
        public string Customer { get; set; }
        public string Area { get; set; }
        public string RegisterDate { get; set; }
        public string PurchaseDate { get; set; }
        public string Agent { get; set; }
        public int BranchNumber { get; set; }
        public bool IsDemo { get; set; }
    }

    /// <summary>
    /// 许可在线用户
    /// </summary>
    public class OnlineUser
    {
        public string row_number { get; set; }
        public string branch_no { get; set; }
        public string oper_id { get; set; }
        public string web_online { get; set; }
        public string pos_online { get; set; }
        public string web_time { get; set; }
        public string pos_time { get; set; }
        public string guid { get; set; }
        public string kz_online { get; set; }
    }

    /// <summary>
    /// 许可服务异常
    /// </summary>
    public class LicHelperException : Exception
    {
        public LicHelperException(string message) : base(message)
        {
        }

        public LicHelperException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
