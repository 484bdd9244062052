/*
 * Maps repurchase marketing plans between DTOs and their master and certificate entities, moves
 * plans through approval states and exports plan lists to Excel. The master's approve_flag goes
 * from "0" (new, set by CreateNewMaster) to "1" (CreateApproveMaster) to "2" (CreateStopMaster).
 * ValidateBeforeApprove and ValidateBeforeStop check the state each step requires. Insert hooks
 * stamp the operator and time and copy the generated plan number back to the DTO. Export turns
 * status codes into labels, writes the file under ~/ExportFiles and returns its client path.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipRepurchaseMarketingAppService : BaseInfoAppService<VipRepurchaseMarketingDTO, VipRepurchaseMarketingDetailDTO, t_vip_repurchase_plan_master>
    {
        protected ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        protected ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Service instances are created here directly; CreateNewMaster depends on _sheetNoSrv for
        /// new plan numbers.
        /// </summary>
        public VipRepurchaseMarketingAppService()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
            this._sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Runs after the base hook, so the operator id and current time set here overwrite any
        /// values the base assigned to oper_man and oper_date.
        /// </summary>
        protected override void BeforeInsert(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }

        protected override void BeforeModify(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }

        protected virtual bool ValidateBeforeApprove(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Passes when approve_flag is null, empty or "0". Any other value, such as "1" or "2",
            // fails and sets the message.
            if (!string.IsNullOrEmpty(entity.approve_flag) && entity.approve_flag != "0")
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }
            return true;
        }

        protected virtual bool ValidateBeforeStop(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Only an approved plan ("1") may be stopped. A new ("0") or already stopped ("2")
            // plan fails, and so does a null flag.
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise returns a new unapproved master with a fresh "RP"
        /// plan number for the branch. dto.end_date must have a value, because .Value is read.
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateNewMaster(VipRepurchaseMarketingDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            // end_date keeps only its date and gets 23:59:59, so a plan ending on a day at 09:30
            // stays valid through that whole day. begin_date is copied unchanged.
            var master = new t_vip_repurchase_plan_master()
            {
                plan_no = _sheetNoSrv.GetSheetNo("RP", branchNo),  //单据编号
                plan_name = dto.plan_name,//活动名称
                plan_memo = dto.plan_memo,//活动备注
                approve_flag = "0",//审核状态
                begin_date = dto.begin_date,//有效日期开始
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),//有效日期结束
                branch_list = dto.branch_list,//活动门店列表
                oper_man = operId,//操作人
                oper_date = DateTime.Now,//操作时间                    
                vip_type=dto.vip_type,
                chk_amt=dto.chk_amt,
                chk_acc=dto.chk_acc,
                chk_cert=dto.chk_cert,
                chk_jc=dto.chk_jc,
                purchase_num = dto.purchase_num,
                send_acc = dto.send_acc,
                send_amt = dto.send_amt,


            };
            return master;
        }

        /// <summary>
        /// Copies the generated plan number and operator data back into the DTO so it shows what
        /// was saved. oper_man_name takes the display name, which the entity does not hold.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(VipRepurchaseMarketingDetailDTO dto, t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }


        /// <summary>
        /// Changes and returns the same instance rather than a copy: it sets approve_flag to "1"
        /// and records the approver and time. Null input yields null.
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateApproveMaster(t_vip_repurchase_plan_master master, string operId)
        {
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
        /// Follows the same pattern as approval: marks the passed master stopped with "2" and
        /// records the stopper and time. Null input yields null.
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateStopMaster(t_vip_repurchase_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }
            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// Builds one certificate row tied to the master by plan_no. Only cert_code and send_num
        /// are copied; cert_type and cert_amt are not stored here. A null DTO yields null.
        /// </summary>
        public virtual t_vip_repurchase_plan_cert CreateDetails(VipRepurchaseMarketingCertDTO detailDto, string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }
            var entity = new t_vip_repurchase_plan_cert()
            {
                plan_no = plan_no,//促销单单号
                cert_code = detailDto.cert_code,//基金代码
                send_num = detailDto.send_num,//基金数量
            };
            return entity;
        }

        /// <summary>
        /// Only the key, plan_no, is filled in.
        /// </summary>
        protected override t_vip_repurchase_plan_master CreateEntityForDelete(VipRepurchaseMarketingDTO dto)
        {
            var entity = new t_vip_repurchase_plan_master()
            {
                plan_no = dto.plan_no
            };
            return entity;
        }

        /// <summary>
        /// Rewrites codes in place as display labels: approve_flag "1" becomes 已审核 and stop_flag
        /// "1" becomes 已终止. Any other value, "0" included, becomes empty, so afterwards the rows no
        /// longer hold status codes.
        /// </summary>
        protected virtual void HandleExportDatas(List<VipRepurchaseMarketingDTO> lst)
        {
            foreach (var item in lst)
            {
                if (item.approve_flag == "1")
                {
                    item.approve_flag = "已审核";
                }
                else
                {
                    item.approve_flag = string.Empty;
                }
                if (item.stop_flag == "1")
                {
                    item.stop_flag = "已终止";
                }
                else
                {
                    item.stop_flag = string.Empty;
                }
            }
        }

        protected virtual string createExcel(
            List<VipRepurchaseMarketingDTO> rows, List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // At 65,535 rows or more the rows go to xlsx; fewer go to legacy xls.
            var is2007 = rows.Count() >= 65535;
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            // The name comes from reportName, or "report" when that key is missing, and is then
            // sanitized and timestamped.
            var fileFullName = this.CreateFileName(reportName, is2007);
            var serverDir = GetServerExportPath();
            var filePath = Path.Combine(serverDir, fileFullName);
            var exportColumns = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX<VipRepurchaseMarketingDTO>(rows, exportColumns, formatters, styles, filePath);
            }
            else
            {
                ExcelHelper.GenerateExcel<VipRepurchaseMarketingDTO>(rows, exportColumns, formatters, styles, filePath, false);
            }

            // The caller receives the ExportFiles-relative path, which matches the server folder
            // from GetServerExportPath.
            string clientFilePath = this.GetClientExportFilePath(fileFullName);
            return clientFilePath;
        }

        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string title = string.Empty;
            string ext = "xls";
            if (is2007)
            {
                ext = "xlsx";
            }
            // Invalid file-name characters become '_'; for example, "sales:Q1" becomes
            // "sales_Q1_yyyy-MM-dd_HHmmss.xls".
            if (!string.IsNullOrEmpty(reportName))
            {
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    reportName = reportName.Replace(c, '_');
                }
            }
            title += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), ext);
            return title;
        }

        /// <summary>
        /// Must stay in step with the "~/ExportFiles" folder used by GetServerExportPath, since
        /// clients fetch the file by this path.
        /// </summary>
        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        private string GetServerExportPath()
        {
            // Needs a current HTTP request, because the virtual path is mapped through
            // HttpContext.Current.
            string serverPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            // On first use the folder is created and given an allow rule that grants Modify to
            // IIS_IUSRS with container inheritance. An existing folder is returned unchanged.
            if (!Directory.Exists(serverPath))
            {
                DirectoryInfo dirInfo = Directory.CreateDirectory(serverPath);
                DirectorySecurity ds = new DirectorySecurity();
                ds.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dirInfo.SetAccessControl(ds);
            }
            return serverPath;
        }
    }
}
