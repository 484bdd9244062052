/*
 * Keeps one initial member type per branch: it turns the edit DTO into a t_vip_init_member_type
 * row for the shared base info service, and exports list rows to Excel. Export loads every
 * matching row through base LoadData and passes them to the HandleExportDatas hook. It then sorts
 * the front-end columns by orderIndex and hands rows, columns and report conditions to
 * createExcel, whose result becomes the returned file path. CreateFileName,
 * GetClientExportFilePath and GetServerExportPath build a timestamped name, a path relative to
 * ExportFiles and the server-side ExportFiles folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Security.AccessControl;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    ///会员初始等级定义表
    /// </summary>
    public partial class OLVipInitMemberTypeAppService : BaseInfoAppService<OLVipInitMemberTypeListDTO, OLVipInitMemberTypeDTO, t_vip_init_member_type>
    {
        /// <summary>
        /// 系参服务
        /// </summary>
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;

        /// <summary>
        /// Only branch_no, type_id and memo are copied from the DTO, so branch_name and type_name
        /// are display-only and never reach the entity. The operator and current time are stamped
        /// on every entity built here.
        /// </summary>
        protected override t_vip_init_member_type CreateEntity(OLVipInitMemberTypeDTO dto, string operId)
        {
            t_vip_init_member_type entity = new t_vip_init_member_type
            {
                branch_no = dto.branch_no,
                type_id = dto.type_id,
                memo = dto.memo,
                oper_id = operId,
                oper_date = DateTime.Now,
            };

            return entity;
        }

        /// <summary>
        /// The entity built for a delete carries branch_no and nothing else.
        /// </summary>
        protected override t_vip_init_member_type CreateEntityForDelete(OLVipInitMemberTypeListDTO dto)
        {
            var entity = new t_vip_init_member_type
            {
                branch_no = dto.branch_no
            };

            return entity;
        }


        #region 导出文件相关方法

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="exps">查询条件表达式</param>
        /// <param name="columns">导出的数据源（来自前台，含导出列顺序）</param>
        /// <param name="conditions">查询条件（含报表名）</param>
        /// <param name="orderBy">排序表达式</param>
        /// <param name="asc">枚举值（升序、降序、不排序）</param>
        /// <param name="filePath">返回导出文件的客户端路径</param>
        /// <param name="error">返回导出失败的错误消息</param>
        /// <returns>返回是否导出成功</returns>
        public virtual bool Export(List<Expression<Func<OLVipInitMemberTypeListDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, Expression<Func<OLVipInitMemberTypeListDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int rowCount;
                // rowCount is the number of matching rows, and zero ends the export with a message
                // rather than producing an empty file.
                List<OLVipInitMemberTypeListDTO> lst = base.LoadData(exps, null, null, orderBy, asc, out rowCount);
                if (rowCount == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // This is an empty hook, so a subclass can override it to fill or reshape rows
                // before they are written.
                HandleExportDatas(lst);

                // Both dictionaries stay empty, so this class supplies no per-column formatters or
                // styles.
                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = new Dictionary<string, string>();

                // Sorting by orderIndex makes the sheet's column order follow the front end's
                // numbering, whatever order the list arrived in.
                List<ExcelColumn> cols = columns.OrderBy(e => e.orderIndex).ToList();

                filePath = createExcel(lst, cols, formatters, styles, conditions);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure returns false with the exception message, and filePath keeps
                // whatever value the caller passed in.
                error = ex.Message;
                return false;
            }
        }

        protected virtual void HandleExportDatas(List<OLVipInitMemberTypeListDTO> lst)
        {
        }

        /// <summary>
        /// 生成报表名字，格式：报表名_年月日_时分秒.xls
        /// </summary>
        /// <param name="reportName">报表名字，如：dm</param>
        /// <param name="is2007">是否生成xlsx文件</param>
        /// <returns></returns>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string extension = "xls";
            if (is2007)
            {
                extension = "xlsx";
            }

            // For example, reportName "dm" with is2007 false gives "dm_" followed by the current
            // time in yyyy-MM-dd_HHmmss form and ".xls", while is2007 true gives ".xlsx".
            fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), extension);
            return fileName;
        }

        /// <summary>
        /// 导出Excel文件客户端路径, 如果前后端不分离请将此方法设为私有方法。
        /// </summary>
        /// <param name="fileName">文件名称</param>
        /// <returns></returns>
        private string GetClientExportFilePath(string fileName)
        {
            // The relative "ExportFiles/" prefix names the same folder that GetServerExportPath
            // maps from "~/ExportFiles".
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// 获取本地PC存储路径
        /// </summary>
        /// <returns></returns>
        private string GetServerExportPath()
        {
            // This relies on HttpContext.Current, so it only works while a web request is being
            // handled.
            string directory = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(directory))
            {
                DirectoryInfo isExists = Directory.CreateDirectory(directory);
                DirectorySecurity ds = new DirectorySecurity();
                // The rule is only added when the folder is first created. Because
                // InheritanceFlags.ContainerInherit is combined with PropagationFlags.InheritOnly,
                // the Modify right is granted to child folders rather than to the folder itself.
                ds.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                isExists.SetAccessControl(ds);
            }
            return directory;
        }
        #endregion
    }

    /// <summary>
    /// A list and export row pairs the branch and member-type codes with their display names.
    /// </summary>
    public class OLVipInitMemberTypeListDTO : BaseEntityDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string type_id { get; set; }

        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string type_name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

    }

    /// <summary>
    /// This is the edit shape, and CreateEntity reads only branch_no, type_id and memo from it.
    /// </summary>
    public class OLVipInitMemberTypeDTO : BaseEntityDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string type_id { get; set; }

        public string type_name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

    }
}
