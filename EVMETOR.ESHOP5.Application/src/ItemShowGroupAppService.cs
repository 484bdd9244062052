using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Web;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 商品展示组维护
    /// </summary>
    public partial class ItemShowGroupAppService:BaseInfoAppService<ItemShowGroupYDTO, ItemShowGroupDTO, t_bd_tv_show_group>
    {
        private IOperGrantService _operGrant;
        public ItemShowGroupAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }


        protected override void BeforeModify(t_bd_tv_show_group entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }
        #region 导出

        /// <summary>
        /// 处理导出数据,由于帮助信息
        /// </summary>
        /// <param name="lst"></param>
        protected virtual void HandleExportDatas(List<ItemShowGroupYDTO> lst)
        {

        }
        #endregion
        /// <summary>
        /// 创建excel文件
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="formatters"></param>
        /// <param name="styles"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected virtual string createExcel(List<ItemShowGroupYDTO> rows, List<ExcelColumn> columns,
                                    Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {

            bool is2007 = rows.Count() >= 65535;
            string reportName = "";
            if (conditions.ContainsKey("reportName"))
                reportName = conditions["reportName"].ToObject<string>();
            else
                reportName = "report";
            string fileName = this.CreateFileName(reportName, is2007);

            string serverPath = this.GetServerExportPath();
            string filePath = System.IO.Path.Combine(serverPath, fileName);

            var sortedColumns = columns.OrderBy(e => e.orderIndex).ToList();

            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX<ItemShowGroupYDTO>(rows, sortedColumns, formatters, styles, filePath);
            }
            else
            {
                ExcelHelper.GenerateExcel<ItemShowGroupYDTO>(rows, sortedColumns, formatters, styles, filePath, false);
            }

            string clientPath = this.GetClientExportFilePath(fileName);

            return clientPath;

        }
        /// <summary>
        /// 创建文件名
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="is2007">是否需要输出2007版本</param>
        /// <returns></returns>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string filename = string.Empty;
            string extendName = "xls";
            if (is2007) extendName = "xlsx";
            filename += string.Format("{0}_{1}." + extendName, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return filename;
        }

        /// <summary>
        /// 获取客户端路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }
        private string GetServerExportPath()
        {
            string exportPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(exportPath))
            {
                var dir = System.IO.Directory.CreateDirectory(exportPath);
                var da = new System.Security.AccessControl.DirectorySecurity();
                da.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dir.SetAccessControl(da);

            }
            return exportPath;
        }

    }

}
