/*
 * Answers portrait-analysis requests through four POST actions. Each action turns the JSON body
 * into a name-to-token dictionary with CreateDic and passes it to one method of
 * RptVipPortraitAnalysisAppService. Along with it go the current operator, branch, trade type,
 * area-login flag and area number, and the returned object is wrapped in a QueryOneResponseDTO.
 * The service reports problems through a ref message string, which the actions copy into the
 * response while still returning any data the service produced. BuildSystemSetting extends the
 * base settings with the query day range and the area-management value, read through a
 * SysSettingService created per controller.
 */
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    using System;
    using System.Collections.Generic;
    using System.Web.Http;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Application.Vip;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;

    public class RptVipPortraitAnalysisController : BaseController
    {
        #region  基础

        /// <summary>
        /// Assigned in the constructor and never reassigned, so SysSettingSrv is non-null for the
        /// controller's lifetime.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        /// <summary>
        /// Casts the service handed to base in the constructor. The cast yields null if BaseAS
        /// holds another type, and any action would then throw into its catch block.
        /// </summary>
        protected RptVipPortraitAnalysisAppService ChartSrv
        {
            get { return this.BaseAS as RptVipPortraitAnalysisAppService; }
        }

        protected ISysSettingService SysSettingSrv
        {
            get
            {
                return _sysSetSrv;
            }
        }

        #endregion

        public RptVipPortraitAnalysisController()
            : base(new RptVipPortraitAnalysisAppService())
        {
            // Each controller instance gets its own settings service, which VipManageByArea reads
            // through.
            _sysSetSrv = new SysSettingService();
        }

        #region 方法重写

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public virtual QueryOneResponseDTO<RptVipPortraitAnalysisDTO> Query([FromBody]JObject data)
        {
            var resp = new QueryOneResponseDTO<RptVipPortraitAnalysisDTO>();
            try
            {
                if (data == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                
                // No override date is passed, so systemDate reaches the service as null.
                DateTime? systemDate = null;
                string msg = string.Empty;
                var ddata = CreateDic(data);

                // msg starts empty, and the service may set it through the ref parameter. A
                // non-null, non-empty message marks the response as failed.
                var result = ChartSrv.Query(ddata, this.CurrentOperId, this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, systemDate, ref msg);
                if (null != msg && msg != string.Empty)
                {
                    resp.success = false;
                    resp.message = msg;
                }
                // An error message and data can both be returned: failure is flagged from msg
                // while a non-null result is still attached.
                if (result != null)
                {
                    resp.data = result;
                }
                return resp;
            }
            catch (Exception ex)
            {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }
        }

        /// <summary>
        /// 查询基本信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public virtual QueryOneResponseDTO<RptVipPortraitAnalysisBaseDTO> QueryByBase([FromBody]JObject data)
        {
            var resp = new QueryOneResponseDTO<RptVipPortraitAnalysisBaseDTO>();
            try {
                if (data == null) {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp; 
                }
               
                DateTime? systemDate = null;
                string msg = string.Empty;
                var ddata = CreateDic(data);

                // Follows the same flow as Query, but calls QueryByBase with the same context
                // arguments.
                var result = ChartSrv.QueryByBase(ddata, this.CurrentOperId, this.CurrentBranchNo, 
                    this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, systemDate, ref msg);
                if (null != msg && msg != string.Empty)
                {
                    resp.success = false;
                    resp.message = msg;
                }
                if (result != null)
                {
                    resp.data = result;
                }
                return resp;
            }
            catch (Exception ex) {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            } 
        }

        /// <summary>
        /// 查询销售信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryOneResponseDTO<RptVipPortraitAnalysisSaleDTO> QueryBySale([FromBody]JObject data) {
            var resp = new QueryOneResponseDTO<RptVipPortraitAnalysisSaleDTO>();
            try {
                if (data == null) {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                DateTime? systemDate = null;
                string msg = string.Empty;
                var ddata = CreateDic(data);

                var result = ChartSrv.QueryBySale(ddata, this.CurrentOperId, this.CurrentBranchNo, 
                    this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, systemDate, ref msg);
                // Unlike Query and QueryByBase, msg is only compared with the empty string here,
                // so a null msg from the service also sets success to false.
                if (msg != string.Empty) {
                    resp.success = false;
                    resp.message = msg;
                }

                if (result != null) {
                    resp.data = result;
                }

                return resp;
            }
            catch (Exception ex) {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }
        }

        /// <summary>
        /// 查询账户信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryOneResponseDTO<RptVipPortraitAnalysisAccDTO> QueryByAcc([FromBody]JObject data) {
            var resp = new QueryOneResponseDTO<RptVipPortraitAnalysisAccDTO>();
            try {
                if (data == null) {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                DateTime? systemDate = null;
                string msg = string.Empty;
                var ddata = CreateDic(data);

                var result = ChartSrv.QueryByAcc(ddata, this.CurrentOperId, this.CurrentBranchNo,
                    this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, systemDate, ref msg);
                // Uses the same check as QueryBySale: any msg other than the empty string,
                // including null, marks failure.
                if (msg != string.Empty) {
                    resp.success = false;
                    resp.message = msg;
                }

                if (result != null) {
                    resp.data = result;
                }

                return resp;
            }
            catch (Exception ex) {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            } 
        }


        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            // Always returns a new dictionary. A null body gives an empty dictionary rather than
            // an exception.
            Dictionary<string, JToken> dicData = new Dictionary<string, JToken>();
            if (data == null)
                return dicData;

            foreach (var item in data.Properties())
            {
                // JObject property names are unique, so Add never meets a duplicate key. The
                // values are the same JToken instances held by data, not copies.
                dicData.Add(item.Name, item.Value);
            }
            return dicData;
        }

        /// <summary>
        /// 加载系统参数
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSystemSetting(JObject setting)
        {
            // The base settings are built first. Adding a name that base already wrote would make
            // JObject.Add throw.
            base.BuildSystemSetting(setting);
            // A fresh service instance, not ChartSrv, supplies QueryDayRange.
            var appService = new RptVipPortraitAnalysisAppService();
            setting.Add(new JProperty("queryDayRange", appService.QueryDayRange));
            setting.Add(new JProperty("vipManageByArea", this.VipManageByArea));
        }

        /// <summary>
        /// 会员是否按照区域管理
        /// </summary>
        public string VipManageByArea
        {
            get
            {
                // Each get calls the settings service again for the vip_manage_by_area key, so
                // nothing is cached in the controller.
                return SysSettingSrv.GetSystemValByVarId("vip_manage_by_area", "0");
            }
        }

        #endregion
    }
}
