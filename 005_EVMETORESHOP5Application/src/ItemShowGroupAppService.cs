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
    public class ItemShowGroupAppService:BaseInfoAppService<ItemShowGroupYDTO, ItemShowGroupDTO, t_bd_tv_show_group>
    {
        private IOperGrantService _operGrant;
        public ItemShowGroupAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        protected override t_bd_tv_show_group CreateEntity(ItemShowGroupDTO dto, string operId)
        {
            var entity = new t_bd_tv_show_group
            {
                group_id = dto.group_id,
                group_name = dto.group_name,
                group_picture =dto.group_picture,
                memo = dto.memo,
            };

            return entity;
        }

        protected override t_bd_tv_show_group CreateEntityForDelete(ItemShowGroupYDTO dto)
        {
            var entity = new t_bd_tv_show_group
            {
                group_id = dto.group_id,
                group_name = dto.group_name,
                group_picture = dto.group_picture,
                memo = dto.memo,
            };

            return entity;
        }


        protected override void BeforeModify(t_bd_tv_show_group entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }
        #region 导出
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="exps"></param>
        /// <param name="columns"></param>
        /// <param name="conditions"></param>
        /// <param name="orderBy"></param>
        /// <param name="asc"></param>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Export(List<Expression<Func<ItemShowGroupYDTO, bool>>> exps,
            List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions,
            Expression<Func<ItemShowGroupYDTO, object>> orderBy, bool? asc,
            ref string filePath, ref string error)
        {
            try
            {
                int total;
                var rows = LoadData(exps, null, null, orderBy, asc, out total);
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(rows);
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = new Dictionary<string, string>();
                var sortedColumns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = this.createExcel(rows, sortedColumns, formatters, styles, conditions);
                return true;
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                return false;
            }

        }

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
        /// <summary>
        /// 查询组
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="curOperId"></param>
        public List<ItemShowGroupYDTO> QueryGroups(string pid, string curOperId)
        {
            var dl = Repository.Query<t_bd_tv_show_group, decimal>(e => true, e => e.group_id);
            var lst = dl.ToList().Select(b => this.ConvertGroup(b)).ToList();
            return lst;
        }

        private ItemShowGroupYDTO ConvertGroup(t_bd_tv_show_group c)
        {
            ItemShowGroupYDTO dto = new ItemShowGroupYDTO
            {
                group_id = c.group_id,
                group_name = c.group_name,
                group_picture =c.group_picture,
            };

            return dto;
        }
    }

    public class ItemShowGroupDTO : BaseEntityDTO
    {
        public decimal group_id
        {
            get;
            set;
        }

        public string group_name { get; set; }
        public string group_picture { get; set; }
        public string memo { get; set; }
    }

    public class ItemShowGroupYDTO : BaseEntityDTO
    {
        public decimal group_id
        {
            get;
            set;
        }

        public string group_name { get; set; }
        public string group_picture { get; set; }
        public string memo { get; set; }
    }
}
