/*
 * Supplies the show-group parts of a generic CRUD service: mapping between the t_bd_tv_show_group
 * entity and its two DTO shapes, default ordering, a duplicate-id check on insert, deletion and
 * Excel export. The base class calls these overrides. The projection methods return IQueryable
 * rather than lists, so no rows are read until the caller enumerates them. Export, Delete and the
 * insert check all use the same Repository context, and removals there reach the database only
 * through Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using System.IO;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application
{
    public partial class ItemShowGroupAppService : BaseInfoAppService<ItemShowGroupYDTO, ItemShowGroupDTO, EVMETOR.ESHOP5.Entity.t_bd_tv_show_group>
    {

        /// <summary>
        /// Copies the four columns from the DTO into a new entity, so group_id must already be set
        /// because ValidateBeforeInsert checks it for duplicates.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_bd_tv_show_group CreateEntity(ItemShowGroupDTO dto, string operId)
        {
            EVMETOR.ESHOP5.Entity.t_bd_tv_show_group addEntity = new EVMETOR.ESHOP5.Entity.t_bd_tv_show_group()
            {
                group_id = dto.group_id,
                group_name = dto.group_name,
                group_picture = dto.group_picture,
                memo = dto.memo
            };
            return addEntity;
        }

        /// <summary>
        /// Builds a new entity from the DTO instead of loading the stored row, so the result is not
        /// tracked by the Repository.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_bd_tv_show_group CreateEntityForDelete(ItemShowGroupYDTO dto)
        {
            EVMETOR.ESHOP5.Entity.t_bd_tv_show_group addEntity = new EVMETOR.ESHOP5.Entity.t_bd_tv_show_group()
            {
                group_id = dto.group_id,
                group_name = dto.group_name,
                group_picture = dto.group_picture,
                memo = dto.memo
            };
            return addEntity;
        }

        /// <summary>
        /// The projection stays inside the query, so Entity Framework turns it into a SQL select of
        /// these four columns.
        /// </summary>
        protected override IQueryable<ItemShowGroupYDTO> CreateBaseEntityDTO(IQueryable<EVMETOR.ESHOP5.Entity.t_bd_tv_show_group> entities)
        {
                    return entities.Select(e => new ItemShowGroupYDTO()
                    {
                        group_id=e.group_id,
                        group_name=e.group_name,
                        group_picture=e.group_picture,
                        memo=e.memo
                    });
        }

        /// <summary>
        /// Used when the caller gives no ordering, so results come back sorted by group_id.
        /// </summary>
        protected override Expression<Func<ItemShowGroupYDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => t.group_id;
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <returns></returns>
        public virtual bool Export(List<Expression<Func<ItemShowGroupYDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, Expression<Func<ItemShowGroupYDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                // LoadData is given null for both of the arguments after the filters, and its
                // count decides whether anything is exported.
                int count;
                List<EVMETOR.ESHOP5.Application.ItemShowGroupYDTO> result = LoadData(exps, null, null, orderBy, asc, out count);
                // With no matching rows, the method stops before any file is created and returns
                // the message "no data to export" in error.
                if (count == 0) { error = "没有数据导出！"; return false; }

                this.HandleExportDatas(result);

                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = new Dictionary<string, string>();

                // Sorts the columns by orderIndex, so the order the caller listed them in does not
                // matter.
                List<ExcelColumn> columns2 = columns.OrderBy(e => e.orderIndex).ToList();

                //生成Excel
                filePath = this.createExcel(result, columns2, formatters, styles, conditions);

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from loading, preparing or writing is turned into a false result,
                // with the exception message in error.
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars rejects with '_', so "a:b"
        /// becomes "a_b" on Windows. Null or empty input is returned unchanged.
        /// </summary>
        private static string ToFileNamePart(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        protected override IQueryable<EVMETOR.ESHOP5.Application.ItemShowGroupDTO> CreateBaseDetailEntityDTO(IQueryable<EVMETOR.ESHOP5.Entity.t_bd_tv_show_group> entities)
        {
            
  return   entities.Select(e => new EVMETOR.ESHOP5.Application.ItemShowGroupDTO()
                        {
                            group_id=e.group_id,
                            group_name=e.group_name,
                            group_picture=e.group_picture,
                            memo=e.memo
                        });
        }
        /// <summary>
        /// Checks the database for a row with the same group_id before the base checks run. If one
        /// exists, the method returns false with a message naming that id.
        /// </summary>
        protected override bool ValidateBeforeInsert(EVMETOR.ESHOP5.Entity.t_bd_tv_show_group entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (Repository.t_bd_tv_show_group.Where(l => l.group_id == entity.group_id).Count() > 0)
            {
                message = string.Format("已存在编号为【{0}】的标签！", entity.group_id);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Reads every group without a filter. group_picture is not copied, so it stays null in the
        /// results.
        /// </summary>
        public List<ItemShowGroupYDTO> GetAllVipLabel()
        {
            var items = Repository.t_bd_tv_show_group.Select(t => new ItemShowGroupYDTO()
            {
                group_id = t.group_id,
                group_name = t.group_name,
                memo = t.memo,
            });
            return items.ToList();
        }

        public override bool Delete(ItemShowGroupYDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // The transaction wraps the validation, both removals and Save. Leaving the using
            // block by an exception disposes it without Commit.
            bool re = false;
            try
            {
                var entity = CreateEntityForDelete(data);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }
                    // Removes the entity that was built from the DTO, and then also removes any
                    // rows loaded from the context that have the same group_id.
                    Repository.Remove(entity);
                    var list = Repository.t_bd_tv_show_group.Where(t => t.group_id == data.group_id).ToList();
                    if (list.Count() > 0)
                    {
                        Repository.Remove(list);
                    }

                    // Save must run before Commit so that the removals are written inside the
                    // transaction.
                    Repository.Save();
                    tran.Commit();
                }
                re = true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                re = false;
            }
            return re;
        }

        // 得到所有商品tv标签
        public List<ItemShowGroupYDTO> QueryGroups(string pid, string curOperId)
        {
            // Loads every group ordered by group_id into memory. pid and curOperId play no part in
            // the query.
            var group = this.Repository.Query<t_bd_tv_show_group, decimal>(e => true, e => e.group_id, true).ToList();

            // ConvertGroup is an ordinary C# method, so it runs on the rows already in memory
            // after ToList rather than inside the query.
            var groups = group.Select(b => ConvertGroup(b)).ToList();

            return groups;
        }

        /// <summary>
        /// Copies the id, name and picture, and leaves memo null.
        /// </summary>
        private ItemShowGroupYDTO ConvertGroup(t_bd_tv_show_group c)
        {
            var child = new ItemShowGroupYDTO
            {
                group_id = c.group_id,
                group_name = c.group_name,
                group_picture = c.group_picture,
            };
            return child;
        }
    }
}
