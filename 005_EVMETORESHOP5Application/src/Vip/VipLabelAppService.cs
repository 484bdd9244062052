using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Application service for member tags. Tags are keyed and sorted by tag_id, and the service
    /// records the operator and the time on create and on modify.
    /// </summary>
    public class VipLabelAppService : BaseInfoAppService<VipLabelYDTO, VipLabelTDTO, t_bd_vip_tag>
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;

        public VipLabelAppService()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
        }
        /// <summary>
        /// Stamps the operator and the current time on every new tag.
        /// </summary>
        protected override t_bd_vip_tag CreateEntity(VipLabelTDTO dto, string operId)
        {
            var entity = new t_bd_vip_tag()
            {
                tag_id = dto.tag_id,
                tag_name = dto.tag_name,
                memo = dto.memo,
                oper_id = operId,
                oper_date=DateTime.Now
            };
            return entity;
        }
        /// <summary>
        /// Copies tag_id, tag_name and memo into the delete entity; oper_id and oper_date are left
        /// unset.
        /// </summary>
        protected override t_bd_vip_tag CreateEntityForDelete(VipLabelYDTO dto)
        {
            var entity = new t_bd_vip_tag()
            {
                tag_id = dto.tag_id,
                tag_name = dto.tag_name,
                memo = dto.memo,
            };
            return entity;
        }

        protected override void BeforeModify(t_bd_vip_tag entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }

        protected override Expression<Func<VipLabelYDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<VipLabelYDTO, object>> exp = t => t.tag_id;
            return exp;
        }

        /// <summary>
        /// Works the same way as the plan export: an empty result gives a message, and any
        /// exception is reported through error. No style formats are passed, so the export helper's
        /// defaults apply.
        /// </summary>
        public virtual bool Export(List<Expression<Func<VipLabelYDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, Expression<Func<VipLabelYDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int count = -1;
                var lst = this.LoadData(exps, null, null, orderBy, asc, out count);
                if (count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                //handle display data for exports
                this.HandleExportDatas(lst);

                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = new Dictionary<string, string>();

                var exportColumns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(lst, exportColumns, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Left empty on purpose so subclasses can change display values before the file is
        /// written.
        /// </summary>
        protected virtual void HandleExportDatas(List<VipLabelYDTO> lst)
        {

        }

        protected virtual string createExcel(
            List<VipLabelYDTO> rows, List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // The format threshold is the same as in the plan export: 65535 rows or more produce
            // .xlsx.
            var is2007 = rows.Count() >= 65535;
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileFullName = this.CreateFileName(reportName, is2007);
            var serverDir = GetServerExportPath();
            var filePath = Path.Combine(serverDir, fileFullName);
            var exportColumns = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX<VipLabelYDTO>(rows, exportColumns, formatters, styles, filePath);
            }
            else
            {
                ExcelHelper.GenerateExcel<VipLabelYDTO>(rows, exportColumns, formatters, styles, filePath, false);
            }

            return this.GetClientExportFilePath(fileFullName);
        }
        /// <summary>
        /// Invalid file-name characters become "_", and a timestamp with second precision is
        /// appended to the name.
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string title = string.Empty;
            string ext = "xls";
            if (is2007)
            {
                ext = "xlsx";
            }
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

        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// Creates "~/ExportFiles" on first use, with IIS_IUSRS Modify rights that are inherited by
        /// subfolders only. This requires a current HTTP request.
        /// </summary>
        private string GetServerExportPath()
        {
            string serverPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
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
