/*
 * Maintains counter records (t_rm_counter) on top of the generic base-info service. The overrides
 * turn a detail DTO into a full entity for saving and a list DTO into a key-only entity for
 * deletion. They also set counter_id as the default list order and run the sale-status handler on
 * the modify path. The service also returns a combo list of two-character item class codes for
 * selection controls.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RmCounterInfoAppService : BaseInfoAppService<RmCounterInfoDTO, RmCounterInfoDetailDTO, t_rm_counter>
    {
        /// <summary>
        /// Adds nothing of its own, so insert goes straight to the base preparation, unlike modify,
        /// which runs the status handler first.
        /// </summary>
        protected override void BeforeInsert(t_rm_counter entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
        }

        /// <summary>
        /// StatusToStoppedHandler gets the entity first, so anything it changes on the entity is
        /// already in place when the base modify preparation runs.
        /// </summary>
        protected override void BeforeModify(t_rm_counter entity, string operId, string operName, string branchNo, string branchName)
        {
            //新增销售状态为停用时的处理状态
            StatusToStoppedHandler(entity);
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }
        /// <summary>
        /// Moves one branch price row off its counter by pointing it at the InvalidCounter
        /// constant, and saves the row at once through Repository.
        /// </summary>
        private void SetBranchPriceToInvalidCounter(t_pc_branch_price p)
        {
            // counter_id is a string column, so the enum is cast to its integer and stored as that
            // number's text; the counter item report builds the same text through GetEnumInt to
            // recognise such rows.
            p.counter_id = ((int)EConstVal.InvalidCounter).ToString();
            Repository.Update(p);
        }
        /// <summary>
        /// 创建排序表达式
        /// </summary>
        /// <returns></returns>
        protected override System.Linq.Expressions.Expression<Func<RmCounterInfoDTO, object>> CreateDefaultOrderByExpression()
        {
            // Counter lists are ordered by counter_id unless another order is chosen.
            System.Linq.Expressions.Expression<Func<RmCounterInfoDTO, object>> orderBy = t => t.counter_id;
            return orderBy;
        }

        /// <summary>
        /// 创建实体类
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_rm_counter CreateEntity(RmCounterInfoDetailDTO dto, string operId)
        {
            // Only the four editable fields are copied from the DTO; every other entity property
            // keeps its default here.
            var entity = new t_rm_counter
            {
                counter_id = dto.counter_id,
                counter_name = dto.counter_name,
                memo = dto.memo,
                sale_status = dto.sale_status
            };
            return entity;
        }

        /// <summary>
        /// 根据dto创建entity用于delete方法
        /// </summary>
        /// <param name="dto">dto</param>
        /// <returns>entity</returns>
        protected override t_rm_counter CreateEntityForDelete(RmCounterInfoDTO dto)
        {
            // Delete needs only the key, so every other field stays unset.
            return new t_rm_counter()
            {
                counter_id = dto.counter_id
            };
        }

        /// <summary>
        /// 获取商品大类
        /// </summary>
        /// <returns></returns>
        public List<ComboxModel> GetItemBigClsComboxList(string stlCounterId, bool isNeedAll = true)
        {
            // When isNeedAll is true, the list starts with a 全部 (all) entry whose id is an empty
            // string, placed before any class entries.
            var lst = new List<ComboxModel>();
            if (isNeedAll)
            {
                lst.Add(new ComboxModel()
                {
                    id = "",
                    name = "全部"
                });
            }

            // Only classes whose code is exactly two characters long are taken, e.g. "01" is
            // included but "0101" is not.
            var q = Repository.t_bd_item_cls.Where(a => a.item_clsno.Length == 2);
            if (q != null && q.Count()>0)
            {
                q.ToList().ForEach(p =>
                {
                    // Codes and names are trimmed so trailing spaces do not end up in the combo
                    // ids and labels.
                    lst.Add(new ComboxModel()
                    {
                        id = p.item_clsno.Trim(),
                        name = p.item_clsname.Trim()
                    });
                });
            }
            return lst;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public RmCounterInfoAppService()
        {
        }
    }
}
