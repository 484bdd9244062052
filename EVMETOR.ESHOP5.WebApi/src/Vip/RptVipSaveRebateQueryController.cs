/*
 * Serves the member rebate report and adds a POST action that applies rebates by hand. The report
 * operations (query, print data, export, summary generation) each add IsVipOnly, sale_flag and
 * sale_id from Gvar to the request JSON before calling the base. ManualRebate takes a rows array
 * from the body, turns it into RptVipSaveRebateDTO objects and passes them to the service's
 * ManualRebate along with the current operator and branch. It always answers with a
 * BaseResponseDTO: validation failures, service failures and exceptions are all reported through
 * success and message rather than thrown.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 返利统计-会员返利控制器
    /// </summary>
    public class RptVipSaveRebateQueryController : BaseReportController<RptVipSaveRebateDTO>
    {
        /// <summary>
        /// 报表的表名必须为View_Rpt_开头
        /// </summary>
        public RptVipSaveRebateQueryController() : base(new RptVipSaveRebateQueryAppService())
        {
        }

        /// <summary>
        /// Casts the base's BaseAS to the concrete rebate service so that its ManualRebate can be
        /// called. The cast succeeds only while BaseAS holds a RptVipSaveRebateQueryAppService,
        /// such as the one this constructor passes to the base; any other type makes every use
        /// throw InvalidCastException.
        /// </summary>
        public RptVipSaveRebateQueryAppService _appSvc
        {
            get
            {
                return (RptVipSaveRebateQueryAppService)BaseAS;
            }
        }

        /// <summary>
        /// 手动返利
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO ManualRebate([FromBody]JObject data)
        {
            BaseResponseDTO resDto = new BaseResponseDTO();
            try
            {
                // A missing or empty body can bind as null, and that case returns a failure naming
                // data through the Message.ArgNull format.
                if (data == null)
                {
                    resDto.success = false;
                    resDto.message = string.Format(Message.ArgNull, "data");
                    return resDto;
                }
                // The indexer returns null when the rows key is absent, and that case returns a
                // failure naming rows. A rows value of the wrong shape is not caught here; it
                // fails in ToObject below and is handled by the catch block.
                if (data["rows"] == null)
                {
                    resDto.success = false;
                    resDto.message = string.Format(Message.ArgNull, "rows");
                    return resDto;
                }
                List<RptVipSaveRebateDTO> reqDtos = data["rows"].ToObject<List<RptVipSaveRebateDTO>>();
                // The operator and branch come from the controller context, not from the body, so
                // the client cannot choose them.
                string operId = CurrentOperId;
                string branchNo = CurrentBranchNo;
                string msg = string.Empty;

                // The service reports its result as a bool and may explain a failure through the
                // ref message.
                bool res = _appSvc.ManualRebate(reqDtos, operId, branchNo, ref msg);
                // A message is copied only on failure and only when the service supplied one; on
                // success, or on a failure without text, the message stays at the DTO's default.
                if (!res && !string.IsNullOrEmpty(msg))
                {
                    resDto.message = msg;
                }
                resDto.success = res;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed conversion of rows, becomes a failed response
                // that carries the exception's message.
                resDto.message = ex.Message;
                resDto.success = false;
                return resDto;
            }
            return resDto;
        }

        /// <summary>
        /// 查询报表数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipSaveRebateDTO> Query(JObject data)
        {
            // The report operations work like the other report controllers: the three Gvar values
            // are added to the caller's JObject, and a duplicate name in the body makes Add throw.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipSaveRebateDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.Export(data);
        }

        /// <summary>
        /// 生成报表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // Summary generation gets the same three keys before the base runs.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
