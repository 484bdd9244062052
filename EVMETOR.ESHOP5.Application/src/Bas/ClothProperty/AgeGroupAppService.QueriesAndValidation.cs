/*
 * Supplies the age-group specifics for the generic base-info service: how entities become DTOs,
 * the default sort, and the checks and stamping done around insert and modify. Both projection
 * methods build the same query, inner-joining each row to its operator record so the DTO carries
 * the operator's name. On insert, input validation runs first, then a uniqueness check on age_id,
 * and only then the base checks; modify has no uniqueness check. After validation, BeforeInsert
 * and BeforeModify let the base run first and then set the operator id and timestamp from the
 * caller's operator and the current local time.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 年龄组
    /// </summary>
    public partial class AgeGroupAppService : BaseInfoAppService<AgeGroupDTO, AgeGroupDTO, t_bd_age_group>
    {
        /// <summary>
        /// 创建字典业务传输对象
        /// PS：重写此方法时，首先调用基类方法
        /// </summary>
        /// <param name="entities">字典实体集合</param>
        /// <returns>字典业务传输对象集合</returns>
        protected override IQueryable<AgeGroupDTO> CreateBaseEntityDTO(IQueryable<t_bd_age_group> entities)
        {
            // The inner join drops any age group whose oper_id matches no operator row, so such a
            // row never appears in results. The query is returned unexecuted as an IQueryable, so
            // anything composed onto it later becomes part of the same database query.
            var query = from e in entities
                        join o in this.Repository.t_sys_operator on e.oper_id equals o.oper_id
                        select new AgeGroupDTO
                        {
                            age_id = e.age_id,
                            age_name = e.age_name,
                            oper_id = e.oper_id,
                            oper_name = o.oper_name,
                            oper_date = e.oper_date,
                            memo = e.memo
                        };
            return query;
        }
        /// <summary>
        /// 创建字典业务传输对象
        /// PS：重写此方法时，首先调用基类方法
        /// </summary>
        /// <param name="entities">字典实体集合</param>
        /// <returns>字典业务传输对象集合</returns>
        protected override IQueryable<AgeGroupDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_age_group> entities)
        {
            // Same projection as the list version, including the inner join on operator, so list
            // and detail views carry identical fields.
            var query = from e in entities
                        join o in this.Repository.t_sys_operator on e.oper_id equals o.oper_id
                        select new AgeGroupDTO
                        {
                            age_id = e.age_id,
                            age_name = e.age_name,
                            oper_id = e.oper_id,
                            oper_name = o.oper_name,
                            oper_date = e.oper_date,
                            memo = e.memo
                        };
            return query;
        }
        /// <summary>
        /// 返回按指定的序列表达式
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<AgeGroupDTO, object>> CreateDefaultOrderByExpression()
        {
            // The default sort key is the code age_id; the lambda returns object so one signature
            // fits the base class whatever the key type.
            Expression<Func<AgeGroupDTO, object>> expression = t => t.age_id;
            return expression;
        }
        /// <summary>
        /// 校验指定实体插入之前需要校验的内容
        /// </summary>
        /// <param name="entity">指定业务实体</param>
        /// <returns></returns>
        /// <remarks>指定校验器在指定的实体之前调用</remarks>
        protected override bool ValidateBeforeInsert(t_bd_age_group entity, string operId, string operName,
            string branchNo, string branchName, ref string message)
        {
            // message is passed by ref, so on failure the validator's text reaches the caller and
            // the duplicate check below is not run.
            if (!ValidCustomberInput<t_bd_age_group>.ValidateInput<t_bd_age_group>(entity, ref message))
            {
                return false;
            }

            // Duplicate check by Equals on age_id, run as a count in the database; for example,
            // inserting code 03 when 03 already exists fails with the 已存在编码[03] message and the
            // base checks never run.
            var query = this.Repository.t_bd_age_group.Where(t => t.age_id.Equals(entity.age_id));
            if (query.Count() > 0)
            {
                message = string.Format("已存在编码[{0}]！", entity.age_id);
                return false;
            }

            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }
        /// <summary>
        /// 校验指定实体编辑之前需要校验的内容
        /// </summary>
        /// <param name="entity">指定业务实体</param>
        /// <returns>校验是否通过</returns>
        /// <remarks>指定校验器在指定的实体之前调用</remarks>
        protected override bool ValidateBeforeModify(t_bd_age_group entity, string operId, string operName,
            string branchNo, string branchName, ref string message)
        {
            // Unlike insert, no duplicate-code check is made here; only input validation and then
            // the base checks.
            if (!ValidCustomberInput<t_bd_age_group>.ValidateInput<t_bd_age_group>(entity, ref message))
            {
                return false;
            }

            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// 保存字典之前进行一些额外的处理
        /// </summary>
        /// <param name="entity">业务实体</param>
        /// <remarks>在校验器调用传入保存方法之前，指定对象已经完成状态跟踪，本方法现处理未纳入状态跟踪的属性，
        /// 如删除标志，日期属性，其它非编辑属性建议放在ValidateBeforeXXX方法中。
        /// </remarks>
        protected override void BeforeInsert(t_bd_age_group entity, string operId, string operName, string branchNo, string branchName)
        {
            // The base runs first, so the two assignments after it take precedence over anything
            // it sets for these fields.
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }
        /// <summary>
        /// 更新字典之前进行一些额外的处理
        /// </summary>
        /// <param name="entity">业务实体</param>
        /// <remarks>在校验器调用传入保存方法之前，指定对象已经完成状态跟踪，本方法现处理未纳入状态跟踪的属性，
        /// 如删除标志，日期属性，其它非编辑属性建议放在ValidateBeforeXXX方法中。
        /// </remarks>
        protected override void BeforeModify(t_bd_age_group entity, string operId, string operName, string branchNo, string branchName)
        {
            // Same order as BeforeInsert: the base first, then the operator id and DateTime.Now
            // overwrite these fields on every edit.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }

    }
}
