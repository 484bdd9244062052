/*
 * Clears VIP points through a single POST action that lets only one clearing job run in the
 * process at a time. All requests share one static progress object and hold a Monitor lock on it
 * for the whole call, so they run one after another. A caller that repeats its request_id gets
 * back the current progress or the final outcome. Other callers are turned away while a job runs,
 * or within ten seconds of the stored last_time. Otherwise the request is checked for login and a
 * date-based password, its branch and type filters are parsed, and the work goes to the
 * application service, which writes its results into the shared progress object.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class VipAccController : BaseController
    {
        public VipAccController()
            : base(new VipAccAppService())
        { }

        /// <summary>
        /// Static, so every request and every user sees the same job state; it is also the lock
        /// object.
        /// </summary>
        private static VipAccClearProgressDTO _progressDTO = new VipAccClearProgressDTO();

        [HttpPost]
        public QueryOneResponseDTO<VipAccClearProgressDTO> ClearPoint([FromBody]JObject data)
        {
            // Captured in a local so that the finally block exits the same object that was
            // entered.
            var progressDTO = _progressDTO;
            //线程锁
            Monitor.Enter(progressDTO);
            var rs = new QueryOneResponseDTO<VipAccClearProgressDTO>();

            try
            {
                // The lock is already held here, so this early return still passes through the
                // finally block that releases it.
                if (string.IsNullOrEmpty(CurrentOperId))
                {
                    rs.success = false;
                    rs.message = "未登陆";
                    return rs;
                }
                string v_request_id = string.Empty;
                if (data["request_id"] != null)
                {
                    v_request_id = data["request_id"].ToString().Trim();
                }
                //检验正在处理的是否是同一用户端
                if (v_request_id.Length > 0 && v_request_id == _progressDTO.request_id)
                {
                    // The repeating caller receives the shared object itself as the payload.
                    rs.data = _progressDTO;
                    if (_progressDTO.running)
                    {
                        rs.message = string.Format("数据处理中：{0}/{1}", _progressDTO.progress_val, _progressDTO.total_num);
                        return rs;
                    }
                    else
                    {
                        rs.success = _progressDTO.success;
                        rs.message = _progressDTO.message;
                        // Once the finished result has been handed back to its own caller, the
                        // slot is reset so the next job can start.
                        _progressDTO.Reset();
                        return rs;
                    }
                }
                //是否有正在处理的
                if (_progressDTO.running)
                {
                    rs.success = false;
                    rs.message = string.Format("用户[{0}]正在处理中：{1}/{2}", _progressDTO.oper_id, _progressDTO.progress_val, _progressDTO.total_num);
                    return rs;
                }

                else if (!string.IsNullOrEmpty(_progressDTO.request_id)
                    && (DateTime.Now - _progressDTO.last_time).TotalSeconds < 10)
                {
                    // A request_id stays in the slot for 10 seconds after last_time, so the owning
                    // caller can still collect its result before anyone else starts.
                    rs.success = false;
                    rs.message = string.Format("等待用户[{0}]完成操作，请稍候！", _progressDTO.oper_id);
                    return rs;
                }
                _progressDTO.Reset();

                if (data["pwd"] == null)
                {
                    rs.success = false;
                    rs.message = string.Format("请输入特殊密码！");
                    return rs;
                }

                var pwd = data["pwd"].ToString().Trim();
                // The password must equal today's server date as yyyyMMdd; for example, 5 March
                // 2024 needs "20240305".
                if (pwd != DateTime.Now.ToString("yyyyMMdd"))
                {
                    rs.success = false;
                    rs.message = string.Format("特殊密码错误！");
                    return rs;
                }

                string v_branch_no = string.Empty;
                List<string> v_type_nos = new List<string>();
                if (data["branch_no"] != null)
                {
                    v_branch_no = data["branch_no"].ToString().Trim();
                }

                if (v_branch_no.ToUpper() == "ALL")//批量清积分得用ALL
                { v_branch_no = string.Empty; }

                if (data["type_nos"] != null)
                {
                    // For example, "A,,B" gives ["A","B"]. Empty entries are dropped, and the
                    // parts themselves are not trimmed.
                    var v_tmp_type_nos = data["type_nos"].ToString().Trim();
                    v_type_nos.AddRange(v_tmp_type_nos.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                }

                // These fields record who holds the slot; that owner is named in the busy and wait
                // messages.
                _progressDTO.oper_id = CurrentOperId;
                _progressDTO.login_branch = CurrentBranchNo;
                _progressDTO.computer_name = Environment.MachineName.ToUpper();

                var acc = (VipAccAppService)BaseAS;
                try
                {
                    // The service is passed the shared object and reports its outcome through
                    // success and message.
                    acc.ClearPoint(v_branch_no, v_type_nos, _progressDTO);
                    rs.success = _progressDTO.success;
                    rs.data = _progressDTO;
                    rs.message = _progressDTO.message;
                }
                catch (Exception ex)
                {
                    rs.success = false;
                    rs.message = string.Format("操作失败，错误信息：{0}", ex.Message);
                }
                // A failed job is cleared at once, so the slot does not block later callers for
                // the 10-second window.
                if (!_progressDTO.success)
                {
                    _progressDTO.Reset();
                }
            }
            finally
            {
                Monitor.Exit(progressDTO);//释放锁
            }

            return rs;
        }
    }
}
