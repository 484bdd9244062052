/*
 * Builds a member portrait report by filling its three sections in order: base profile, sales
 * analysis, and points and coupon figures. Each section comes from its own query call, and all
 * three calls get the same arguments. Each call reports problems through one shared message
 * string, which is appended to the caller's error. Any exception discards the whole result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipPortraitAnalysisAppService : BaseAppService
    {
        private IOperGrantService _grantSrv;
        protected IOperGrantService GrantSrv { get { return _grantSrv; } }

        public RptVipPortraitAnalysisAppService()
        {
            _grantSrv = new OperGrantService();
        }

        /// <summary>
        /// 报表查询时间范围(单位天)
        /// </summary>
        public virtual int QueryDayRange { get { return SysSettingSrv.ReportQueryDayRange(); } }

        public virtual RptVipPortraitAnalysisDTO Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time, ref string error)
        {
            RptVipPortraitAnalysisDTO result = new RptVipPortraitAnalysisDTO();

            try
            {
                // One message variable is passed by ref to all three queries and checked after
                // each call, so whatever it holds at that point is appended.
                string queryMess = string.Empty;

                result.Base = this.QueryByBase(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time, ref queryMess);
                if (queryMess != null && queryMess != string.Empty)
                {
                    // Messages accumulate with a trailing separator; for example, two messages a
                    // and b give "a, b, ".
                    error += queryMess + ", ";
                }

                result.Sale = this.QueryBySale(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time, ref queryMess);
                if (queryMess != null && queryMess != string.Empty)
                {
                    error += queryMess + ", ";
                }

                result.Acc = this.QueryByAcc(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time, ref queryMess);
                if (queryMess != null && queryMess != string.Empty)
                {
                    error += queryMess + ", ";
                }

            }
            catch (Exception ex)
            {
                // An exception in any query drops the sections already filled and replaces the
                // collected error text instead of appending to it.
                result = null;
                error = ex.Message;
            }

            return result;
        }

    }
}
