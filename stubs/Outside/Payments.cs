// Stands in for: Evmetor.Payments, the maker's payment-gateway client library (a payment service).
// Plain stand-in: no gateway is reachable from here, so every pay, refund and query answers
// "unpaid" (IsSuccess false, TradeStatus 未支付). Only the members the code calls.
using System;
using System.Collections.Generic;
using Evmetor.Payments.Core;
using Evmetor.Payments.Model;

namespace Evmetor.Payments.Model
{
    /// <summary>支付通道</summary>
    public enum Payments { 迈富时POS }

    /// <summary>交易类型</summary>
    public enum TradePayType { 支付, 退款, 支付查询 }

    /// <summary>支付方式</summary>
    public enum PayType { 扫码支付 }

    /// <summary>迈富时支付方式</summary>
    public enum EvmetorPayWay { }

    /// <summary>订单商品</summary>
    public class Good { }
}

namespace Evmetor.Payments.Core
{
    /// <summary>交易通用信息</summary>
    public class TradePayRequestCommonInfo
    {
        public string BranchNo { get; set; }
        public bool IsEnableCancelAfterVerification { get; set; }
        public string PayBarcode { get; set; }
        public PayType PayType { get; set; }
        public string SoftwareLockNo { get; set; }
        public string SoftwareName { get; set; }
        public string SoftwareServerIp { get; set; }
        public string SoftwareVersion { get; set; }
        public TradePayType TradePayType { get; set; }
        public bool WithoutWinformUI { get; set; }
    }

    /// <summary>交易订单信息（金额单位：分）</summary>
    public class TradePayRquestOrderInfo
    {
        public string OutTradeNo { get; set; }
        public string FlowNo { get; set; }
        public int PayAmount { get; set; }
        public int RandomNoLength { get; set; }
        public int RefundAmount { get; set; }
        public string Title { get; set; }
        public string TradeNo { get; set; }
    }

    /// <summary>通道自定义信息</summary>
    public abstract class CustomizeRequest { }

    /// <summary>通道授权信息</summary>
    public abstract class PayCertificateRequest { }

    /// <summary>一次交易请求：通用信息 + 订单信息 + 授权 + 自定义信息</summary>
    public class ConstituteRequest<TCertificate, TCustomize>
        where TCertificate : PayCertificateRequest
        where TCustomize : CustomizeRequest
    {
        public TradePayRequestCommonInfo CommonInfo { get; set; }
        public TradePayRquestOrderInfo OrderInfo { get; set; }
        public TCertificate PayCertificate { get; set; }
        public TCustomize CustomizeRequest { get; set; }
    }

    /// <summary>交易结果</summary>
    public class TradePayResponse
    {
        public bool IsSuccess { get; set; }
        public string TradeStatus { get; set; }
        public string OutTradeNo { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return string.Format("IsSuccess={0}, TradeStatus={1}, OutTradeNo={2}, Message={3}", IsSuccess, TradeStatus, OutTradeNo, Message);
        }
    }

    /// <summary>支付通道</summary>
    public interface IPay<TRequest>
    {
        TradePayResponse Pay(TRequest request);
        TradePayResponse Refund(TRequest request);
        TradePayResponse OrderQuery(TRequest request);
    }
}

namespace Evmetor.Payments.EvmetorPay
{
    public class EvmetorPayCertificateRequest : PayCertificateRequest
    {
        /// <summary>档案ID</summary>
        public string EvmetorPayId { get; set; }
    }

    public class EvmetorPayCustomizeRequest : CustomizeRequest
    {
        public string BranchName { get; set; }
        public int DisCountableAmount { get; set; }
        public int UnDisCountableAmount { get; set; }
        public List<Good> Goods { get; set; }
        public DateTime OrderDateTime { get; set; }
        public EvmetorPayWay PayWay { get; set; }
        public string EvmetorOperatorId { get; set; }
        public string EvmetorOperatorName { get; set; }
        public string EvmetorPosId { get; set; }
    }

    /// <summary>迈富时收单通道：此处无网关可连，一律答复未支付</summary>
    public class EvmetorPay : IPay<ConstituteRequest<EvmetorPayCertificateRequest, EvmetorPayCustomizeRequest>>
    {
        public TradePayResponse Pay(ConstituteRequest<EvmetorPayCertificateRequest, EvmetorPayCustomizeRequest> request)
        {
            return Unpaid(request, "支付网关不可用，未支付");
        }

        public TradePayResponse Refund(ConstituteRequest<EvmetorPayCertificateRequest, EvmetorPayCustomizeRequest> request)
        {
            return Unpaid(request, "支付网关不可用，未退款");
        }

        public TradePayResponse OrderQuery(ConstituteRequest<EvmetorPayCertificateRequest, EvmetorPayCustomizeRequest> request)
        {
            return Unpaid(request, "支付网关不可用，订单未支付");
        }

        private static TradePayResponse Unpaid(ConstituteRequest<EvmetorPayCertificateRequest, EvmetorPayCustomizeRequest> request, string message)
        {
            return new TradePayResponse
            {
                IsSuccess = false,
                TradeStatus = "未支付",
                OutTradeNo = request != null && request.OrderInfo != null ? request.OrderInfo.OutTradeNo : null,
                Message = message
            };
        }
    }
}
