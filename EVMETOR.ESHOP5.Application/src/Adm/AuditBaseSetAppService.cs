/*
 * Saves audit setup records through a generic repository: master rows built from AuditBaseSetDTO,
 * node rows and per-node operator rows. CreateEntity and CreateAuditOperEntity map DTOs to
 * entities field by field. ModifyAuditNode updates a node and hands its operator entities to
 * AfterModifyAuditNode inside one database transaction. ModifyAuditOper updates one operator row
 * with no transaction. Both report failure through the ref error string rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public partial class AuditBaseSetAppService : BaseDataAppService<AuditBaseSetDTO, t_au_project_master>
    {

        /// <summary>
        /// Copies all nine DTO fields onto a new master entity one to one, with no defaults or
        /// checks, so null counts stay null.
        /// </summary>
        protected override t_au_project_master CreateEntity(AuditBaseSetDTO dto)
        {
            return new t_au_project_master()
            {
                sheet_id=dto.sheet_id,
                trans_type=dto.trans_type,
                sheet_name=dto.sheet_name,
                is_audited=dto.is_audited,
                max_cnt=dto.max_cnt,
                real_cnt=dto.real_cnt,
                is_amt=dto.is_amt,
                amt_type=dto.amt_type,
                table_name=dto.table_name
            };
        }

        protected override System.Linq.Expressions.Expression<Func<AuditBaseSetDTO, object>> CreateDefaultOrderByExpression()
        {
            // Default sort for listings is by trans_type.
            return e => e.trans_type;
        }

        /// <summary>
        /// 保存设定基础资料节点以及节点on权限人员
        /// </summary>
        /// <param name="node"></param>
        /// <param name="lstOper"></param>
        /// <returns></returns>
        public bool ModifyAuditNode(AuditNodeSetDTO node, List<AuditOperSetDTO> lstOper, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (node == null)
            {
                // A null node throws before the try, so the caller gets the exception instead of a
                // false result.
                throw new ArgumentNullException("node");
            }
            try
            {
                var entity = CreateAuditNodeEntity(node);
                // Operator entities are built before the transaction opens. A null lstOper throws
                // inside the try and comes back as false, with the message in error.
                var lstOperEntity = lstOper.Select(e => CreateAuditOperEntity(e)).ToList();
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    // The node is updated and saved before AfterModifyAuditNode handles the
                    // operators. If either step throws, Commit is skipped and the transaction is
                    // disposed without being committed.
                    Repository.Update(entity);
                    Repository.Save();
                    AfterModifyAuditNode(entity, lstOperEntity, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Only the top-level exception message is kept for the caller.
                error = ex.Message;
                return false;
            }
        }
        
        /// <summary>
        /// 保存设定基础资料on权限人员
        /// </summary>
        /// <param name="oper"></param>
        /// <returns></returns>
        public AuditOperSetDTO ModifyAuditOper(AuditOperSetDTO oper, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (oper == null)
            {
                throw new ArgumentNullException("oper");
            }
            try
            {
                var entity = CreateAuditOperEntity(oper);
                Repository.Update(entity);
                Repository.Save();

                // Returns the caller's own DTO, not values read back after saving. Null means
                // failure, with error set.
                return oper;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 创建审核人员对象
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private t_au_project_operlist CreateAuditOperEntity(AuditOperSetDTO data)
        {
            // Maps only the four operator-list fields.
            return new t_au_project_operlist()
            {
                sheet_id=data.sheet_id,
                au_id=data.au_id,
                oper_id=data.oper_id,
                check_amt=data.check_amt
            };
        }

    }

    /// <summary>
    /// Holds the same nine columns that CreateEntity copies onto t_au_project_master.
    /// </summary>
    public class AuditBaseSetDTO : BaseEntityDTO
    {
        public string sheet_id { get; set; }
        public string trans_type { get; set; }
        public string sheet_name { get; set; }
        public string is_audited { get; set; }
        public int? max_cnt { get; set; }
        public int? real_cnt { get; set; }
        public string is_amt { get; set; }
        public string amt_type { get; set; }
        public string table_name { get; set; }
    }
}
