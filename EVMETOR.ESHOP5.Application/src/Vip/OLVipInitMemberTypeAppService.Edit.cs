/*
 * Manages each branch's default member level for new member registrations. The list and detail
 * queries join each record to the VIP type and branch tables to add their names, and the list is
 * sorted by branch by default. Inserting a record for a branch that already has one is rejected,
 * and both insert and modify check that the branch and VIP type exist. Modify also stamps the
 * operator and time. Delete validates and removes a branch's records inside one transaction, and
 * createExcel writes rows to a file in the export folder and returns the client path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using System.IO;
using System.Web;
using System.Security.AccessControl;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员注册默认等级
    /// 资料表
    /// 会员注册默认等级应用服务扩展
    /// </summary> 
    public partial class OLVipInitMemberTypeAppService : BaseInfoAppService<OLVipInitMemberTypeListDTO, OLVipInitMemberTypeDTO, t_vip_init_member_type>
    {

        /// <summary>
        /// Builds the setting and grant service instances this service uses.
        /// </summary>
        public OLVipInitMemberTypeAppService()
            : base()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
        }

        protected override void BeforeModify(t_vip_init_member_type entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            // These are set after the base call, so the record ends with the current operator and
            // the server's local time.
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }

        protected override IQueryable<OLVipInitMemberTypeListDTO> CreateBaseEntityDTO(IQueryable<t_vip_init_member_type> entities)
        {
            // Both joins are inner joins, so a record whose type_id or branch_no has no match in
            // the lookup tables is left out of the list.
            var result = from e in entities//得到表
                         join vt in Repository.t_rm_vip_type on e.type_id equals vt.type_id
                         join br in Repository.t_bd_branch_info on e.branch_no equals br.branch_no
                         select new OLVipInitMemberTypeListDTO
                         {
                             branch_no = e.branch_no,
                             branch_name = br.branch_name,
                             type_id = e.type_id,
                             type_name = vt.type_name,
                             memo = e.memo
                         };//得到数据

            return result;
        }


        protected override Expression<Func<OLVipInitMemberTypeListDTO, object>> CreateDefaultOrderByExpression()
        {
            // Branch number is the default sort key for the list.
            Expression<Func<OLVipInitMemberTypeListDTO, object>> exp = t => t.branch_no;
            return exp;
        }




        protected virtual string createExcel(List<OLVipInitMemberTypeListDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            const int MaxRecord = 65535;
            // At 65535 rows or more the XLSX writer is used. For example, 70000 rows gives is2007
            // true, while 100 rows goes to GenerateExcel.
            bool is2007 = rows.Count() >= MaxRecord;
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileName = CreateFileName(reportName, is2007);
            var serverFilePath = GetServerExportPath();
            // The report name from conditions feeds the file name, so the combined path is
            // resolved first and checked against the export folder.
            var fullPath = Path.GetFullPath(Path.Combine(serverFilePath, fileName));
            // The trailing separator makes the prefix test match whole folder names, so a sibling
            // folder such as "export2" does not pass as being inside "export".
            var basePath = Path.GetFullPath(serverFilePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                // This is thrown when the resolved path falls outside the export folder, for
                // example when the report name contains "..\".
                throw new ArgumentException("报表名称无效！");
            }
            // Columns are written in ascending orderIndex order, not in the order the caller
            // passed them.
            var columnsOrdered = columns.OrderBy(e => e.orderIndex).ToList();

            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX(rows, columnsOrdered, formatters, styles, fullPath);
            }
            else
            {
                ExcelHelper.GenerateExcel(rows, columnsOrdered, formatters, styles, fullPath, false);
            }
            var clientFilePath = GetClientExportFilePath(fileName);
            return clientFilePath;
        }

        /// <summary>
        /// 创建明细DTO实体集查询表达式
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        protected override IQueryable<OLVipInitMemberTypeDTO> CreateBaseDetailEntityDTO(IQueryable<t_vip_init_member_type> entities)
        {
            // This has the same joins and fields as the list query, projected into the detail DTO,
            // so unmatched type or branch rows are dropped here too.
            var result = from e in entities//得到表
                         join vt in Repository.t_rm_vip_type on e.type_id equals vt.type_id
                         join br in Repository.t_bd_branch_info on e.branch_no equals br.branch_no
                         select new OLVipInitMemberTypeDTO
                         {
                             branch_no = e.branch_no,
                             branch_name = br.branch_name,
                             type_id = e.type_id,
                             type_name = vt.type_name,
                             memo = e.memo
                         };//得到数据

            return result;
        }

        /// <summary>
        ///插入前验证实体 
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override bool ValidateBeforeInsert(t_vip_init_member_type entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            //添加唯一性验证 
            if (Repository.t_vip_init_member_type.Where(l => l.branch_no == entity.branch_no).Count() > 0)
            {
                // Each branch may have only one default level, so a second insert for the same
                // branch_no stops here before the existence checks run.
                message = string.Format("已存在为门店【{0}】设置的会员注册默认等级！", entity.branch_no);
                return false;
            }

            //验证连接表外键(主键ID=连接ID有效性验证)//
            t_bd_branch_info branch = Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == entity.branch_no.Trim());
            // Trim is called on branch_no and type_id, so both must be non-null. The lookups
            // compare the trimmed values.
            if (branch == null)
            {
                message = string.Format("不存在门店【{0}】！", entity.branch_no.Trim());
                return false;
            }


            t_rm_vip_type vip = Repository.t_rm_vip_type.FirstOrDefault(t => t.type_id == entity.type_id.Trim());
            if (vip == null)
            {
                message = string.Format("不存在会员等级【{0}】！", entity.type_id.Trim());
                return false;
            }
            // The base validation runs only after every local check has passed.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Unlike insert, this has no one-per-branch check. Only the branch and the VIP type must
        /// exist.
        /// </summary>
        protected override bool ValidateBeforeModify(t_vip_init_member_type entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {           
            //验证连接表外键(主键ID=连接ID有效性验证)///
            t_bd_branch_info branch = Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == entity.branch_no.Trim());
            if (branch == null)
            {
                message = string.Format("不存在门店【{0}】！", entity.branch_no.Trim());
                return false;
            }
           
            t_rm_vip_type vip = Repository.t_rm_vip_type.FirstOrDefault(t => t.type_id == entity.type_id.Trim());
            if (vip == null)
            {
                message = string.Format("不存在会员等级【{0}】！", entity.type_id.Trim());
                return false;
            }
            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }

        public override bool Delete(OLVipInitMemberTypeListDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                // A null argument throws instead of returning false with an error message.
                throw new ArgumentNullException("data");
            }
            // Any exception raised below is reported through error and the method returns false.
            try
            {
                var entity = CreateEntityForDelete(data);
                // Validation, removal and save share one transaction, so a failed validation rolls
                // back before anything is removed.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    Repository.Remove(entity);
                    // Every stored row with the same branch_no is also loaded and removed, so
                    // deleting one record clears all records for that branch.
                    var alterDetails = Repository.t_vip_init_member_type.Where(t => t.branch_no == data.branch_no).ToList();
                    if (alterDetails.Count() > 0)
                    {
                        Repository.Remove(alterDetails);
                    }
                    // Changes are saved inside the transaction before the commit. If an exception
                    // is thrown, Commit is skipped and the transaction is disposed without
                    // committing.
                    Repository.Save();
                    trans.Commit();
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
