/*
 * Builds payment requests and sends them to one payment channel. A caller first builds the common
 * info, the order info and the channel-specific custom info with the three Get…Request methods,
 * then passes all three to TradePay. TradePay adds a certificate request whose ID is read from
 * database config, then calls Pay, Refund or OrderQuery according to the common info's
 * TradePayType. Any other channel throws. The software version, the certificate ID and the server
 * address all come from configuration, and a missing setting gives null, or a fallback for the
 * server address.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using Evmetor.Payments.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 支付接口
    /// </summary>
    public class PaymentsAppService : EVMETOR.ESHOP5.Application.Core.BaseAppService
    {

        /// <summary>
        /// 创建对象进行支付
        /// </summary>
        /// <param name="payWay">支付类型</param>
        /// <param name="commonInfo">通用信息</param>
        /// <param name="orderInfo">交易信息</param>
        /// <param name="customizeRequest">自定义信息请求</param>
        public TradePayResponse TradePay(Evmetor.Payments.Model.Payments payWay, Evmetor.Payments.Core.TradePayRequestCommonInfo commonInfo, 
            Evmetor.Payments.Core.TradePayRquestOrderInfo orderInfo, Evmetor.Payments.Core.CustomizeRequest customizeRequest)
        {
            // This is the only channel that is implemented, and every other payWay value reaches
            // the exception in the else branch.
            if (payWay == Evmetor.Payments.Model.Payments.迈富时POS)
            {
                // This request type joins the shared common and order info with the channel's own
                // certificate and custom payloads.
                Evmetor.Payments.Core.ConstituteRequest<Evmetor.Payments.EvmetorPay.EvmetorPayCertificateRequest, Evmetor.Payments.EvmetorPay.EvmetorPayCustomizeRequest> payRequest = new Evmetor.Payments.Core.ConstituteRequest<Evmetor.Payments.EvmetorPay.EvmetorPayCertificateRequest, Evmetor.Payments.EvmetorPay.EvmetorPayCustomizeRequest>();
                payRequest.CommonInfo = commonInfo;
                payRequest.OrderInfo = orderInfo;
                // The cast requires that customizeRequest was built by
                // GetEvmetorPayCustomizeRequest; any other CustomizeRequest subtype throws
                // InvalidCastException here.
                payRequest.CustomizeRequest = (Evmetor.Payments.EvmetorPay.EvmetorPayCustomizeRequest)customizeRequest;
                // The certificate is rebuilt from config on each call. The cast succeeds because
                // GetEvmetorPayCertificateRequest only ever constructs this subtype.
                payRequest.PayCertificate = (Evmetor.Payments.EvmetorPay.EvmetorPayCertificateRequest)GetEvmetorPayCertificateRequest();


                // The calls below go through the IPay interface that is typed on the combined
                // request.
                Evmetor.Payments.Core.IPay<Evmetor.Payments.Core.ConstituteRequest<Evmetor.Payments.EvmetorPay.EvmetorPayCertificateRequest, Evmetor.Payments.EvmetorPay.EvmetorPayCustomizeRequest>> pay = new Evmetor.Payments.EvmetorPay.EvmetorPay();
                Evmetor.Payments.EvmetorPay.EvmetorPay spay = new Evmetor.Payments.EvmetorPay.EvmetorPay();
                // If TradePayType is none of the three handled values, this empty response is what
                // the method returns.
                Evmetor.Payments.Core.TradePayResponse resp = new Evmetor.Payments.Core.TradePayResponse();
                Logger.Info("123134567987984874984646");
                if (commonInfo.TradePayType == Evmetor.Payments.Model.TradePayType.支付)
                {
                    resp = pay.Pay(payRequest);
                }
                else if (commonInfo.TradePayType == Evmetor.Payments.Model.TradePayType.退款)
                {
                    resp = pay.Refund(payRequest);
                }
                else if (commonInfo.TradePayType == Evmetor.Payments.Model.TradePayType.支付查询)
                {
                    resp = pay.OrderQuery(payRequest);
                }
                // The response is logged whichever operation ran, before it is returned.
                Logger.Info(resp);
                return resp;
            }
            else throw new Exception("暂未实现！");
        }


        /// <summary>
        /// 获取请求通用信息
        /// </summary>
        /// <param name="type">交易类型</param>
        /// <param name="currentBranchNo">当前分店号</param>
        /// <param name="currentBranchName">当前分店名</param>
        /// <param name="softwareServerIp">服务器地址</param>
        /// <param name="softwareLockNo">软加密锁号</param>
        /// <param name="payBarcode">支付条码</param>
        /// <param name="softwareName">软件名称</param>
        public Evmetor.Payments.Core.TradePayRequestCommonInfo GetRequestCommonInfo(Evmetor.Payments.Model.TradePayType type, string currentBranchNo, string currentBranchName,
            string softwareServerIp, string softwareLockNo, string payBarcode, string softwareName)
        {
            // Payment type and the UI flag are fixed here, and post-payment verification is off.
            // The software version is read from database config on each call, so it can be null
            // when the setting is absent.
            return new Evmetor.Payments.Core.TradePayRequestCommonInfo()
            {
                BranchNo = currentBranchNo,
                IsEnableCancelAfterVerification = false,
                PayBarcode = payBarcode,
                PayType = Evmetor.Payments.Model.PayType.扫码支付,
                SoftwareLockNo = softwareLockNo,
                SoftwareName = softwareName,
                SoftwareServerIp = softwareServerIp,
                SoftwareVersion = GetsoftwareVersion(),
                TradePayType = type,
                WithoutWinformUI = true
            };
        }


        /// <summary>
        /// 获取请求订单信息
        /// </summary>
        /// <param name="flowNo">流水号</param>
        /// <param name="outTradeNo">外部订单</param>
        /// <param name="payAmount">支付金额</param>
        /// <param name="refundAmount">退款金额</param>
        /// <param name="orderTitle">订单标题</param>
        /// <param name="tradeNo">支付订单号</param>
        /// <param name="randomNoLength">随机订单号长度(当支付时订单号相同时使用)</param>
        public Evmetor.Payments.Core.TradePayRquestOrderInfo GetRequestOrderInfo(string flowNo, string outTradeNo, int payAmount,
            int refundAmount, string orderTitle, string tradeNo, int randomNoLength = 0)
        {
            // The values are copied one-to-one, with orderTitle going to Title. randomNoLength
            // defaults to 0 when a caller leaves it out.
            return new Evmetor.Payments.Core.TradePayRquestOrderInfo()
            {
                OutTradeNo = outTradeNo,
                FlowNo = flowNo,
                PayAmount = payAmount,
                RandomNoLength = randomNoLength,
                RefundAmount = refundAmount,
                Title = orderTitle,
                TradeNo = tradeNo
            };
        }

        /// <summary>
        /// 获取迈富时的自定义信息
        /// </summary>
        /// <param name="branchName">分店名称</param>
        /// <param name="disCountableAmount">可打折金额</param>
        /// <param name="unDisCountableAmount">不可打折金额</param>
        /// <param name="goods">商品列表</param>
        /// <param name="orderDateTime">订单时间</param>
        /// <param name="payWay">支付类型</param>
        /// <param name="operatorId">操作员工号</param>
        /// <param name="operatorName">操作员姓名</param>
        public Evmetor.Payments.Core.CustomizeRequest GetEvmetorPayCustomizeRequest(string branchName, int disCountableAmount,
            int unDisCountableAmount, List<Evmetor.Payments.Model.Good> goods, DateTime orderDateTime,
            Evmetor.Payments.Model.EvmetorPayWay payWay, string operatorId, string operatorName)
        {
            // The operator ID also fills EvmetorPosId, so the POS terminal ID the provider sees
            // is the operator's staff number.
            return new Evmetor.Payments.EvmetorPay.EvmetorPayCustomizeRequest()
            {
                BranchName = branchName,
                DisCountableAmount = disCountableAmount,
                Goods = goods,
                OrderDateTime=orderDateTime,
                PayWay=payWay,
                EvmetorOperatorId=operatorId,
                EvmetorOperatorName=operatorName,
                UnDisCountableAmount=unDisCountableAmount,
                EvmetorPosId = operatorId
            };
        }

        /// <summary>
        /// 获取支付授权请求信息
        /// </summary>
        public Evmetor.Payments.Core.PayCertificateRequest GetEvmetorPayCertificateRequest()
        {
            string evmetorPayId = GetEvmetorPayId();//这里用的是档案ID。
            // The return type is the base PayCertificateRequest, and TradePay casts it back to
            // this subtype.
            Evmetor.Payments.EvmetorPay.EvmetorPayCertificateRequest cer = new Evmetor.Payments.EvmetorPay.EvmetorPayCertificateRequest()
            {
                EvmetorPayId = evmetorPayId
            };
            return cer;
        }
        /// <summary>
        /// 获取档案ID值
        /// </summary>
        private string GetEvmetorPayId()
        {
            // The null default means a missing setting gives a null EvmetorPayId rather than an
            // exception.
            string sys1 = ConfigManager.GetDBConfig<string>("sisspay_shopno", null);
            return sys1;
        }

        /// <summary>
        /// 获取服务器地址
        /// </summary>
        /// <param name="payment">支付类型</param>
        public string GetServerIp(Evmetor.Payments.Model.Payments payment)
        {
            string result = string.Empty;
            if (payment == Evmetor.Payments.Model.Payments.迈富时POS)
            {
                // When no row exists for this key, the hard-coded fallback address on the next
                // line is used instead.
                var request = ConfigManager.GetConfig("sisspay_sisspayapi", false);
                result = request == null ? "payapi.example" : request.sys_var_value;//如未配置，则使用默认值
            }
            return result;
        }

        /// <summary>
        /// 版本号
        /// </summary>
        private string GetsoftwareVersion()
        {
            // A missing DataBase_Version setting yields null, which then flows into
            // SoftwareVersion.
            string v = ConfigManager.GetDBConfig<string>("DataBase_Version", null);
            return v;
        }
    }
}
