/*
 * Serves a lottery draw detail report through the grid, print, export and summary endpoints of
 * BaseReportController. Before delegating, the query, print, export and summary endpoints add
 * three filter values from GlobalContext.Gvar to the request body, so the base flow receives them.
 * GetReportSum supplies no summary row. DownloadLotteryDraw asks RptLotteryDrawQueryAppService to
 * run a download and returns its outcome.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Web.Http;

using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 权益抽奖明细表控制器
    /// </summary>
    public class RptLotteryDrawQueryController : BaseReportController<RptLotteryDrawQueryDTO>
    {
        
        /// <summary>
        /// 权益抽奖明细表控制器
        /// </summary>
        public RptLotteryDrawQueryController() : base(new RptLotteryDrawQueryAppService())
        {

        }

        /// <summary>
        /// Casts BaseAS back to the service type passed in the constructor; DownloadLotteryDraw is
        /// the only member here that uses it.
        /// </summary>
        protected RptLotteryDrawQueryAppService fxAS { get => (RptLotteryDrawQueryAppService)this.BaseAS; }


        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptLotteryDrawQueryDTO> Query(JObject data)
        {
            // The extra properties are added to the same JObject before delegating, so the base
            // query receives them.
            data = this.rebuildFilter(data);
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptLotteryDrawQueryDTO> QueryPrintData(JObject data)
        {
            data = this.rebuildFilter(data);
            return base.QueryPrintData(data);
        }


        /// <summary>
        /// 查询数据并导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            data = this.rebuildFilter(data);
            return base.Export(data);
        }

        /// <summary>
        /// 获取统计行
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override ReportSumDTO<RptLotteryDrawQueryDTO> GetReportSum(JObject data)
        {
            // Returning null means this report supplies no summary row, even though
            // CreateReportSum below still runs the base flow with the rebuilt filter.
            return null;
        }

        /// <summary>
        /// 创建统计数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data = this.rebuildFilter(data);
            return base.CreateReportSum(data);
        }

        //增加过滤参数
        private JObject rebuildFilter(JObject data)
        {
            // Changes the caller's JObject in place and returns it. JObject.Add throws if a
            // property with that name already exists, so a body that already has IsVipOnly,
            // sale_flag or sale_id throws here. With no Gvar, IsVipOnly defaults to "0" and
            // sale_flag to false.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar == null ? "0" : GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar == null ? false : GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar == null ? "" : GlobalContext.Gvar.Sale_id));
            return data;
        }

        #region 导入

        public BaseResponseDTO DownloadLotteryDraw(JObject data)
        {
            BaseResponseDTO result = new BaseResponseDTO();
            try
            {
                String errMsg = null;
                // errMsg starts null and is filled by ref. success and message are both copied
                // straight from the service, so a successful call may return a null message.
                bool success = fxAS.DownloadLotteryDraw(ref errMsg);
                result.success = success;
                result.message = errMsg;
                return result;
            }
            catch (Exception ex)
            {
                // An exception from the service becomes a failed response carrying the exception
                // text.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }


        #endregion




    }
}
