// Stands in for: EVMETOR.ISHOP4.WEBSERVICE.PosServiceBll, the maker's client of the POS server
// (membership cards, stored value, PLUS plans). Plain stand-in: no POS server is reachable from
// here, so the connection test fails, look-ups find nothing, writes are not made and stored value
// is never deducted (unpaid). Only the members the code calls.
using System;
using System.Data;

namespace EVMETOR.ISHOP4.WEBSERVICE
{
    public class PosServiceBll
    {
        private const string NotConnected = "POS服务未连接";

        /// <summary>连接测试</summary>
        public bool TestConnection()
        {
            return false;
        }

        /// <summary>POS 服务端的公司名</summary>
        public string GetConnection()
        {
            throw new InvalidOperationException(NotConnected);
        }

        /// <summary>会员卡号是否已存在</summary>
        public bool CheckVipCardId(string cardId)
        {
            return false;
        }

        public bool ExistsMobileSame(string cardId, string mobile)
        {
            return false;
        }

        public bool ExistsSocialSame(string cardId, string socialId)
        {
            return false;
        }

        /// <summary>发卡，返回写入条数</summary>
        public int SendVipInfo(object vipInfo)
        {
            return 0;
        }

        public bool InsertMombabySpecInfo(object specInfo, out string errMsg)
        {
            errMsg = NotConnected;
            return false;
        }

        /// <summary>会员卡信息（无卡时为空表）</summary>
        public DataTable GetSingleVipCard(string cardId, bool byCardNo, int cardKind, string branchNo, string operId)
        {
            return new DataTable();
        }

        /// <summary>PLUS 方案与会员信息（无方案时为空集）</summary>
        public DataSet GetVipPlusPlanAndInfo(string cardId, string cardType)
        {
            return new DataSet();
        }

        /// <summary>扣减储值卡金额：未连接时不扣款，rtnMsg 说明原因</summary>
        public bool SavCardPlusAmt2(string branchNo, bool isReturn, string cardId, string cardNo, string cardPass, decimal amount,
            bool checkPass, string flowNo, string operId, bool isOffline, object payInfo, string payFlag, ref string rtnMsg)
        {
            rtnMsg = NotConnected + "，储值卡未扣款";
            return false;
        }

        /// <summary>写入 PLUS 购买记录</summary>
        public bool BuyVipPlus(string cardId, string plusNo, string flowNo, string branchNo, string operId, string saleMan, DataTable purTable)
        {
            return false;
        }
    }
}
