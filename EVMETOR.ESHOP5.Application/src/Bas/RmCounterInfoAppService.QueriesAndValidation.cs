/*
 * Maps counter entities to list and detail DTOs, checks counters before they are inserted or
 * changed, and builds the lists of active counters used for selection. Each validation override
 * runs a chain of checks. The first check that fails writes a message into the ref parameter and
 * returns false, and the base validation runs only when all of them pass. Lookups read the shared
 * Repository and treat sale_status "1" as active. A private handler moves the branch price rows of
 * a counter whose status is "0" to counter "9999".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RmCounterInfoAppService : BaseInfoAppService<RmCounterInfoDTO, RmCounterInfoDetailDTO, t_rm_counter>
    {
        /// <summary>
        /// Builds the projection inside the query, so only counter_id, counter_name, memo and
        /// sale_status are read. The detail projection below maps the same four fields.
        /// </summary>
        protected override IQueryable<RmCounterInfoDTO> CreateBaseEntityDTO(IQueryable<t_rm_counter> entities)
        {
            return entities.Select(e => new RmCounterInfoDTO
            {
                counter_id = e.counter_id,
                counter_name = e.counter_name,
                memo = e.memo,
                sale_status = e.sale_status,
            });
        }

        protected override IQueryable<RmCounterInfoDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_rm_counter> entities)
        {
            return entities.Select(e => new RmCounterInfoDetailDTO
            {
                counter_id = e.counter_id,
                counter_name = e.counter_name,
                memo = e.memo,
                sale_status = e.sale_status,
            });
        }


        protected override bool ValidateBeforeInsert(t_rm_counter entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Generic input validation runs first, so a malformed entity is rejected before any
            // database query is made.
            if (!ValidCustomberInput<t_rm_counter>.ValidateInput(entity, ref message))
            {
                return false;
            }

            // The trimmed id is compared with "9999", which the message names as the default
            // counter code, so that code can never be inserted as a new counter.
            if (entity.counter_id.Trim() == (9999).ToString())
            {
                message = string.Format("[{0}]为缺省柜组编码！", entity.counter_id);
                return false;
            }

            // The entity's name is trimmed before the comparison, which uses
            // CurrentCultureIgnoreCase. Any existing row with that name blocks the insert.
            IQueryable<t_rm_counter> lstResult1 = Repository.t_rm_counter.Where(t => t.counter_name.Equals(entity.counter_name.Trim(), StringComparison.CurrentCultureIgnoreCase));
            if (lstResult1 != null && lstResult1.Count() > 0)
            {
                message = string.Format("已存在柜组名[{0}]！", entity.counter_name.Trim());
                return false;
            }

            // The id is compared untrimmed, so the insert is rejected when a row with exactly this
            // counter_id already exists.
            IQueryable<t_rm_counter> lstResult2 = Repository.t_rm_counter.Where(t => t.counter_id.Equals(entity.counter_id));
            if (lstResult2 != null && lstResult2.Count() > 0)
            {
                message = string.Format("已存在编码[{0}]！", entity.counter_id);
                return false;
            }

            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        protected override bool ValidateBeforeModify(t_rm_counter entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            //缺省柜组不允许修改
            if (entity.counter_id == (9999).ToString())
            {
                message = "[" + EConstVal.零售DefaultCounterNo + "] 缺省柜组不允修改操作！";
                return false;
            }

            if (!ValidCustomberInput<t_rm_counter>.ValidateInput(entity, ref message))
            {
                return false;
            }


            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Adds no checks of its own and passes deletion straight to the base validation.
        /// </summary>
        protected override bool ValidateBeforeDelete(t_rm_counter entity
            , string operId
            , string operName
            , string branchNo
            , string branchName
            , ref string message)
        {
            return base.ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref message);
        }

        public List<RmCounterInfoTree> GetCounterTree()
        {
            List<RmCounterInfoTree> lst = new List<RmCounterInfoTree>();
            // Only counters with sale_status "1" become children of the tree.
            List<t_rm_counter> lstResult = Repository.t_rm_counter.Where(e => e.sale_status == "1").ToList();
            // A single root node with id "-1" is always returned. When no counter is active, its
            // children list is empty.
            RmCounterInfoTree mTree = new RmCounterInfoTree { id = (-1).ToString(), text = "所有柜组" };
            lst.Add(mTree);
            mTree.children = new List<RmCounterInfoTree>();
            if (lstResult != null && lstResult.Count() > 0)
            {
                lstResult.ForEach(p =>
                {
                    mTree.children.Add(new RmCounterInfoTree { id = p.counter_id, text = p.counter_name });
                });
            }
            return lst;
        }

        /// <summary>
        /// For example, with active counters A and B, an inactive counter C, stlCounterId set to A
        /// and isNeedAll true, the result is the "-1" entry followed by B.
        /// </summary>
        public List<ComboxModel> GetRmCounterComboxList(string stlCounterId, bool isNeedAll = true)
        {
            List<ComboxModel> lst = new List<ComboxModel>();
            if (isNeedAll)
            {
                string id = (-1).ToString();
                string name = EConstVal.DefaultNotAllBizCommonId.GetDescription();
                lst.Add(new ComboxModel { id = id, name = name });
            }
            var lstResult = Repository.t_rm_counter.Where(a => a.sale_status == "1");
            if (lstResult != null && lstResult.Count() > 0)
            {
                lstResult.ToList().ForEach(p =>
                {
                    // Leaves out the counter given as stlCounterId. When stlCounterId is null, no
                    // counter with a non-null id is left out.
                    if (p.counter_id != stlCounterId)
                    {
                        lst.Add(new ComboxModel { id = p.counter_id, name = p.counter_name });
                    }
                });
            }
            return lst;
        }

        private void StatusToStoppedHandler(t_rm_counter entity)
        {
            // Acts only when the status is "0". It then reassigns every t_pc_branch_price row of
            // this counter to "9999" and passes each row to Repository.Update.
            if (entity.sale_status == (0).ToString())
            {
                var lstResult = Repository.t_pc_branch_price.Where(a => a.counter_id == entity.counter_id).ToList();
                if (lstResult != null && lstResult.Count() > 0)
                {
                    lstResult.ForEach(p =>
                    {
                        p.counter_id = (9999).ToString();
                        Repository.Update(p);
                    });
                }
            }
        }
    }
}
