/*
 * Builds and stamps "BD" marketing plan master entities through their approval life cycle, and
 * exports plan lists to an Excel file under the site's ExportFiles folder. A new master gets a
 * sheet number from _sheetNoSrv with the prefix "BD", starts with approve_flag "0", and has its
 * end date pushed to the last second of its day. Approval sets the flag to "1" and stopping sets
 * it to "2", each guarded by a validator that checks the current flag. Export loads the filtered
 * rows, turns flag codes into display text, picks the workbook format from the row count and
 * returns a client path to the written file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Web;
using System.Security.AccessControl;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipBdMarketingAppService : BaseInfoAppService<VipBdMarketingDTO
                                                      , VipBdMarketingDetailDTO
                                                      , EVMETOR.ESHOP5.Entity.t_vip_bd_plan_master>
    {
        /// <summary>
        /// 系统设置
        /// </summary>
        protected ISysSettingService _sysSetSrv;

        /// <summary>
        /// 功能操作权限
        /// </summary>
        private IOperGrantService _operGrant;

        /// <summary>
        /// 单号生成服务
        /// </summary>
        protected ISheetNoService _sheetNoSrv;

        /// <summary>
        /// All three services are created directly here rather than passed in, so each instance of
        /// this service carries its own.
        /// </summary>
        public VipBdMarketingAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 新增前的逻辑处理
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void BeforeInsert(EVMETOR.ESHOP5.Entity.t_vip_bd_plan_master entity,
            string operId, string operName, string branchNo, string branchName)
        {
            // The base hook runs first, then the operator id and the current time overwrite
            // whatever the entity held.
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }

        /// <summary>
        /// 修改前的逻辑处理
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void BeforeModify(t_vip_bd_plan_master entity,
            string operId, string operName, string branchNo, string branchName)
        {
            // Adds nothing beyond the base behaviour.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }

        protected virtual bool ValidateBeforeApprove(EVMETOR.ESHOP5.Entity.t_vip_bd_plan_master entity,
            string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Null, empty or "0" counts as pending and passes; "1" or "2" fails with the message
            // set.
            if (!string.IsNullOrEmpty(entity.approve_flag)
                && entity.approve_flag != "0")
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }

            return true;
        }

        protected virtual bool ValidateBeforeStop(EVMETOR.ESHOP5.Entity.t_vip_bd_plan_master entity,
            string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Only an exact "1" passes, so pending plans and plans that are already stopped both
            // fail.
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 新增营销最终转换为主单
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_bd_plan_master CreateNewMaster(VipBdMarketingDetailDTO dto, string operId, string branchNo)
        {
            // A null input yields null, so the caller must check the result before saving.
            if (dto == null)
            {
                return null;
            }
            // end_date must have a value, because .Value throws InvalidOperationException when it
            // is null. Its date part is rebuilt with 23:59:59, so an end date of any day at 08:30
            // becomes that day at 23:59:59 and the whole last day falls inside the plan.
            // begin_date is copied unchanged. The date text is formatted and parsed with the
            // current culture. The detail list and vip_type_name are not carried onto the master.
            var master = new EVMETOR.ESHOP5.Entity.t_vip_bd_plan_master
            {
                plan_no = _sheetNoSrv.GetSheetNo("BD", branchNo),
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                approve_flag = "0",
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type = dto.vip_type,
                chk_amt = dto.chk_amt,
                chk_acc = dto.chk_acc,
                chk_cert = dto.chk_cert,
                send_acc = dto.send_acc,
                send_amt = dto.send_amt
            };
            return master;
        }

        /// <summary>
        /// Copies the generated plan_no and the operator stamp back to the DTO, so the caller
        /// receives the values set during insert.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(VipBdMarketingDetailDTO dto,
                t_vip_bd_plan_master entity, string operId, string operName,
                string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }


        /// <summary>
        /// 根据dto生成审核待修改的主单实体
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_bd_plan_master CreateApproveMaster(EVMETOR.ESHOP5.Entity.t_vip_bd_plan_master master,
             string operId)
        {
            // Changes the passed entity in place and returns it; null yields null.
            if (master == null)
            {
                return null;
            }
            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// 根据dto生成终止待修改的主单实体
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_bd_plan_master CreateStopMaster(EVMETOR.ESHOP5.Entity.t_vip_bd_plan_master master,
             string operId)
        {
            if (master == null)
            {
                return null;
            }
            // Once "2" is set, both validators reject the plan.
            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// 创建指标对象明细
        /// </summary>
        /// <param name="detailDto"></param>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public virtual EVMETOR.ESHOP5.Entity.t_vip_bd_plan_cert CreateDetails(VipBdMarketingCertDTO detailDto,
            string plan_no)
        {
            // Copies only cert_code and send_num, tagged with the given plan_no; cert_type,
            // cert_amt and cert_num on the DTO are dropped.
            if (detailDto == null)
            {
                return null;
            }
            EVMETOR.ESHOP5.Entity.t_vip_bd_plan_cert entity = new EVMETOR.ESHOP5.Entity.t_vip_bd_plan_cert
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num
            };
            return entity;
        }


        /// <summary>
        ///  导出的方法
        /// </summary>
        /// <param name="exps"></param>
        /// <param name="columns"></param>
        /// <param name="conditions"></param>
        /// <param name="orderBy"></param>
        /// <param name="asc"></param>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Export(List<Expression<Func<VipBdMarketingDTO, bool>>> exps,
            List<ExcelColumn> columns, Dictionary<string, JToken> conditions,
            Expression<Func<VipBdMarketingDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int total = 0;
                // total is the count reported by LoadData; when it is 0, the export stops with a
                // message and no file is written.
                List<VipBdMarketingDTO> lst = this.LoadData(exps, null, null, orderBy, asc, out total);
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // Flag codes are replaced by display text in place, so after this the rows in lst
                // no longer hold the raw codes.
                HandleExportDatas(lst);

                // The formatter dictionary is passed empty.
                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = CreateExcelColumnStyleDic();
                // Columns are ordered by orderIndex before writing; createExcel sorts them again
                // by the same key.
                List<ExcelColumn> cols = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(lst, cols, formatters, styles, conditions);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure while loading or writing becomes a false return, with the exception
                // message in error.
                error = ex.Message;
                return false;
            }
        }
       
        protected virtual void HandleExportDatas(List<VipBdMarketingDTO> lst)
        {
            foreach (VipBdMarketingDTO dto in lst)
            {
                // Any approve_flag other than "0", including null and "2", gets the approved
                // label, and any stop_flag other than "0" gets the stopped label.
                dto.approve_flag = dto.approve_flag == "0" ? "未审核" : "已审核";
                dto.stop_flag = dto.stop_flag == "0" ? "未终止" : "已终止";
            }
        }

        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The "date" style follows the system date format setting, while "datetime" is fixed.
            dic.Add("date", base.SysSettingSrv.GetDateFormat());
            dic.Add("datetime", "yyyy-MM-dd HH:mm:ss");
            return dic;
        }

        protected virtual string createExcel(List<VipBdMarketingDTO> rows,
            List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters,
            Dictionary<string, string> styles,
            Dictionary<string, JToken> conditions)
        {
            // At 65535 rows or more the XLSX writer is used; for example, 70000 rows go through
            // GenerateExcelXLSX while 1000 rows use GenerateExcel.
            bool is2007 = rows.Count() >= 65535 ? true : false;
            // The report name comes from the reportName condition, or "report" when that key is
            // absent, and is passed together with is2007 to CreateFileName.
            string rpName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            string filename = CreateFileName(rpName, is2007);

            string serverPath = GetServerExportPath();

            string filePath = Path.Combine(serverPath, filename);
            List<ExcelColumn> cols = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX<VipBdMarketingDTO>(rows, cols, formatters, styles, filePath);
            }
            else
            {
                ExcelHelper.GenerateExcel<VipBdMarketingDTO>(rows, cols, formatters, styles, filePath, false);
            }
            // The server path is used only for writing; the caller gets the client-side path built
            // from the file name.
            string clientPath = GetClientExportFilePath(filename);
            return clientPath;
        }

        private static string ToFileNamePart(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "report";
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        private string GetServerExportPath()
        {
            // Needs a live HttpContext, so this works only during a web request; the folder is
            // ~/ExportFiles under the site root.
            string serverpath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            // The folder and its access rule for IIS_IUSRS are set up only when the folder does
            // not exist yet; an existing folder keeps its permissions.
            if (!Directory.Exists(serverpath))
            {
                DirectoryInfo dirInfo = Directory.CreateDirectory(serverpath);
                DirectorySecurity security = new DirectorySecurity();
                security.AddAccessRule(new FileSystemAccessRule(@"IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dirInfo.SetAccessControl(security);
            }
            return serverpath;
        }
    }
}
