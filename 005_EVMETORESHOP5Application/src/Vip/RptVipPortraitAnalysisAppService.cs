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

        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? bd = conditions["beginDate"].ToObject<DateTime?>();
                if (bd.HasValue) { beginDate = bd.Value; }
            }
            result.Add(new SqlParameter("@beginDate", SqlDbType.DateTime) { SqlValue = beginDate });
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? ed = conditions["endDate"].ToObject<DateTime?>();
                if (ed.HasValue)
                {
                    if (DateTime.Compare(ed.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = ed.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            result.Add(new SqlParameter("@endDate", SqlDbType.DateTime) { SqlValue = endDate });
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_id", SqlDbType.VarChar) { SqlValue = conditions["card_id"].ToObject<string>().Trim() });
            }

            return result;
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
                string queryMess = string.Empty;

                result.Base = this.QueryByBase(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time, ref queryMess);
                if (queryMess != null && queryMess != string.Empty)
                {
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
                result = null;
                error = ex.Message;
            }

            return result;
        }

        public RptVipPortraitAnalysisSaleDTO QueryBySale(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, DateTime? time, ref string error)
        {
            RptVipPortraitAnalysisSaleDTO res = new RptVipPortraitAnalysisSaleDTO();
            List<SqlParameter> paras = this.GetParams(conditions, time);
            SqlParameter prm1 = new SqlParameter("@rpt_id", SqlDbType.VarChar, 50) { SqlValue = "portrait_sale" };
            SqlParameter prm2 = new SqlParameter("@message", SqlDbType.VarChar, 2000) { SqlValue = "", Direction = ParameterDirection.Output };
            paras.Add(prm2);
            paras.Add(prm1);
            List<RptVipPortraitAnalysisItemDTO> lst = new List<RptVipPortraitAnalysisItemDTO>();

            using (var dbContextTransaction = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var results = Repository.Database.SqlQuery<RptVipPortraitAnalysisItemDTO>("exec pr_rpt_vip_portrait_analysis @rpt_id = @rpt_id , @card_id = @card_id, @beginDate = @beginDate, @endDate = @endDate, @message = @message out  ", paras.ToArray());
                    if (results != null)
                    {
                        lst = results.ToList<RptVipPortraitAnalysisItemDTO>();
                        res.items = new List<RptVipPortraitAnalysisItemDTO>();
                        res.clss = new List<RptVipPortraitAnalysisItemDTO>();
                        res.brands = new List<RptVipPortraitAnalysisItemDTO>();
                        lst.ForEach(v =>
                        {
                            if (v.flag == "item") { res.items.Add(v); }
                            else if (v.flag == "cls") { res.clss.Add(v); }
                            else if (v.flag == "brand") { res.brands.Add(v); }
                        });
                    }
                    var errLog = prm2.Value == DBNull.Value ? "" : (string)prm2.Value;
                    if (errLog != null)
                    {
                        error = SIConverter.TryStr(errLog);
                    }
                }
                catch (Exception ex)
                {
                    dbContextTransaction.Rollback();
                    throw ex;
                }
            }

            return res;
        }

        public RptVipPortraitAnalysisAccDTO QueryByAcc(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, DateTime? time, ref string error)
        {
            RptVipPortraitAnalysisAccDTO res = new RptVipPortraitAnalysisAccDTO();
            List<SqlParameter> paras = this.GetParams(conditions, time);
            SqlParameter prm1 = new SqlParameter("@rpt_id", SqlDbType.VarChar, 50) { SqlValue = "portrait_acc" };
            SqlParameter prm2 = new SqlParameter("@message", SqlDbType.VarChar, 2000) { SqlValue = "", Direction = ParameterDirection.Output };
            paras.Add(prm2);
            paras.Add(prm1);
            List<RptVipPortraitAnalysisAccDTO> lst = new List<RptVipPortraitAnalysisAccDTO>();

            using (var dbContextTransaction = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var results = Repository.Database.SqlQuery<RptVipPortraitAnalysisAccDTO>("exec pr_rpt_vip_portrait_analysis @rpt_id = @rpt_id , @card_id = @card_id, @beginDate = @beginDate, @endDate = @endDate, @message = @message out  ", paras.ToArray());
                    if (results != null)
                    {
                        lst = results.ToList<RptVipPortraitAnalysisAccDTO>();
                        if (lst == null || lst.Count == 0) { return res; }
                        res = lst[0];
                    }
                    var errLog = prm2.Value == DBNull.Value ? "" : (string)prm2.Value;
                    if (errLog != null)
                    {
                        error = SIConverter.TryStr(errLog);
                    }
                }
                catch (Exception ex)
                {
                    dbContextTransaction.Rollback();
                    throw ex;
                }
            }

            return res;
        }
    }
}
