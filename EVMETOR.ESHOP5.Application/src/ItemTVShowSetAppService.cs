/*
 * Keeps the list of items shown in each display group: groups are read from t_bd_tv_show_group, a
 * group's items come from the pr_tv_item stored procedure, and Save rewrites one group's
 * membership inside a single transaction. Save takes its group from the first element of the list,
 * so the elements are expected to share one group_id. GetSystemValue reads a setting from
 * t_sys_system and can insert a default row when none matches. Both entity-creation overrides
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 商品展示模块设置
    /// </summary>
    public partial class ItemTVShowSetAppService : BaseInfoAppService<ItemShowListDTO, ItemShowDTO, t_bd_tv_show_item>
    {
        protected override t_bd_tv_show_item CreateEntity(ItemShowDTO dto, string operId)
        {
            return null;
        }

        protected override t_bd_tv_show_item CreateEntityForDelete(ItemShowListDTO dto)
        {
            return null;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="data"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool Save(List<ItemShowListDTO> data, ref string err, FocusHelper focus = null)
        {
            // A null or empty list throws rather than returning false, because data[0] supplies
            // the group id. The throw sits outside the try, so it reaches the caller instead of
            // being turned into err.
            if (data == null || data.Count == 0)
            {
                throw new ArgumentNullException("data");
            }

            List<t_bd_tv_show_item> list = new List<t_bd_tv_show_item>();
            t_bd_tv_show_item model;

            try
            {
                using (var trip = this.Repository.Database.BeginTransaction())
                {
                    // Only the rows of data[0].group_id are deleted, so an element carrying
                    // another group_id is added without that group being cleared first.
                    try
                    {
                        //清空原来的数据
                        this.Repository.Database.ExecuteSqlCommand("delete from t_bd_tv_show_item where group_id=@group_id", new System.Data.SqlClient.SqlParameter("@group_id", data[0].group_id));


                        // Only item_no and group_id are stored; the names, pictures and prices in
                        // the DTO are not written here.
                        foreach (var item in data)
                        {
                            model = new t_bd_tv_show_item()
                            {
                                item_no = item.item_no,
                                group_id = item.group_id
                            };

                            list.Add(model);
                        }

                        // The delete, the inserts and Save all run under one transaction, and
                        // Commit comes last, so a failed insert also undoes the delete and leaves
                        // the old rows in place.
                        this.Repository.Add(list);
                        this.Repository.Save();
                        trip.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The rollback comes first, then the rethrow passes the error to the outer
                        // catch, which puts its message in err and returns false.
                        trip.Rollback();
                        throw ex;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 查询商品组
        /// </summary>
        /// <param name="curOperId"></param>
        /// <returns></returns>
        public List<ItemClassDTO> QueryGroups(string pid, string curOperId)
        {
            EvmetorRepository rep = this.Repository;

            // ToList loads the groups before Select, so ConvertGroup, a private method, runs in
            // memory and not in the SQL query.
            var result = rep.Query<t_bd_tv_show_group, decimal>(e => true, e => e.group_id, true) // 你的查询逻辑
                .ToList() // 先将数据加载到内存中
                .Select(b => ConvertGroup(b))
                .ToList();
            return result;
        }


        private ItemClassDTO ConvertGroup(t_bd_tv_show_group c)
        {
            // For example, group 3 named Fruit becomes id "3", name "[3]Fruit" and an empty pid,
            // so each group is a root node.
            ItemClassDTO dto = new ItemClassDTO()
            {
                id = c.group_id.ToString(),
                name = "[" + c.group_id.ToString() + "]" + c.group_name,
                pid = ""
            };

            return dto;
        }



        /// <summary>
        /// 查询商品
        /// </summary>
        /// <param name="groupId">商品组id</param>
        /// <param name="branchNo">机构号</param>
        /// <returns></returns>
        public List<ItemShowListDTO> QueryItems(decimal groupId, string branchNo)
        {
            // SqlQuery maps result columns to ItemShowListDTO properties by name. The branch and
            // group parameters are passed in that order.
            List<ItemShowListDTO> result = this.Repository.Database.SqlQuery<ItemShowListDTO>(
                "exec pr_tv_item @branch_no,@group_id",
                new System.Data.SqlClient.SqlParameter("@branch_no", branchNo),
                new System.Data.SqlClient.SqlParameter("@group_id", groupId)
                ).ToList();

            return result;
        }



        public string GetSystemValue(string systemId)
        {
            string ret = "";
           
            StringBuilder sql = new StringBuilder();
            // An empty systemId returns "" without querying. A null one passes this test and is
            // sent as "".
            if (systemId != "")
            {
                sql.Append(" SELECT sys_var_value ");
                sql.Append(" FROM t_sys_system    ");
                sql.Append(" WHERE sys_var_id =@sys_var_id ");
                var result = this.Repository.Database.SqlQuery<string>(sql.ToString(), new System.Data.SqlClient.SqlParameter("@sys_var_id", systemId ?? "")).ToList();
                if(result!=null && result.Count>0)
                {
                    object sys_var_value = result.First();
                    if(sys_var_value!=null)
                    {
                        ret = sys_var_value.ToString();
                    }
                    else
                    {
                        // A matching row with a null value falls back to "vip_price".
                        ret = "vip_price";
                    }
                }
                else
                {
                    // The inserted id is fixed, so when nothing matches, the new row is always
                    // vip_price_show whatever systemId was asked for, and "vip_price" is returned.
                    string bSave = null;
                    bSave = "Insert into t_sys_system (sys_var_id, sys_var_value,sys_var_name) values ('vip_price_show', 'vip_price','')";
                    this.Repository.Database.ExecuteSqlCommand(bSave);
                    ret = "vip_price";
                }
                
                
            }
            return ret;
        }

    }
}
