/*
 * Application service for member tags that maps t_bd_vip_tag rows to list and detail DTOs, stamps
 * the operator on modify, and rejects inserts whose tag_id already exists. Export loads the
 * filtered rows, orders the requested columns and hands both to createExcel, returning the file
 * path through a ref argument. Delete removes a tag together with its member-tag links from
 * t_rm_vip_info_tag inside one database transaction.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using System.Web;
using System.IO;
using System.Security.AccessControl;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Security.Cryptography;
using System.Threading;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员标签Service
    /// </summary>
    
    public partial class VipLabelAppService : BaseInfoAppService<VipLabelYDTO, VipLabelTDTO, t_bd_vip_tag>
    {

        /// <summary>
        /// Each service instance gets its own new setting and grant services.
        /// </summary>
        public VipLabelAppService()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
        }

        protected override void BeforeModify(t_bd_vip_tag entity, string operId, string operName, string branchNo, string branchName)
        {
            // The base handling runs first, so the operator and time set next take precedence over
            // anything it assigned.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }

        protected override IQueryable<VipLabelYDTO> CreateBaseEntityDTO(IQueryable<t_bd_vip_tag> entities)
        {
            return entities.Select(e => new VipLabelYDTO
            {
                tag_id = e.tag_id,
                tag_name = e.tag_name,
                memo = e.memo,
            });
        }

        /// <summary>
        /// Returns false with a message in error when there is no data or anything throws; on
        /// success filePath holds whatever createExcel returns.
        /// </summary>
        public virtual bool Export(List<Expression<Func<VipLabelYDTO, bool>>> exps,
          List<ExcelColumn> columns,
          Dictionary<string, JToken> conditions,
          Expression<Func<VipLabelYDTO, object>> orderBy,
          Boolean? asc, ref string filePath, ref string error)
        {
            try
            {
                var total = 0;

                // LoadData reports the row count through total, which decides whether any file is
                // produced.
                var rows = this.LoadData(exps, null, null,
                    orderBy, asc, out total);
                // With zero rows no Excel file is created and filePath is left unchanged.
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                this.HandleExportDatas(rows);

                // Both dictionaries stay empty, so createExcel receives no per-column formatters
                // or styles from here.
                Dictionary<string, ExcelColumnFormatter> formatters =
                     new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = new Dictionary<string, string>();

                // Columns are sorted by orderIndex, so indexes 3, 1, 2 give the file's column
                // order 1, 2, 3.
                var cols = columns
                    .OrderBy(e => e.orderIndex)
                    .ToList();
                filePath = createExcel(rows, cols, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are reported through error instead of propagating to the caller.
                error = ex.Message;
                return false;
            }
        }




        /// <summary>
        /// EXCEL路径 客户端调用参数 不带~
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }
        /// <summary>
        /// EXCEL文件生成到服务器存放的物理文件夹 Server.MapPath
        /// </summary>
        /// <returns></returns>
        private string GetServerExportPath()
        {
            // Needs a current HTTP request, because the virtual folder is mapped through
            // HttpContext.Current.
            string serverPath = HttpContext.Current.Server.MapPath("~/ExportFiles");

            // Access rules are applied only when the folder is first created, not to an existing
            // folder.
            if (!Directory.Exists(serverPath))
            {
                DirectoryInfo directoryInfo = Directory.CreateDirectory(serverPath);
                DirectorySecurity directorySecurity = new DirectorySecurity();
                // ContainerInherit with InheritOnly makes this Modify rule for IIS_IUSRS apply to
                // child folders rather than to the folder itself.
                FileSystemAccessRule fileSystemAccessRule = new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                directorySecurity.AddAccessRule(fileSystemAccessRule);

                directoryInfo.SetAccessControl(directorySecurity);
            }

            return serverPath;
        }

        protected override IQueryable<VipLabelTDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_vip_tag> entities)
        {
            return entities.Select(e => new VipLabelTDTO
            {
                tag_id = e.tag_id,
                tag_name = e.tag_name,
                memo = e.memo,
            });
        }

        protected override bool ValidateBeforeInsert(t_bd_vip_tag entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Duplicates are judged only by tag_id; names may repeat.
            var list = this.Repository.t_bd_vip_tag.Where(l => l.tag_id == entity.tag_id);
           
            if (list.Count() > 0)
            {
                message = string.Format("已存在编号为【{0}】的标签！", entity.tag_id);
                return false;
            }
            // Base validation is reached only when no tag with this id exists.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Returns every tag with no filter or paging.
        /// </summary>
        public List<VipLabelYDTO> GetAllVipLabel()
        {
            var temp = this.Repository.t_bd_vip_tag
                .Select(t => new VipLabelYDTO
                {
                    tag_id = t.tag_id,
                    tag_name = t.tag_name,
                    memo = t.memo
                });
            return temp.ToList();
        }

        public override bool Delete(VipLabelYDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                // A null argument throws instead of returning false through error.
                throw new ArgumentNullException("data");
            }

            try
            {
                var entity = this.CreateEntityForDelete(data);

                using (var tran = this.Repository.Database.BeginTransaction())
                {
                    // On a failed validation the transaction is rolled back before anything is
                    // removed.
                    if (!this.ValidateBeforeDelete(entity, operId, operName,
                        branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }

                    this.Repository.Remove<t_bd_vip_tag>(entity);
                    //标签删除要级联删除会员标签关联
                    var temp = this.Repository.t_rm_vip_info_tag
                        .Where(t => t.tag_id == data.tag_id).ToList();
                    if (temp.Count() > 0)
                    {
                        this.Repository.Remove<t_rm_vip_info_tag>(temp);
                    }

                    // Save runs before Commit so both removals land in the same transaction; if
                    // Save throws, the transaction is disposed uncommitted and the catch returns
                    // the message.
                    this.Repository.Save();
                    tran.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }



    }
}
