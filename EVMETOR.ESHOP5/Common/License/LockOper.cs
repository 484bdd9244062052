using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 许可服务操作（注册、延期、授权信息、增值功能）。
    /// 请求以 JSON 明文（不经本层加密）发往许可服务 http://{LicenseServerHost}:15150/check/lsv3；
    /// 本层不持有许可报文的密钥，成功应答的加密内容无法在此校验，一律按未通过处理。
    /// </summary>
    public static class LockOper
    {
        /// <summary>本产品在许可服务中的产品编号</summary>
        private const int ProductId = 80;

        /// <summary>
        /// 许可服务使用的产品编号；各行业版本（TradeVersions）均按本产品注册
        /// </summary>
        public static int GetProductId(string tradeVersions)
        {
            return ProductId;
        }

        /// <summary>
        /// 注册：返回 0 表示请求已应答（结果见 result），-1 表示请求失败（原因见 err）
        /// </summary>
        public static int RegisterSoftV2(string registerCode, string sysGuid, ref LockOperResult<LockLoginResultData> result, ref string err)
        {
            return Call(LicenseRequestId.iRequestRegistered, "0000", "1001", "1\r\n" + (registerCode ?? string.Empty).Trim(), ref result, ref err);
        }

        /// <summary>
        /// 延期：返回值同 RegisterSoftV2
        /// </summary>
        public static int DelaySoftV2(string delayCode, string sysGuid, ref LockOperResult<LockLoginResultData> result, ref string err)
        {
            return Call(LicenseRequestId.iRequestDelay, "0000", "1001", (delayCode ?? string.Empty).Trim(), ref result, ref err);
        }

        /// <summary>
        /// 许可授权信息：返回值同 RegisterSoftV2
        /// </summary>
        public static int GrantInfoSoftV2(string operId, string branchNo, string sysGuid, ref LockOperResult<LockGrantResultData> result, ref string err)
        {
            return Call(LicenseRequestId.iRequestGrantInfoV2, branchNo, operId, string.Empty, ref result, ref err);
        }

        /// <summary>
        /// 增值功能 workCode 是否已开通；未开通或无法确认时返回 false，message 为原因
        /// </summary>
        public static bool ValueAddedFunV2(string workCode, string vafunc, string branchNo, ref string message)
        {
            LockOperResult<LockLoginResultData> result = null;
            string err = string.Empty;
            int rc = Call(LicenseRequestId.iRequestCheckFunValueV2, branchNo, "1001", (workCode ?? string.Empty).Trim() + "\t" + (vafunc ?? string.Empty).Trim(), ref result, ref err);
            message = rc != 0 ? err : result.Message;
            return rc == 0 && result.Code == LockOperResultCode.Sucess;
        }

        private static int Call<T>(LicenseRequestId requId, string branchNo, string operId, string data, ref LockOperResult<T> result, ref string err) where T : new()
        {
            result = new LockOperResult<T> { Code = LockOperResultCode.Failed, Message = string.Empty, Data = new T() };
            try
            {
                LicenseRequest req = new LicenseRequest
                {
                    RequId = requId,
                    ProductId = ProductId,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbHost = LicenseHelperV2Common.DB_ADDR,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = data,
                };
                Request<Default> envelope = new Request<Default> { Version = "1.0.0", Data = new Default { Content = JsonConvert.SerializeObject(req) } };
                string url = "http://" + LicenseHelperV2Common.DB_HOST.Trim() + ":15150/check/lsv3";
                Response<DataContent> response = JsonConvert.DeserializeObject<Response<DataContent>>(LicenseHelperV2Common.Post(url, JsonConvert.SerializeObject(envelope)));
                if (response == null)
                {
                    throw new LicHelperException("许可服务返回的信息异常！");
                }
                if (response.Code != 0)
                {
                    result.Message = response.Message ?? string.Empty;
                    return 0;
                }
                throw new LicHelperException("许可服务返回的信息无法校验！");
            }
            catch (System.Exception ex)
            {
                err = ex.Message;
                return -1;
            }
        }
    }
}
