/*
 * Exposes three POST actions for the VipFenxiaoTicheng computation. Compute checks for a date
 * range and forwards five trimmed strings to VipFenxiaoTichengComputeAppService.Compute.
 * SaveSetting writes FXComputTime and FXConsumeAfterDay as system settings through
 * SysSettingService, and Query reads those same two keys back, so what one saves is what the other
 * returns. Each action catches exceptions and reports them through the response's success and
 * message fields instead of letting them propagate.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class VipFenxiaoTichengComputeController : BaseController
    {
        private GridCommonAppService _gridAS;
        public VipFenxiaoTichengComputeController()
            : base(new VipFenxiaoTichengComputeAppService())
        {
            _gridAS = new GridCommonAppService();
        }

        /// <summary>
        /// The single SysSettingService instance shared by SaveSetting and Query to write and read
        /// system variables keyed by sys_var_id.
        /// </summary>
        private SysSettingService _sys = new SysSettingService();
        /// <summary>
        /// 进行分销提成计算快照
        /// </summary>
        [HttpPost]
        public BaseResponseDTO Compute([FromBody]JObject data)
        {   
            BaseResponseDTO res = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                } 
                // Only begin_date and end_date are checked for presence. If branch_no, vip_typ or
                // compute_range is missing, the indexer returns null and the ToObject call below
                // throws, which the catch turns into success=false with the exception text.
                if (data["begin_date"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "begin_date");
                    return res;
                }
                if (data["end_date"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "end_date");
                    return res;
                }
                // Values are forwarded as trimmed strings with no parsing or ordering check here,
                // so, for example, a begin_date later than end_date is passed on as is.
                string begin_date = data["begin_date"].ToObject<string>().Trim();
                string end_date = data["end_date"].ToObject<string>().Trim();
                string branch_no = data["branch_no"].ToObject<string>().Trim();
                string vip_typ = data["vip_typ"].ToObject<string>().Trim();
                string compute_range = data["compute_range"].ToObject<string>().Trim();
                 

                string msg = "";
                // BaseAS is the service given to the base constructor, cast back to its concrete
                // type. The boolean result becomes success and the out message becomes message, so
                // a false return is reported without any exception.
                bool b = (BaseAS as VipFenxiaoTichengComputeAppService).Compute(vip_typ, branch_no, begin_date, end_date, compute_range, out msg);
                res.success = b;
                res.message = msg;
                return res;

            }
            catch(Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        [HttpPost]
        public BaseResponseDTO SaveSetting([FromBody]JObject data)
        {
            BaseResponseDTO res = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                // Both keys must be present. Their values are stored via ToString(), so a JSON
                // number such as 3 is saved as the text "3".
                if (data["FXComputTime"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "FXComputTime");
                    return res;
                }
                if (data["FXConsumeAfterDay"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "FXConsumeAfterDay");
                    return res;
                }
                var FXComputTime = data["FXComputTime"].ToString();
                var FXConsumeAfterDay = data["FXConsumeAfterDay"].ToString();

                // Each setting is written as its own t_sys_system row through a separate
                // UpdateOrAddSystemValByVarId call. If the second call throws, the catch reports
                // failure even though the first call has already run.
                t_sys_system FXComputTimeSys = new t_sys_system();
                FXComputTimeSys.sys_var_id = "FXComputTime";
                FXComputTimeSys.sys_var_value = data["FXComputTime"].ToString();
                FXComputTimeSys.sys_ver_flag = "1";
                FXComputTimeSys.sys_var_desc = "分销提成设置每天开始计算的时间";
                _sys.UpdateOrAddSystemValByVarId(FXComputTimeSys);

                t_sys_system FXConsumeAfterDaySys = new t_sys_system();
                FXConsumeAfterDaySys.sys_var_id = "FXConsumeAfterDay";
                FXConsumeAfterDaySys.sys_var_value = data["FXConsumeAfterDay"].ToString();
                FXConsumeAfterDaySys.sys_ver_flag = "1";
                FXConsumeAfterDaySys.sys_var_desc = "多少天可领取会员提成金额";
                _sys.UpdateOrAddSystemValByVarId(FXConsumeAfterDaySys);
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
            return res;
        }

        [HttpPost]
        public QueryOneResponseDTO<object> Query()
        {
            QueryOneResponseDTO<object> res = new QueryOneResponseDTO<object>();
            try
            {
                // Reads the same two keys that SaveSetting writes and returns them as an anonymous
                // object, which Web API serializes as a JSON object with FXComputTime and
                // FXConsumeAfterDay properties.
                string FXComputTime = _sys.GetSystemValByVarId("FXComputTime");
                string FXConsumeAfterDay = _sys.GetSystemValByVarId("FXConsumeAfterDay");
                var scm = new { FXComputTime=FXComputTime, FXConsumeAfterDay= FXConsumeAfterDay };
                res.data = scm;
                res.success = true;
            }
            catch(Exception ex)
            {
                res.message = ex.Message;
                res.success = false;
            }
            return res;
        }
    }
}
