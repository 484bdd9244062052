/*
 * Serves a batch member-maintenance screen. It reads member rows joined to their type and
 * salesperson names, then filters, sorts and pages them, and masks names and phone numbers before
 * returning them. CreateEntityDTO builds the database query, LoadData narrows it first by
 * expression filters in SQL and then by delegate filters in memory, and Get_vip_nameShowType
 * applies the masking setting to each row. Writes take two paths: ChangeSaleManExpress moves every
 * member from one salesperson to another with one parameterized update once
 * ValidateBeforeChangeSaleManExpress passes. BatchModify runs the statements GetSQL composes for
 * chosen card ids inside a single transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ISHOP4.DAL;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class BatchChangeVipInfoAppService : BaseAppService
    {
        /// <summary>
        /// Settings service that Get_vip_nameShowType reads to decide whether names and phone
        /// numbers are masked.
        /// </summary>
        ISysSettingService _sysSetSrv;

        IOperGrantService _operGrant;

        /// <summary>
        /// Both services are constructed here directly rather than passed in, so each instance of
        /// this class has its own.
        /// </summary>
        public BatchChangeVipInfoAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        #region 批量修改会员资料 取数据

        /// <summary>
        /// 取得会员
        /// </summary>
        /// <param name="baseWhereExpressions">表达式</param>
        /// <param name="amtWhereExpressions">传的委托</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">当前条数</param>
        /// <param name="orderBy">排序</param>
        /// <param name="asc">正反序</param>
        /// <param name="total">全部条数</param>
        /// <returns></returns>
        public virtual List<BatchChangeVipInfoDTO> LoadData(List<Expression<Func<BatchChangeVipInfoDTO, bool>>> baseWhereExpressions, List<Func<BatchChangeVipInfoDTO, bool>> amtWhereExpressions, int? pageIndex, int? pageSize, Expression<Func<BatchChangeVipInfoDTO, object>> orderBy, bool? asc, out int total)
        {
            // The expression filters are applied inside CreateEntityDTO, so they become part of
            // the SQL sent to the database.
            IQueryable<BatchChangeVipInfoDTO> query = CreateEntityDTO(baseWhereExpressions);

            #region 内存中按委托条件过滤

            // amtWhereExpressions must not be null; pass an empty list when there are no delegate
            // filters. Delegates cannot be translated to SQL, so when any exist the whole
            // expression-filtered result is loaded into memory and filtered there.
            if (amtWhereExpressions.Count > 0)
            {
                var qqq = query.ToList();
                var iii = qqq.Where(amtWhereExpressions[0]);
                // Each further delegate is chained onto the previous one, so a row survives only
                // if every delegate returns true for it.
                for (int i = 1; i < amtWhereExpressions.Count(); i++)
                {
                    iii = iii.Where(amtWhereExpressions[i]);
                }
                //重新组装查询对象
                query = iii.AsQueryable();
            }

            #endregion

            // Counted after both kinds of filter and before paging. When delegate filters were
            // used the chain is lazy, so the delegates run once here and again when the page is
            // read.
            total = query.Count();

            // The default is ascending by card_type. A null orderBy or a null asc keeps the
            // default for that part only.
            Expression<Func<BatchChangeVipInfoDTO, object>> orderByExpress = CreateDefaultOrderByExpression();
            bool ascVal = true;

            if (orderBy != null)
                orderByExpress = orderBy;

            if (asc != null)
                ascVal = (bool)asc;

            List<BatchChangeVipInfoDTO> data = new List<BatchChangeVipInfoDTO>();

            // Paging happens only when both values are given. pageIndex is 1-based, so pageIndex 3
            // with pageSize 20 skips 40 rows and takes 20. Otherwise every filtered row is
            // returned, sorted.
            if (pageIndex != null && pageSize != null)
            {
                data = (ascVal ? query.OrderBy(orderByExpress) : query.OrderByDescending(orderByExpress))
                                        .Skip(((int)pageSize) * (((int)pageIndex) - 1))
                                        .Take((int)pageSize)
                                        .ToList();
            }
            else
            {
                data = (ascVal ? query.OrderBy(orderByExpress) : query.OrderByDescending(orderByExpress))
                                        .ToList();
            }

            // Masking runs after sorting and paging, so filters and sort order work on the stored,
            // unmasked values.
            foreach (var item in data)
            {
                #region 俩种显示方式,名字和手机号
                //检查参数设置的方式
                item.vip_name = Get_vip_nameShowType(item.vip_name, 0);
                item.mobile = Get_vip_nameShowType(item.mobile, 1);
                #endregion
            }

            return data;
        }

        /// <summary>
        /// 根据新的参数设置来更换会员名
        /// </summary>
        /// <param name="val"></param>
        /// <param name="flag">0 vip_name 1 mobile</param>
        /// <returns></returns>
        private string Get_vip_nameShowType(string val, int flag)
        {
            string newName = val;
            // Looked up on every call, which is twice per returned row. The value "2" leaves both
            // fields unchanged, and any other value masks them.
            string flagVal = _sysSetSrv.GetSystemValByVarId("nameOrPhone_ShowType", "0");
            if (!"2".Equals(flagVal))
            {
                if (flag == 0)
                {
                    // For names the last character becomes an asterisk, so a two-character name
                    // keeps its first character and a one-character name becomes just "*". Null or
                    // empty stays as it is.
                    newName = string.IsNullOrEmpty(val) ? val : val.Substring(0, val.Length - 1) + "*";
                }
                else if (flag == 1 && !string.IsNullOrEmpty(val) && val.Length > 8)
                {
                    // Phone numbers longer than 8 characters keep the first three characters and
                    // everything from index 7 on, with four asterisks between them: 13812345678
                    // becomes 138****5678. Values of 8 characters or fewer come back unmasked.
                    newName = val.Substring(0, 3) + "****" + val.Substring(7);
                }
            }
            return newName;
        }

        /// <summary>
        /// 默认的排序选择
        /// </summary>
        /// <returns></returns>
        protected virtual Expression<Func<BatchChangeVipInfoDTO, object>> CreateDefaultOrderByExpression()
        {
            // Used by LoadData when the caller passes no orderBy.
            Expression<Func<BatchChangeVipInfoDTO, object>> defOrder = t => t.card_type;

            return defOrder;
        }

        /// <summary>
        /// 会员资料(连同会员类型名称、导购名称)按条件筛选
        /// </summary>
        protected virtual IQueryable<BatchChangeVipInfoDTO> CreateEntityDTO(List<Expression<Func<BatchChangeVipInfoDTO, bool>>> wheres)
        {
            // Both joins are left joins, so members with no matching type or salesperson still
            // appear, with type_name or sale_name null. The query stays composable and is not
            // executed here.
            IQueryable<BatchChangeVipInfoDTO> query = from v in Repository.t_rm_vip_info
                                                      join t in Repository.t_rm_vip_type on v.card_type equals t.type_id into ts
                                                      from t in ts.DefaultIfEmpty()
                                                      join s in Repository.t_rm_saleman on v.sale_id equals s.sale_id into ss
                                                      from s in ss.DefaultIfEmpty()
                                                      select new BatchChangeVipInfoDTO
                                                      {
                                                          // now_acc_num treats missing values as zero, so
                                                          // acc_num 120 with dec_num null gives 120.
                                                          // consum_amt is carried as text.
                                                          card_type = v.card_type,
                                                          type_name = t.type_name,
                                                          card_id = v.card_id,
                                                          card_no = v.card_no,
                                                          vip_name = v.vip_name,
                                                          mobile = v.mobile,
                                                          sale_id = v.sale_id,
                                                          sale_name = s.sale_name,
                                                          branch_no = v.branch_no,
                                                          now_acc_num = (v.acc_num ?? 0) - (v.dec_num ?? 0),
                                                          vip_creditamt = v.vip_creditamt,
                                                          residual_amt = v.residual_amt,
                                                          consum_amt = v.consum_amt.ToString(),
                                                          card_status = v.card_status,
                                                          vip_end_date = v.vip_end_date,
                                                          sav_end_date = v.sav_end_date
                                                      };
            // A null list means no filter. Each expression is added in turn, so all of them must
            // hold for a row to be returned.
            if (wheres != null)
            {
                foreach (var where in wheres)
                {
                    query = query.Where(where);
                }
            }
            return query;
        }

        #endregion

        #region 修改会员导购

        /// <summary>
        /// 更改导购前校验：新旧导购都要填写且不同，新导购须存在
        /// </summary>
        protected virtual bool ValidateBeforeChangeSaleManExpress(string oldSaleMan, string newSaleMan, out string message)
        {
            message = string.Empty;
            // The checks run in order and stop at the first failure, whose text goes into message.
            // Only the new salesperson is checked for existence, against t_rm_saleman.
            if (string.IsNullOrEmpty(oldSaleMan) || string.IsNullOrEmpty(newSaleMan))
            {
                message = "原导购和新导购都不能为空！";
                return false;
            }
            if (oldSaleMan == newSaleMan)
            {
                message = "新导购与原导购相同！";
                return false;
            }
            if (!Repository.t_rm_saleman.Any(s => s.sale_id == newSaleMan))
            {
                message = string.Format("导购[{0}]不存在！", newSaleMan);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更改导购
        /// </summary>
        /// <param name="oldSaleMan"></param>
        /// <param name="newSaleMan"></param>
        /// <param name="operId"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool ChangeSaleManExpress(string oldSaleMan, string newSaleMan, string operId, out string message)
        {
            // A validation failure returns false before any database work, with message already
            // set by the validator.
            if (!ValidateBeforeChangeSaleManExpress(oldSaleMan, newSaleMan, out message)) return false;

            // One statement reassigns every member whose sale_id equals the old value and stamps
            // modify_date and modify_oper. The values go in as parameters rather than being
            // spliced into the text.
            string sql = string.Format(@" update t_rm_vip_info set sale_id=@newSaleId,modify_date=@operDate,modify_oper=@operId where sale_id=@oldSaleId ");

            SqlParameter[] parameters = { new SqlParameter("@newSaleId", newSaleMan),
                                        new SqlParameter("@operDate", DateTime.Now),
                                        new SqlParameter("@operId",operId),
                                        new SqlParameter("@oldSaleId",oldSaleMan)};

            message = "";
            try
            {
                // Runs without EF wrapping it in a transaction of its own. Zero matching rows
                // still counts as success.
                Repository.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, sql, parameters);
            }
            catch (Exception e)
            {
                // The full exception text, stack trace included, is handed back in message.
                message = e.ToString();
                return false;
            }

            return true;
        }

        #endregion

        #region 批量修改会员资料

        /// <summary>
        /// Applies the field changes in props to every card in cardIdList, and can also replace
        /// their tags, all as one transaction.
        /// </summary>
        public virtual bool BatchModify(List<string> cardIdList, Dictionary<string, object> props, string operId, out string message)
        {
            message = string.Empty;
            var cards = new StringBuilder();
            foreach (var item in cardIdList)
            {
                // Each id is quoted with its inner single quotes doubled, so ["A1","B'2"] becomes
                // 'A1','B''2' once the trailing comma is trimmed. An empty cardIdList leaves an
                // empty IN list, which the server rejects when there is a statement to run, so the
                // call returns false.
                cards.AppendFormat("'{0}',", EscapeSql(item));
            }
            string cardsStr = cards.ToString().TrimEnd(',');
            // GetSQL is called before the try block. A wrong value type in props, such as a
            // guazhang that is not a boxed decimal, therefore throws out of this method instead of
            // returning false.
            List<string> sqlList = GetSQL(cardsStr, props, operId);
            // All statements share this transaction, so a failure in the tag statements also
            // undoes the field update.
            var trans = Repository.Database.BeginTransaction();
            try
            {
                foreach (var item in sqlList)
                {
                    Repository.Database.ExecuteSqlCommand(item);
                }
                trans.Commit();
            }
            catch (Exception e)
            {
                // On any failure the exception text is returned and every statement already run is
                // rolled back.
                message = e.ToString();
                trans.Rollback();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns zero, one or two statements. The first is an update for the plain fields, built
        /// when at least one of them is given. The second is a tag replacement, built when
        /// vip_label is present.
        /// </summary>
        protected virtual List<string> GetSQL(string cardsStr, Dictionary<string, object> prop, string operId)
        {
            List<string> sqlList = new List<string>();
            StringBuilder sbSetValues = new StringBuilder();
            // Each recognized key adds one assignment, and every one after the first is preceded
            // by a comma. With sale_man "S01" and guazhang 500 the SET list reads sale_id='S01' ,
            // vip_creditamt='500', followed by the audit fields.
            if (prop.ContainsKey("sale_man"))
            {
                string sale_man = (string)prop["sale_man"];
                sbSetValues.AppendFormat(" sale_id='{0}' ", EscapeSql(sale_man));
            }
            if (prop.ContainsKey("guazhang"))
            {
                if (sbSetValues.Length > 0)
                {
                    sbSetValues.Append(" ,");
                }
                // The value must be a boxed decimal; other numeric types fail this cast.
                decimal guazhang = (decimal)prop["guazhang"];
                sbSetValues.AppendFormat(" vip_creditamt='{0}' ", guazhang);
            }
            if (prop.ContainsKey("endDateVip"))
            {
                if (sbSetValues.Length > 0)
                {
                    sbSetValues.Append(" ,");
                }
                // Dates are converted with TryDateTime and written into the statement as text in
                // the current culture's default DateTime format; endDateSav below is handled the
                // same way.
                DateTime endDateVip = prop["endDateVip"].TryDateTime(DateTime.Now);
                sbSetValues.AppendFormat(" vip_end_date='{0}' ", endDateVip);
            }
            if (prop.ContainsKey("endDateSav"))
            {
                if (sbSetValues.Length > 0)
                {
                    sbSetValues.Append(" ,");
                }
                DateTime endDateSav = prop["endDateSav"].TryDateTime(DateTime.Now);
                sbSetValues.AppendFormat(" sav_end_date='{0}' ", endDateSav);
            }
            // Audit fields are added only when something else is being set, so a props dictionary
            // holding only vip_label produces no update statement.
            if (sbSetValues.Length > 0)
            {
                sbSetValues.AppendFormat(" ,modify_oper='{0}',modify_date='{1}' ", EscapeSql(operId), DateTime.Now);
            }
            string sql = string.Format(@" update t_rm_vip_info set {0} where card_id in ({1}) ", sbSetValues.ToString().TrimStart(','), cardsStr);
            if (sbSetValues.Length > 0)
            {
                sqlList.Add(sql);
            }
            // When vip_label is present, all existing tags of the cards are deleted first, so an
            // empty list clears them. Each label then gets one insert that selects card_id from
            // t_rm_vip_info, so only cards that exist receive the tag.
            if (prop.ContainsKey("vip_label"))
            {
                // Must be a List<string>; the cast fails otherwise.
                var vip_labelList = (List<string>)prop["vip_label"];
                StringBuilder sbVipLabel = new StringBuilder();
                sbVipLabel.AppendFormat(" delete from t_rm_vip_info_tag where card_id in ({0});", cardsStr);
                if (vip_labelList.Count() > 0)
                {
                    foreach (var item in vip_labelList)
                    {
                        sbVipLabel.AppendFormat("insert into t_rm_vip_info_tag (card_id,tag_id,oper_id,oper_date) select card_id,'{0}','{1}','{2}' from t_rm_vip_info where card_id in ({3});", EscapeSql(item), EscapeSql(operId), DateTime.Now, cardsStr);
                    }
                }
                sqlList.Add(sbVipLabel.ToString());
            }

            return sqlList;
        }

        /// <summary>
        /// 转义 SQL 字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles single quotes so a value stays inside its quoted literal, for example a'b
            // becomes a''b. Null passes through and formats as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion

    }
}
