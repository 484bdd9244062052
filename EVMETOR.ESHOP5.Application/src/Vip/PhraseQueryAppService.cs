/*
 * Manages reusable message phrases stored in t_ms_comm_used, and the automatic messaging settings
 * kept as key/value rows in t_sys_system and mess_t_sys_system. Phrase search goes through the
 * report base class: GetSqlString, GetParams and GetDefaultSort supply the SQL text, its named
 * parameters and the sort column, and the first two must agree on which optional filters are
 * present. Add, update, delete and two lookups work on the same table through Repository, and
 * GetPhrasParam returns a fixed catalogue of template placeholders. The two settings savers upsert
 * one row per sys_var_id, pack most values as '/'-separated fields, and commit with one
 * Repository.Save at the end. Writers report failure as false, some with the exception message in
 * an out string, and Generate runs a stored procedure through the same context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.BLL;
using System.Net.Http;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using System.Data.Entity;
using System.Web.Script.Serialization;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Search and settings service for reusable message phrases. It also stores the automatic
    /// SMS/WeChat switches as rows keyed by sys_var_id.
    /// </summary>
    public class PhraseQueryAppService : BaseReportAppService<PhraseQueryDTO>
    {
        /// <summary>
        /// Builds the phrase search. Each optional filter appended here needs a parameter with the
        /// same name from GetParams, or the query fails at execution.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Holds the base select. The four columns read here are the same four fields that
            // QueryMast and GetPhrasMessing project into PhraseQueryDTO, so report rows and direct
            // lookups have the same shape. Adding a column to the report means changing this text,
            // and the DTO mapping done by the base class has to find a matching property for it.
            StringBuilder sb = new StringBuilder();
            sb.Append(" select id,mess_title,mess_content,mess_type from t_ms_comm_used ");
            // The trailing space after the table name in the previous append is what separates it
            // from where. The always-true 1=1 lets each optional filter below begin with AND
            // without checking whether an earlier clause exists. With both filters active, the
            // text ends as where 1=1 AND mess_type=@mess_type AND (mess_title like @keyword or
            // mess_content like @keyword ).
            sb.Append("where 1=1");

            // "全部" means no type filter. An empty or whitespace-only type also adds no clause.
            if (conditions.ContainsKey("mess_type") && !string.IsNullOrEmpty(conditions["mess_type"].ToObject<string>().Trim())
                && conditions["mess_type"].ToObject<string>().Trim() != "全部")
            {
                // The value is bound as @mess_type in GetParams, so no user text is concatenated
                // into the SQL.
                sb.Append(" AND mess_type=@mess_type");
            }
            // This is the same presence-and-blank test as the mess_type branch, but without any
            // special value, so a keyword key that is present but blank adds nothing.
            // ToObject<string>() turns a JSON null into a null string, and Trim on that throws, so
            // callers must send a string or leave the key out. Only the @keyword placeholder
            // enters the SQL text. The keyword itself never does.
            if (conditions.ContainsKey("keyword") && !string.IsNullOrEmpty(conditions["keyword"].ToObject<string>().Trim()))
            {
                // One @keyword parameter serves both LIKE tests, so title and content are matched
                // against the same pattern.
                sb.Append(" AND (mess_title like @keyword or mess_content like @keyword ) ");
            }
            // The returned text has no ORDER BY and no paging, and the sort column comes
            // separately from GetDefaultSort. When neither key is present, or both are blank, the
            // result is an unfiltered select over the whole table.
            return sb.ToString();
        }

        /// <summary>
        /// An empty string is returned here, so no summary query is supplied for this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        /// <summary>
        /// Results are ordered by title unless the caller asks for another sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "mess_title";
        }

        /// <summary>
        /// Builds values for the placeholders that GetSqlString writes. Both methods read the same
        /// keys with the same Trim and emptiness tests, so every placeholder the SQL contains has a
        /// parameter of the same name here. If a key name or test changes in one method but not the
        /// other, the SQL can reference a parameter that was never supplied.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("mess_type") && !string.IsNullOrEmpty(conditions["mess_type"].ToObject<string>().Trim()))
            {
                // The bound value is trimmed exactly as in the SQL-side test, so " A " is compared
                // as "A". The comparison mess_type=@mess_type is plain equality with no wildcard,
                // so a partial type name finds nothing.
                paramList.Add(new SqlParameter("@mess_type", conditions["mess_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("keyword") && !string.IsNullOrEmpty(conditions["keyword"].ToObject<string>().Trim()))
            {
                // Wraps the trimmed keyword in % for a contains-match. For example, "vip " becomes
                // "%vip%".
                paramList.Add(new SqlParameter("@keyword", "%" + conditions["keyword"].ToObject<string>().Trim() + "%"));
            }
            // Returns an empty list when no filter key carries text. The parameters are matched by
            // name, so their order in the list has no effect on binding.
            return paramList;
        }

        /// <summary>
        /// Returns the placeholder codes offered in the template editor, optionally filtered by
        /// Keworde. The list is rebuilt on every call, so the filter never changes shared state.
        /// </summary>
        public List<PhraseParamDTO> GetPhrasParam(string Keworde)
        {
            // Several codes share a prefix (#save, #save_this, #save_amt), so a keyword such as
            // "#save" returns all of them.
            List<PhraseParamDTO> List = new List<PhraseParamDTO>
            {
                new PhraseParamDTO { Code = "#cust", Name="姓名",Describe=""},
                new PhraseParamDTO { Code = "#sex", Name="性别",Describe="先生/女士"},
                 new PhraseParamDTO { Code = "#point_this", Name="本次消费积分",Describe=""},
                
                new PhraseParamDTO { Code = "#point_use", Name="本次使用积分",Describe=""},
                new PhraseParamDTO { Code = "#point_now", Name="当前积分",Describe=""},
                new PhraseParamDTO { Code = "#save_this", Name="本次储值卡消费金额",Describe=""},
                new PhraseParamDTO { Code = "#save", Name="储值卡余额",Describe=""},
                new PhraseParamDTO { Code = "#save_amt", Name="充值金额",Describe=""},
                new PhraseParamDTO { Code = "#pay_amt", Name="消费金额",Describe=""},
                new PhraseParamDTO { Code = "#send_amt", Name="赠送金额",Describe="本次储值卡充值赠送金额"},
                new PhraseParamDTO { Code = "#phoneNum", Name="分店电话",Describe="会员当前销售的分店电话"},
                new PhraseParamDTO { Code = "#address", Name="分店地址",Describe="会员当前销售的分店地址"},
    new PhraseParamDTO { Code = "#branch_name", Name="分店名称",Describe="会员当前销售的分店名称"},
                new PhraseParamDTO { Code = "#date", Name="当前日期",Describe=""},
                 new PhraseParamDTO { Code = "#sale_date", Name="销售日期",Describe="会员当前销售的时间"},
                new PhraseParamDTO { Code = "#point_send", Name="奖励积分",Describe="批量积分奖励的短信可使用"},
                new PhraseParamDTO { Code = "#giftcert_no", Name="礼券",Describe="赠送会员的礼券号码"},
                 new PhraseParamDTO { Code = "#gift_money", Name="礼券面值",Describe="赠送会员的礼券面值"},
                new PhraseParamDTO { Code = "#gift_begin_date", Name="礼券使用开始日期",Describe="礼券使用期限开始日期"},
                new PhraseParamDTO { Code = "#gift_end_date", Name="礼券使用结束日期",Describe="礼券使用期限结束日期"},
                new PhraseParamDTO { Code = "#gift_type", Name="礼券类型",Describe="礼券类型"},
                new PhraseParamDTO { Code = "#gift_memo", Name="礼券描述",Describe="礼券描述"},
                new PhraseParamDTO { Code = "#market_send_amt", Name="赠送储值金额",Describe="赠送储值金额"},
                new PhraseParamDTO { Code = "#market_send_point", Name="赠送积分",Describe="营销赠送积分"},
                new PhraseParamDTO { Code = "#fanli_sum", Name="返利总期数",Describe=""},
                new PhraseParamDTO { Code = "#fanli_cishu", Name="返利第X期",Describe=""},
                new PhraseParamDTO { Code = "#fanli_amt", Name="返利每期金额",Describe=""},
                new PhraseParamDTO { Code = "#use_item", Name="商品信息",Describe="会员商品可用天数"},
                new PhraseParamDTO { Code = "#use_day", Name="商品使用天数",Describe="会员商品可用天数"},
                new PhraseParamDTO { Code = "#sy_num", Name="剩余数量",Describe="寄存剩余数量"},
                new PhraseParamDTO { Code = "#vip_grade", Name="会员等级",Describe="会员等级"},
                
            };
            // #save_type is offered only when the global SysVerNo is exactly "2".
            EVMETOR.ESHOP5.PublicComponent.GlobalVar gv = EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar;
            // GlobalContext.Gvar is read on every call, so a change to SysVerNo takes effect on
            // the next call with no rebuilding here. The comparison is exact string equality, so
            // values such as " 2" or "02" do not add the extra entry.
            if (gv.SysVerNo == "2")
            {
                // Appended after the fixed entries, so #save_type comes last in the unfiltered
                // list and keeps that place after filtering, because FindAll preserves order. Its
                // Describe is empty, so it can match a keyword only through Code or Name. For
                // example, "#save" returns four entries instead of three when this entry is
                // present.
                List.Add(new PhraseParamDTO { Code = "#save_type", Name = "储值卡类型", Describe = "" });
            }
            // A null or empty keyword returns the full list. string.Contains is ordinal and
            // case-sensitive. An empty Describe matches only an empty keyword, and that case never
            // reaches this filter.
            if (!string.IsNullOrEmpty(Keworde))
                List = List.FindAll(p => p.Code.Contains(Keworde) || p.Name.Contains(Keworde) || p.Describe.Contains(Keworde));
            // Worked examples of the filter: "gift" matches the six consecutive codes from
            // #giftcert_no to #gift_memo. "#point" matches four codes, while "point" also picks up
            // #market_send_point and gives five. "GIFT" in capitals matches nothing, because every
            // code is lower case apart from #phoneNum and the Chinese names and descriptions
            // contain no Latin letters.
            return List;
        }
        /// <summary>
        /// 添加短语
        /// </summary>
        public bool AddPhraseSetting(PhraseQueryDTO data)
        {
            // Any exception during add or save is swallowed and reported only as false. Callers
            // get no error text.
            bool returnvalue = true;
            // Every step, including reading the fields of data, sits inside the try. A null data
            // argument therefore ends as false instead of an exception reaching the caller.
            try
            {
                // A fresh entity is built instead of attaching data, and data.id is never copied.
                // Any id the caller sends is ignored by this method.
                t_ms_comm_used pt = new t_ms_comm_used();
                pt.mess_content = data.mess_content;
                pt.mess_type = data.mess_type;
                // Title, content and type are copied without trimming, length checks or a
                // duplicate-title test. Whatever limits apply come only from the database columns,
                // and breaking one of them surfaces as an exception at Save and so as false.
                pt.mess_title = data.mess_title;

                // The Save that follows is the call that commits. An exception from either Add or
                // Save goes to the same catch, so the caller cannot tell which step failed.
                Repository.Add<t_ms_comm_used>(pt);

                Repository.Save();
                // Reached only when both Add and Save returned without throwing. returnvalue is
                // still its initial true at this point.
                return returnvalue;
            }
            catch (Exception ex)
            {
                returnvalue = false;
                return returnvalue;

            }
        }
        /// <summary>
        /// Overwrites title, content and type of the phrase with data.id. If no row has that id, pt
        /// is null, the assignment throws, and the method returns false.
        /// </summary>
        public bool UpdatePhraseSetting(PhraseQueryDTO data)
        {
            // returnvalue starts true and only the catch changes it. The result is therefore true
            // exactly when the lookup, the three assignments, Update and Save all complete without
            // an exception.
            bool returnvalue = true;
            try
            {

                // ToList loads the matching rows before FirstOrDefault picks one. Ids are expected
                // to be unique.
                IQueryable<t_ms_comm_used> list = Repository.t_ms_comm_used.Where(t => t.id.Equals(data.id));

                t_ms_comm_used pt = list.ToList().FirstOrDefault();
                pt.mess_content = data.mess_content;
                pt.mess_type = data.mess_type;
                pt.mess_title = data.mess_title;


                // pt is the instance the query above returned, so Update receives an object that
                // Repository itself produced. All three fields were overwritten from data, so a
                // caller that wants to change only the title must still send the current content
                // and type, or those are replaced by whatever data holds, including null.
                Repository.Update<t_ms_comm_used>(pt);


                // Any exception raised while committing is caught below and turned into false, the
                // same as a missing row or a failed Update.
                Repository.Save();
                return returnvalue;
            }
            catch (Exception ex)
            {
                returnvalue = false;
                return returnvalue;

            }
        }
        /// <summary>
        /// 按编号取话术
        /// </summary>
        public List<PhraseQueryDTO> QueryMast(int id)
        {
            // Filtering and projection run in one query, so only the four mapped columns are read.
            // The result is a list, not a single object. It is empty when no row has that id and
            // is never null, so callers test Count or use the first element instead of checking
            // for null.
            return Repository.t_ms_comm_used.Where(t => t.id == id)
                .Select(t => new PhraseQueryDTO { id = t.id, mess_title = t.mess_title, mess_content = t.mess_content, mess_type = t.mess_type })
                .ToList();
        }

        /// <summary>
        /// 标题或内容含查询串的话术，按标题排序；查询串为空时取全部
        /// </summary>
        public List<PhraseQueryDTO> GetPhrasMessing(string query)
        {
            // Starts from the whole table. The optional filter below narrows the same IQueryable
            // before anything runs, so only one database query executes, at ToList.
            IQueryable<t_ms_comm_used> phrases = Repository.t_ms_comm_used;
            // Unlike the report path in GetSqlString, the query text is not trimmed. A single
            // space is a non-empty string, so it filters for titles or contents that contain a
            // space instead of returning everything.
            if (!string.IsNullOrEmpty(query))
            {
                // Contains on these string columns is translated by the LINQ provider into a
                // database-side substring match. Case handling therefore follows the database
                // collation, not .NET string comparison, so the result can differ from the
                // case-sensitive matching used in GetPhrasParam.
                phrases = phrases.Where(t => t.mess_title.Contains(query) || t.mess_content.Contains(query));
            }
            // Sorting happens on the entity title before the projection. Rows with equal titles
            // have no second sort key, so their relative order is whatever the database returns.
            return phrases.OrderBy(t => t.mess_title)
                .Select(t => new PhraseQueryDTO { id = t.id, mess_title = t.mess_title, mess_content = t.mess_content, mess_type = t.mess_type })
                .ToList();
        }
        //删除
        public bool DeletePhreseSetting(int id)
        {
            // Returns false on any exception, including a failed save. The error itself is
            // discarded.
            bool returnvalue = true;
            // The lookup, Remove and Save all sit inside the try. A database error at any of these
            // steps becomes a false result instead of an exception.
            try
            {
                IQueryable<t_ms_comm_used> list = Repository.t_ms_comm_used.Where(t => t.id.Equals(id));

                // ToList runs the query and FirstOrDefault takes the first match. pt is null when
                // no phrase has this id, and Remove is then called with that null.
                t_ms_comm_used pt = list.ToList().FirstOrDefault();

                Repository.Remove<t_ms_comm_used>(pt);
                // Save commits the removal. Without it the row stays in the table even though
                // Remove was called.
                Repository.Save();
                return returnvalue;
            }
            catch (Exception ex)
            {
                returnvalue = false;
                return returnvalue;

            }
        }




        //保存自动短信配置
        public bool SaveAutoMessSettingOld(AutoMessSettingDTO model, out string messing)
        {
            // Upserts every message setting from the model. Nothing is written until the single
            // Repository.Save at the end, so a failure before that call persists none of the rows
            // in this method.
            bool tag = true;
            // An out parameter must be assigned on every path. It stays empty on success and
            // receives the exception message in the catch.
            messing = "";
            try
            {
                #region 短信发送方式
                // Rows in t_sys_system get sys_ver_flag "1" when created. Rows in
                // mess_t_sys_system are created without that flag.
                IQueryable<t_sys_system> querysend_type = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("send_type"));
                // FirstOrDefault returns the first row with this key, or null. When more than one
                // row shares a sys_var_id, only the first one returned is updated, and the others
                // keep their old values.
                t_sys_system sendtype = querysend_type.FirstOrDefault();
                // Every setting below repeats this upsert. A missing key is inserted with
                // sys_var_id and sys_var_name both set to the key. An existing row gets only its
                // sys_var_value replaced, so its name and any flag column stay as stored.
                if (sendtype == null)
                {
                    sendtype = new t_sys_system();
                    sendtype.sys_var_id = "send_type";
                    sendtype.sys_var_name = "send_type";
                    // The model value is stored as given, so a null send_type is written as null.
                    // The packed keys further down behave differently: string concatenation turns
                    // a null text into an empty field.
                    sendtype.sys_var_value = model.send_type;
                    sendtype.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(sendtype);

                }
                else
                {
                    sendtype.sys_var_value = model.send_type;

                    // Only the value changes here. An existing row keeps whatever sys_ver_flag it
                    // already had, even if it was created elsewhere without "1".
                    Repository.Update<t_sys_system>(sendtype);

                }
                #endregion

                #region 仅指通过微信公众号推送信息

                IQueryable<t_sys_system> query_onlySendWx = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("onlySendWx"));
                t_sys_system t_onlySendWx = query_onlySendWx.FirstOrDefault();
                if (t_onlySendWx == null)
                {
                    t_onlySendWx = new t_sys_system();
                    t_onlySendWx.sys_var_id = "onlySendWx";
                    t_onlySendWx.sys_var_name = "onlySendWx";
                    // The value of onlySendWx is copied unconverted. The boolean switches further
                    // down are the ones mapped to "1" or "0".
                    t_onlySendWx.sys_var_value = model.onlySendWx;
                    t_onlySendWx.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_onlySendWx);

                }
                else
                {
                    t_onlySendWx.sys_var_value = model.onlySendWx;

                    Repository.Update<t_sys_system>(t_onlySendWx);

                }

                #endregion

                // auto_time is stored exactly as sent, with no parsing or validation.
                IQueryable<mess_t_sys_system> query = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("auto_time"));
                // auto_time lives in mess_t_sys_system, the second settings table. The two tables
                // hold separate rows, so a key must be looked up in the same table it was written
                // to.
                mess_t_sys_system mess_sendtime = query.FirstOrDefault();
                if (mess_sendtime == null)
                {
                    mess_sendtime = new mess_t_sys_system();
                    mess_sendtime.sys_var_id = "auto_time";
                    mess_sendtime.sys_var_name = "auto_time";
                    mess_sendtime.sys_var_value = model.auto_time;

                    Repository.Add<mess_t_sys_system>(mess_sendtime);
                }
                else
                {
                    mess_sendtime.sys_var_value = model.auto_time;

                    Repository.Update<mess_t_sys_system>(mess_sendtime);
                }
                #region 导购向会员发送短信的时间段
                IQueryable<mess_t_sys_system> query1 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("saleSMS_sendTitem"));
                mess_t_sys_system mess_saleSMS_sendTitem = query1.FirstOrDefault();
                if (mess_saleSMS_sendTitem == null)
                {
                    mess_saleSMS_sendTitem = new mess_t_sys_system();
                    mess_saleSMS_sendTitem.sys_var_id = "saleSMS_sendTitem";
                    mess_saleSMS_sendTitem.sys_var_name = "saleSMS_sendTitem";
                    // The time text becomes part of a DateTime format string. "08:00" yields
                    // today's date followed by 08:00, with ':' taken as the culture time
                    // separator. Letters such as H, m or s in the text would be read as format
                    // specifiers.
                    mess_saleSMS_sendTitem.sys_var_value = DateTime.Now.ToString("yyyy-MM-dd " + model.saleSMS_sendbgTitem) + "/" + DateTime.Now.ToString("yyyy-MM-dd " + model.saleSMS_sendedTitem);
                    // The inserted value has the form "date begin/date end", and both halves take
                    // their date from the moment of the first save.
                    Repository.Add<mess_t_sys_system>(mess_saleSMS_sendTitem);
                }
                else
                {
                    // On update, the date part already stored before '/' is kept and only the
                    // times change. A stored value that Convert.ToDateTime cannot parse throws,
                    // and the whole save then fails with that message.
                    string mydate = Convert.ToDateTime(mess_saleSMS_sendTitem.sys_var_value.Split('/')[0]).ToString("yyyy-MM-dd ");
                    // mydate already ends with the space from its format string, so this half
                    // becomes the stored date, a space and the new begin time. For a stored date D
                    // with times 08:00 and 21:00, the value becomes "D 08:00/D 21:00".
                    mess_saleSMS_sendTitem.sys_var_value = mydate + model.saleSMS_sendbgTitem;
                    // Only the first half of the old value supplied the date, through
                    // Split('/')[0]. The old end-half date is dropped and replaced by that same
                    // date, so both halves always share one date after an update.
                    mess_saleSMS_sendTitem.sys_var_value = mess_saleSMS_sendTitem.sys_var_value+"/"+mydate + model.saleSMS_sendedTitem;
                    Repository.Update<mess_t_sys_system>(mess_saleSMS_sendTitem);
                }
                #endregion 
                #region 自动清理过期储值卡
                IQueryable<mess_t_sys_system> query2 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("clearmsg_save"));
                mess_t_sys_system mess_clearmsg_save = query2.FirstOrDefault();
                if (mess_clearmsg_save == null)
                {
                    mess_clearmsg_save = new mess_t_sys_system();
                    mess_clearmsg_save.sys_var_id = "clearmsg_save";
                    mess_clearmsg_save.sys_var_name = "clearmsg_save";
                    // Stored as "flag/days". For example, enabled with daymsg 30 gives "1/30".
                    mess_clearmsg_save.sys_var_value = (model.clearmsg_save ? "1" : "0") + "/" + model.daymsg;
                    Repository.Add<mess_t_sys_system>(mess_clearmsg_save);
                }
                else
                {
                    // The update writes the same "flag/days" text as the insert branch. daymsg is
                    // concatenated without parsing, so an empty or null daymsg gives "1/" or "0/".
                    mess_clearmsg_save.sys_var_value = (model.clearmsg_save ? "1" : "0") + "/" + model.daymsg;
                    Repository.Update<mess_t_sys_system>(mess_clearmsg_save);
                }
                #endregion
                #region 会员生日自动保存
                IQueryable<mess_t_sys_system> query3 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipbirthday_save"));
                mess_t_sys_system t_sys_vipbirthday_save = query3.FirstOrDefault();
                if (t_sys_vipbirthday_save == null)
                {
                    t_sys_vipbirthday_save = new mess_t_sys_system();
                    t_sys_vipbirthday_save.sys_var_id = "vipbirthday_save";
                    t_sys_vipbirthday_save.sys_var_name = "vipbirthday_save";
                    // Two fields, switch then day count, in the same shape as clearmsg_save. For
                    // example, switched off with 7 gives "0/7".
                    t_sys_vipbirthday_save.sys_var_value = (model.cbvipbirthday_save ? "1" : "0") + "/" + model.dayvipbirthday_save;
                    Repository.Add<mess_t_sys_system>(t_sys_vipbirthday_save);
                }
                else
                {
                    t_sys_vipbirthday_save.sys_var_value = (model.cbvipbirthday_save ? "1" : "0") + "/" + model.dayvipbirthday_save;
                    Repository.Update<mess_t_sys_system>(t_sys_vipbirthday_save);
                }
                #endregion
                #region 短信供应商
                IQueryable<t_sys_system> query_i = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("mess_supplier"));
                t_sys_system mess_supplier = query_i.FirstOrDefault();
                if (mess_supplier == null)
                {
                    mess_supplier = new t_sys_system();
                    mess_supplier.sys_var_id = "mess_supplier";
                    mess_supplier.sys_var_name = "mess_supplier";
                    // The supplier value is copied as given. Nothing here checks it against a list
                    // of known suppliers, so any text the model carries becomes the stored
                    // supplier.
                    mess_supplier.sys_var_value = model.mess_supplier;
                    mess_supplier.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(mess_supplier);

                }
                else
                {
                    mess_supplier.sys_var_value = model.mess_supplier;

                    Repository.Update<t_sys_system>(mess_supplier);

                }
                #endregion

                #region 短信接口参数

                //网址
                IQueryable<t_sys_system> query_ref = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_ref"));
                t_sys_system t_sys_ref = query_ref.FirstOrDefault();
                if (t_sys_ref == null)
                {
                    t_sys_ref = new t_sys_system();
                    t_sys_ref.sys_var_id = "link_net_ref";
                    t_sys_ref.sys_var_name = "link_net_ref";
                    // The four link_net_* settings each follow the same t_sys_system upsert as
                    // separate rows. Every call overwrites all four with the model's current
                    // values, so an empty field in the model replaces a stored value with an empty
                    // string.
                    t_sys_ref.sys_var_value = model.link_net_ref;
                    t_sys_ref.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_sys_ref);

                }
                else
                {
                    t_sys_ref.sys_var_value = model.link_net_ref;

                    Repository.Update<t_sys_system>(t_sys_ref);

                }
                //账号
                IQueryable<t_sys_system> query_id = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_id"));
                t_sys_system t_sys_id = query_id.FirstOrDefault();
                if (t_sys_id == null)
                {
                    t_sys_id = new t_sys_system();
                    t_sys_id.sys_var_id = "link_net_id";
                    t_sys_id.sys_var_name = "link_net_id";
                    t_sys_id.sys_var_value = model.link_net_id;
                    t_sys_id.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_sys_id);

                }
                else
                {
                    t_sys_id.sys_var_value = model.link_net_id;

                    Repository.Update<t_sys_system>(t_sys_id);

                }
                ////口令
                IQueryable<t_sys_system> query_pass = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_pass"));
                t_sys_system t_sys_pass = query_pass.FirstOrDefault();
                if (t_sys_pass == null)
                {
                    t_sys_pass = new t_sys_system();
                    t_sys_pass.sys_var_id = "link_net_pass";
                    t_sys_pass.sys_var_name = "link_net_pass";
                    // link_net_pass is kept in sys_var_value in the same way as the other
                    // interface fields. This method applies no transformation to it.
                    t_sys_pass.sys_var_value = model.link_net_pass;
                    t_sys_pass.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_sys_pass);

                }
                else
                {
                    t_sys_pass.sys_var_value = model.link_net_pass;

                    Repository.Update<t_sys_system>(t_sys_pass);

                }
                ////短信签名
                IQueryable<t_sys_system> query_messname = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_messname"));
                t_sys_system t_sys_messname = query_messname.FirstOrDefault();
                if (t_sys_messname == null)
                {
                    t_sys_messname = new t_sys_system();
                    t_sys_messname.sys_var_id = "link_net_messname";
                    t_sys_messname.sys_var_name = "link_net_messname";
                    // The signature text is copied verbatim. Any spaces or brackets the user typed
                    // become part of the stored value.
                    t_sys_messname.sys_var_value = model.link_net_messname;
                    t_sys_messname.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_sys_messname);

                }
                else
                {
                    t_sys_messname.sys_var_value = model.link_net_messname;

                    Repository.Update<t_sys_system>(t_sys_messname);

                }

                #endregion

                #region 消费自动发送短信、积分自动奖励、储值赠送、会员积分卡自动升级、卡余额自动提示余额
                //消费自动发送短信
                IQueryable<mess_t_sys_system> query_consumer_auto = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("consumer_auto"));
                mess_t_sys_system t_sys_consumer_auto = query_consumer_auto.FirstOrDefault();
                if (t_sys_consumer_auto == null)
                {
                    t_sys_consumer_auto = new mess_t_sys_system();
                    t_sys_consumer_auto.sys_var_id = "consumer_auto";
                    t_sys_consumer_auto.sys_var_name = "consumer_auto";
                    // Stored as "flag/threshold/text". For example, enabled, 100 and "谢谢惠顾" give
                    // "1/100/谢谢惠顾". The text is the last field, after two '/' separators.
                    t_sys_consumer_auto.sys_var_value = (model.ckVipPay ? "1" : "0") + "/" + model.txtVipPay + "/" + model.VipPayMs;
                    Repository.Add<mess_t_sys_system>(t_sys_consumer_auto);

                }
                else
                {
                    // The update branch builds the identical string, so insert and update leave
                    // the same value. A '/' inside VipPayMs adds a separator: text "a/b" with
                    // threshold 100 is stored as "1/100/a/b".
                    t_sys_consumer_auto.sys_var_value = (model.ckVipPay ? "1" : "0") + "/" + model.txtVipPay + "/" + model.VipPayMs;

                    Repository.Update<mess_t_sys_system>(t_sys_consumer_auto);

                }
                IQueryable<mess_t_sys_system> query_savecard_pay = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("savecard_pay"));
                mess_t_sys_system t_sys_savecard_pay = query_savecard_pay.FirstOrDefault();
                if (t_sys_savecard_pay == null)
                {
                    t_sys_savecard_pay = new mess_t_sys_system();
                    t_sys_savecard_pay.sys_var_id = "savecard_pay";
                    t_sys_savecard_pay.sys_var_name = "savecard_pay";
                    // Two fields, switch then text, with no threshold. A null StoredcmMs
                    // concatenates as an empty string and gives "1/" when the switch is on.
                    t_sys_savecard_pay.sys_var_value = (model.ckStoredcm ? "1" : "0") + "/" + model.StoredcmMs;
                    Repository.Add<mess_t_sys_system>(t_sys_savecard_pay);
                }
                else
                {
                    t_sys_savecard_pay.sys_var_value = (model.ckStoredcm ? "1" : "0") + "/" + model.StoredcmMs;
                    Repository.Update<mess_t_sys_system>(t_sys_savecard_pay);
                }
                IQueryable<mess_t_sys_system> query_vip_giv3 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_giv3"));
                mess_t_sys_system t_sys_vip_giv3 = query_vip_giv3.FirstOrDefault();
                if (t_sys_vip_giv3 == null)
                {
                    t_sys_vip_giv3 = new mess_t_sys_system();
                    t_sys_vip_giv3.sys_var_id = "vip_giv3";
                    t_sys_vip_giv3.sys_var_name = "vip_giv3";
                    // vip_giv3 holds the gift-exchange switch and its text in the same two-field
                    // layout as savecard_pay.
                    t_sys_vip_giv3.sys_var_value = (model.ckGiftExchange ? "1" : "0") + "/" + model.GiftExchangeMs;
                    Repository.Add<mess_t_sys_system>(t_sys_vip_giv3);
                }
                else
                {
                    t_sys_vip_giv3.sys_var_value = (model.ckGiftExchange ? "1" : "0") + "/" + model.GiftExchangeMs;
                    Repository.Update<mess_t_sys_system>(t_sys_vip_giv3);
                }
                //退货
                IQueryable<mess_t_sys_system> query_th_save = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("th_save"));
                mess_t_sys_system t_sys_th_save = query_th_save.FirstOrDefault();
                if (t_sys_th_save == null)
                {
                    t_sys_th_save = new mess_t_sys_system();
                    t_sys_th_save.sys_var_id = "th_save";
                    t_sys_th_save.sys_var_name = "th_save";
                    // th_save stores the switch and text only. Unlike consumer_auto, it has no
                    // threshold field between them, so the text begins right after the first '/'.
                    t_sys_th_save.sys_var_value = (model.ckRenturnGoods ? "1" : "0") + "/" + model.RenturnGoodsMs;
                    Repository.Add<mess_t_sys_system>(t_sys_th_save);
                }
                else
                {
                    t_sys_th_save.sys_var_value = (model.ckRenturnGoods ? "1" : "0") + "/" + model.RenturnGoodsMs;
                    Repository.Update<mess_t_sys_system>(t_sys_th_save);
                }
                IQueryable<mess_t_sys_system> query_vip = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip"));
                mess_t_sys_system t_sys_vip = query_vip.FirstOrDefault();
                if (t_sys_vip == null)
                {
                    t_sys_vip = new mess_t_sys_system();
                    t_sys_vip.sys_var_id = "vip";
                    t_sys_vip.sys_var_name = "vip";
                    // The vip key stores three fields from the birthday inputs: switch,
                    // txtBirthday, then BirthdayMs. For example, enabled with txtBirthday "3"
                    // gives a value starting "1/3/", and the message text follows.
                    t_sys_vip.sys_var_value = (model.ckBirthday ? "1" : "0") + "/" + model.txtBirthday + "/" + model.BirthdayMs;
                    Repository.Add<mess_t_sys_system>(t_sys_vip);
                }
                else
                {
                    t_sys_vip.sys_var_value = (model.ckBirthday ? "1" : "0") + "/" + model.txtBirthday + "/" + model.BirthdayMs;
                    Repository.Update<mess_t_sys_system>(t_sys_vip);
                }
                IQueryable<mess_t_sys_system> query_remainderIntegral = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("remainderIntegral"));
                mess_t_sys_system t_sys_remainderIntegral = query_remainderIntegral.FirstOrDefault();
                if (t_sys_remainderIntegral == null)
                {
                    t_sys_remainderIntegral = new mess_t_sys_system();
                    t_sys_remainderIntegral.sys_var_id = "remainderIntegral";
                    t_sys_remainderIntegral.sys_var_name = "remainderIntegral";
                    // remainderIntegral packs switch, threshold and message in the three-field
                    // layout. The threshold is concatenated as it arrives, with no numeric check
                    // in this method.
                    t_sys_remainderIntegral.sys_var_value = (model.ckSurplusIntegral ? "1" : "0") + "/" + model.txtSurplusIntegral + "/" + model.SurplusIntegralMs;
                    Repository.Add<mess_t_sys_system>(t_sys_remainderIntegral);
                }
                else
                {
                    t_sys_remainderIntegral.sys_var_value = (model.ckSurplusIntegral ? "1" : "0") + "/" + model.txtSurplusIntegral + "/" + model.SurplusIntegralMs;
                    Repository.Update<mess_t_sys_system>(t_sys_remainderIntegral);
                }
                //线上累计积分达标短信
                IQueryable<mess_t_sys_system> query_acc_num = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("acc_num"));
                mess_t_sys_system t_sys_acc_num = query_acc_num.FirstOrDefault();
                if (t_sys_acc_num == null)
                {
                    t_sys_acc_num = new mess_t_sys_system();
                    t_sys_acc_num.sys_var_id = "acc_num";
                    t_sys_acc_num.sys_var_name = "acc_num";
                    // Each key in this region is an independent upsert. None reads another's
                    // value, so their order matters only in that all of them are queued before the
                    // single Save.
                    t_sys_acc_num.sys_var_value = (model.ckCumulativeIntegral ? "1" : "0") + "/" + model.txtCumulativeIntegral + "/" + model.CumulativeIntegralMs;
                    Repository.Add<mess_t_sys_system>(t_sys_acc_num);
                }
                else
                {
                    t_sys_acc_num.sys_var_value = (model.ckCumulativeIntegral ? "1" : "0") + "/" + model.txtCumulativeIntegral + "/" + model.CumulativeIntegralMs;
                    Repository.Update<mess_t_sys_system>(t_sys_acc_num);
                }
                //充值自动发送短信
                IQueryable<mess_t_sys_system> query_card_save = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("card_save"));
                mess_t_sys_system t_sys_card_save = query_card_save.FirstOrDefault();
                if (t_sys_card_save == null)
                {
                    t_sys_card_save = new mess_t_sys_system();
                    t_sys_card_save.sys_var_id = "card_save";
                    t_sys_card_save.sys_var_name = "card_save";
                    // card_save holds switch and text. Like every boolean in these settings, true
                    // becomes "1" and false becomes "0", never "True" or "False".
                    t_sys_card_save.sys_var_value = (model.ckRecharge ? "1" : "0") + "/" + model.RechargeMS;
                    Repository.Add<mess_t_sys_system>(t_sys_card_save);
                }
                else
                {
                    t_sys_card_save.sys_var_value = (model.ckRecharge ? "1" : "0") + "/" + model.RechargeMS;
                    Repository.Update<mess_t_sys_system>(t_sys_card_save);
                }
                //自动预警礼券过期
                IQueryable<mess_t_sys_system> query_gift_overdate = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_overdate"));
                mess_t_sys_system t_sys_gift_overdate = query_gift_overdate.FirstOrDefault();
                if (t_sys_gift_overdate == null)
                {
                    t_sys_gift_overdate = new mess_t_sys_system();
                    t_sys_gift_overdate.sys_var_id = "gift_overdate";
                    t_sys_gift_overdate.sys_var_name = "gift_overdate";
                    // gift_overdate stores switch, day count and text. For example, enabled with 3
                    // days gives a value starting "1/3/".
                    t_sys_gift_overdate.sys_var_value = (model.ckVoucherDay ? "1" : "0") + "/" + model.txtVoucherDay + "/" + model.VoucherDayMs;
                    Repository.Add<mess_t_sys_system>(t_sys_gift_overdate);
                }
                else
                {
                    t_sys_gift_overdate.sys_var_value = (model.ckVoucherDay ? "1" : "0") + "/" + model.txtVoucherDay + "/" + model.VoucherDayMs;
                    Repository.Update<mess_t_sys_system>(t_sys_gift_overdate);
                }
                //赠送新建会员积分卡短信
                IQueryable<mess_t_sys_system> query_vip_new = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_new"));
                mess_t_sys_system t_sys_vip_new = query_vip_new.FirstOrDefault();
                if (t_sys_vip_new == null)
                {
                    t_sys_vip_new = new mess_t_sys_system();
                    t_sys_vip_new.sys_var_id = "vip_new";
                    t_sys_vip_new.sys_var_name = "vip_new";
                    // vip_new uses the two-field layout: the new-card switch first, then
                    // NewEstablishMs.
                    t_sys_vip_new.sys_var_value = (model.ckNewEstablish ? "1" : "0") + "/" + model.NewEstablishMs;

                    Repository.Add<mess_t_sys_system>(t_sys_vip_new);
                }
                else
                {
                    t_sys_vip_new.sys_var_value = (model.ckNewEstablish ? "1" : "0") + "/" + model.NewEstablishMs;

                    Repository.Update<mess_t_sys_system>(t_sys_vip_new);
                }
                //赠送礼券短信
                IQueryable<mess_t_sys_system> query_gift_grant = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_grant"));
                mess_t_sys_system t_sys_gift_grant = query_gift_grant.FirstOrDefault();
                if (t_sys_gift_grant == null)
                {
                    t_sys_gift_grant = new mess_t_sys_system();
                    t_sys_gift_grant.sys_var_id = "gift_grant";
                    t_sys_gift_grant.sys_var_name = "gift_grant";
                    // gift_grant uses the two-field layout. It is a different key from
                    // gift_grantxx, which only SaveAutoMessSetting writes, in three fields.
                    t_sys_gift_grant.sys_var_value = (model.ckCoupon ? "1" : "0") + "/" + model.CouponMs;

                    Repository.Add<mess_t_sys_system>(t_sys_gift_grant);
                }
                else
                {
                    t_sys_gift_grant.sys_var_value = (model.ckCoupon ? "1" : "0") + "/" + model.CouponMs;

                    Repository.Update<mess_t_sys_system>(t_sys_gift_grant);
                }
                //返利兑换时发送短信
                IQueryable<mess_t_sys_system> query_fanli_save = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("fanli_save"));
                mess_t_sys_system t_sys_fanli_save = query_fanli_save.FirstOrDefault();
                if (t_sys_fanli_save == null)
                {
                    t_sys_fanli_save = new mess_t_sys_system();
                    t_sys_fanli_save.sys_var_id = "fanli_save";
                    t_sys_fanli_save.sys_var_name = "fanli_save";
                    t_sys_fanli_save.sys_var_value = (model.ckRevaluationRebate ? "1" : "0") + "/" + model.RevaluationRebateMs;
                    Repository.Add<mess_t_sys_system>(t_sys_fanli_save);
                }
                else
                {
                    t_sys_fanli_save.sys_var_value = (model.ckRevaluationRebate ? "1" : "0") + "/" + model.RevaluationRebateMs;
                    Repository.Update<mess_t_sys_system>(t_sys_fanli_save);
                }

                //会员积分卡升级时发送短信
                IQueryable<mess_t_sys_system> query_vip_grade = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_grade"));
                mess_t_sys_system t_sys_vip_grade = query_vip_grade.FirstOrDefault();
                if (t_sys_vip_grade == null)
                {
                    t_sys_vip_grade = new mess_t_sys_system();
                    t_sys_vip_grade.sys_var_id = "vip_grade";
                    t_sys_vip_grade.sys_var_name = "vip_grade";
                    // vip_grade here is a settings key in mess_t_sys_system. The #vip_grade that
                    // GetPhrasParam offers is a separate template placeholder, and this code does
                    // not link the two.
                    t_sys_vip_grade.sys_var_value = (model.ckUpgrade ? "1" : "0") + "/" + model.UpgradeMs;

                    Repository.Add<mess_t_sys_system>(t_sys_vip_grade);
                }
                else
                {
                    t_sys_vip_grade.sys_var_value = (model.ckUpgrade ? "1" : "0") + "/" + model.UpgradeMs;

                    Repository.Update<mess_t_sys_system>(t_sys_vip_grade);
                }
                //储值卡到期前预警时发送短信
                IQueryable<mess_t_sys_system> query_stored_expire_warn = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("stored_expire_warn"));
                mess_t_sys_system t_sys_stored_expire_warn = query_stored_expire_warn.FirstOrDefault();
                if (t_sys_stored_expire_warn == null)
                {
                    t_sys_stored_expire_warn = new mess_t_sys_system();
                    t_sys_stored_expire_warn.sys_var_id = "stored_expire_warn";
                    t_sys_stored_expire_warn.sys_var_name = "stored_expire_warn";
                    // The middle field holds the warning lead time from txtVipStoredExpireWarn.
                    // The text is the third field, as in the other three-field keys.
                    t_sys_stored_expire_warn.sys_var_value = (model.ckVipStoredExpireWarn ? "1" : "0") + "/" + model.txtVipStoredExpireWarn + "/" + model.VipStoredExpireWarnMs;

                    Repository.Add<mess_t_sys_system>(t_sys_stored_expire_warn);
                }
                else
                {
                    t_sys_stored_expire_warn.sys_var_value = (model.ckVipStoredExpireWarn ? "1" : "0") + "/" + model.txtVipStoredExpireWarn + "/" + model.VipStoredExpireWarnMs;

                    Repository.Update<mess_t_sys_system>(t_sys_stored_expire_warn);
                }
                //卡余额小于时发送短信
                IQueryable<mess_t_sys_system> query_card_little = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("card_little"));
                mess_t_sys_system t_sys_card_little = query_card_little.FirstOrDefault();
                if (t_sys_card_little == null)
                {
                    t_sys_card_little = new mess_t_sys_system();
                    t_sys_card_little.sys_var_id = "card_little";
                    t_sys_card_little.sys_var_name = "card_little";
                    // card_little keeps the balance threshold in its middle field. For example,
                    // enabled with 20 gives "1/20/" followed by the text.
                    t_sys_card_little.sys_var_value = (model.ckCardLowerAmount ? "1" : "0") + "/" + model.txtCardLowerAmount + "/" + model.CardLowerAmountMs;
                    Repository.Add<mess_t_sys_system>(t_sys_card_little);
                }
                else
                {
                    t_sys_card_little.sys_var_value = (model.ckCardLowerAmount ? "1" : "0") + "/" + model.txtCardLowerAmount + "/" + model.CardLowerAmountMs;
                    Repository.Update<mess_t_sys_system>(t_sys_card_little);
                }
                //导购每日总结
                IQueryable<mess_t_sys_system> query_daysum = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("daysum"));
                mess_t_sys_system daysum1 = query_daysum.FirstOrDefault();
                if (daysum1 == null)
                {
                    daysum1 = new mess_t_sys_system();
                    daysum1.sys_var_id = "daysum";
                    daysum1.sys_var_name = "daysum";
                    // Five '/'-separated fields in this order: daily switch, time, mobile,
                    // ckbDesFlag, detail-to-decision-maker flag. Readers depend on this position
                    // order.
                    daysum1.sys_var_value = (model.cbxeveryday ? "1" : "0") + "/" + model.txtdtpTime + "/" + model.txtMoblie +
                        "/" + (model.ckbDesFlag ? "1" : "0") + "/" + (model.IsSendDetailMessageToDecisionMaker ? "1" : "0");
                    Repository.Add<mess_t_sys_system>(daysum1);
                }
                else
                {
                    // The update rebuilds all five fields, so every daysum input must be sent each
                    // time. An omitted mobile becomes an empty field, for example "1/20:00//0/0".
                    daysum1.sys_var_value = (model.cbxeveryday ? "1" : "0") + "/" + model.txtdtpTime + "/" + model.txtMoblie +
                      "/" + (model.ckbDesFlag ? "1" : "0") + "/" + (model.IsSendDetailMessageToDecisionMaker ? "1" : "0");
                    Repository.Update<mess_t_sys_system>(daysum1);
                }
                #endregion

                #region 会员消费行为配置
                IQueryable<mess_t_sys_system> query_vip_useday = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_useday"));
                mess_t_sys_system vip_usday1 = query_vip_useday.FirstOrDefault();
                if (vip_usday1 == null)
                {
                    vip_usday1 = new mess_t_sys_system();
                    vip_usday1.sys_var_id = "vip_useday";
                    vip_usday1.sys_var_name = "vip_useday";
                    // vip_useday stores switch, the day value from txtVipUseDay and the text, in
                    // the three-field layout.
                    vip_usday1.sys_var_value = (model.cbxVipUseDay ? "1" : "0") + "/" + model.txtVipUseDay + "/" + model.VipUseDayMs;
                    Repository.Add<mess_t_sys_system>(vip_usday1);
                }
                else
                {
                    vip_usday1.sys_var_value = (model.cbxVipUseDay ? "1" : "0") + "/" + model.txtVipUseDay + "/" + model.VipUseDayMs;
                    Repository.Update<mess_t_sys_system>(vip_usday1);
                }
                IQueryable<mess_t_sys_system> query_scvip_sale = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_sale_single"));
                mess_t_sys_system vip_sale_single = query_scvip_sale.FirstOrDefault();
                if (vip_sale_single == null)
                {
                    vip_sale_single = new mess_t_sys_system();
                    vip_sale_single.sys_var_id = "vip_sale_single";
                    vip_sale_single.sys_var_name = "vip_sale_single";
                    // Only a "1"/"0" flag is stored, with no text field.
                    vip_sale_single.sys_var_value = model.cbxVipSale ? "1" : "0";
                    Repository.Add<mess_t_sys_system>(vip_sale_single);
                }
                else
                {
                    vip_sale_single.sys_var_value = model.cbxVipSale ? "1" : "0";
                    Repository.Update<mess_t_sys_system>(vip_sale_single);
                }
                #endregion

                #region 进店短信配置
                //webapi接口配置信息
                IQueryable<t_sys_system> query_net_user = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_user"));
                t_sys_system t_sys_net_user = query_net_user.FirstOrDefault();
                if (t_sys_net_user == null)
                {
                    t_sys_net_user = new t_sys_system();
                    t_sys_net_user.sys_var_id = "link_net_user";
                    t_sys_net_user.sys_var_name = "link_net_user";
                    // link_net_user is saved before the face-recognition gate below, so it is
                    // written whether or not that feature is on.
                    t_sys_net_user.sys_var_value = model.link_net_user;
                    t_sys_net_user.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_sys_net_user);

                }
                else
                {
                    t_sys_net_user.sys_var_value = model.link_net_user;
                    Repository.Update<t_sys_system>(t_sys_net_user);

                }

                IQueryable<t_sys_system> query_isUseFace = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("is_UseFace"));
                t_sys_system t_sys_isUseFace = query_isUseFace.FirstOrDefault();
                // The four in-store settings below are written only when is_UseFace exists and
                // equals "1". Otherwise the stored values stay as they were.
                if (t_sys_isUseFace != null && t_sys_isUseFace.sys_var_value == "1")//如果是使用面孔识别方案
                {
                    #region 进店短信配置
                    IQueryable<mess_t_sys_system> query_vip_comein = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_comein"));
                    mess_t_sys_system vip_comein = query_vip_comein.FirstOrDefault();
                    if (vip_comein == null)
                    {
                        vip_comein = new mess_t_sys_system();
                        vip_comein.sys_var_id = "vip_comein";
                        vip_comein.sys_var_name = "vip_comein";
                        // vip_comein holds the in-store switch and its text. When the gate is
                        // closed, these model fields are ignored, not cleared.
                        vip_comein.sys_var_value = (model.cbxStoreSendVipMsg ? "1" : "0") + "/" + model.StoreSendVipMsg;
                        Repository.Add<mess_t_sys_system>(vip_comein);
                    }
                    else
                    {
                        vip_comein.sys_var_value = (model.cbxStoreSendVipMsg ? "1" : "0") + "/" + model.StoreSendVipMsg;
                        Repository.Update<mess_t_sys_system>(vip_comein);
                    }
                    #endregion


                    #region 会员优惠提醒
                    IQueryable<mess_t_sys_system> query_vip_discounts = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_discounts"));
                    mess_t_sys_system vip_discounts = query_vip_discounts.FirstOrDefault();
                    if (vip_discounts == null)
                    {
                        vip_discounts = new mess_t_sys_system();
                        vip_discounts.sys_var_id = "vip_discounts";
                        vip_discounts.sys_var_name = "vip_discounts";
                        // vip_discounts stores only the flag, with no message field.
                        vip_discounts.sys_var_value = model.cbxStoreSendVipProMsg ? "1" : "0";
                        Repository.Add<mess_t_sys_system>(vip_discounts);
                    }
                    else
                    {
                        vip_discounts.sys_var_value = model.cbxStoreSendVipProMsg ? "1" : "0";
                        Repository.Update<mess_t_sys_system>(vip_discounts);
                    }
                    #endregion
                    #region 会员常来提醒导购
                    IQueryable<mess_t_sys_system> query_vipcome_man = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipcome_man"));
                    mess_t_sys_system vipcome_man = query_vipcome_man.FirstOrDefault();
                    if (vipcome_man == null)
                    {
                        vipcome_man = new mess_t_sys_system();
                        vipcome_man.sys_var_id = "vipcome_man";
                        vipcome_man.sys_var_name = "vipcome_man";
                        // vipcome_man stores the salesperson-alert switch and its text in two
                        // fields.
                        vipcome_man.sys_var_value = (model.cbxStoreSendSaleManMsg ? "1" : "0") + "/" + model.StoreSendSaleManMsg;
                        Repository.Add<mess_t_sys_system>(vipcome_man);
                    }
                    else
                    {
                        vipcome_man.sys_var_value = (model.cbxStoreSendSaleManMsg ? "1" : "0") + "/" + model.StoreSendSaleManMsg;
                        Repository.Update<mess_t_sys_system>(vipcome_man);
                    }


                    #endregion
                    #region 会员常来商家提示自己
                    IQueryable<mess_t_sys_system> query_vipoften_man = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipoften_man"));
                    mess_t_sys_system vipoften_man = query_vipoften_man.FirstOrDefault();
                    if (vipoften_man == null)
                    {
                        vipoften_man = new mess_t_sys_system();
                        vipoften_man.sys_var_id = "vipoften_man";
                        vipoften_man.sys_var_name = "vipoften_man";
                        // vipoften_man stores only the flag, like vip_discounts.
                        vipoften_man.sys_var_value = model.cbxStoreSendVip ? "1" : "0";
                        Repository.Add<mess_t_sys_system>(vipoften_man);
                    }
                    else
                    {
                        vipoften_man.sys_var_value = model.cbxStoreSendVip ? "1" : "0";
                        Repository.Update<mess_t_sys_system>(vipoften_man);
                    }


                    #endregion
                }
                IQueryable<t_sys_system> query_vafunc_19 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("vafunc_19"));
                t_sys_system t_sys_vafunc_19 = query_vafunc_19.FirstOrDefault();
                // Only the presence of a vafunc_19 row is checked, not its value.
                if (t_sys_vafunc_19 != null)
                {
                    #region 会员-消费商品短信通知
                    IQueryable<mess_t_sys_system> query_vip_iteminstructions = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_iteminstructions"));
                    mess_t_sys_system vip_iteminstructions = query_vip_iteminstructions.FirstOrDefault();
                    if (vip_iteminstructions == null)
                    {
                        vip_iteminstructions = new mess_t_sys_system();
                        vip_iteminstructions.sys_var_id = "vip_iteminstructions";
                        vip_iteminstructions.sys_var_name = "vip_iteminstructions";
                        // vip_iteminstructions and marking_send in this block are written only
                        // when a vafunc_19 row exists in t_sys_system. Without that row, the model
                        // values are ignored and the stored rows keep their earlier values.
                        vip_iteminstructions.sys_var_value = (model.cbxVipItemInstructions ? "1" : "0") + "/" + model.VipItemInstructionsMs;
                        Repository.Add<mess_t_sys_system>(vip_iteminstructions);
                    }
                    else
                    {
                        vip_iteminstructions.sys_var_value = (model.cbxVipItemInstructions ? "1" : "0") + "/" + model.VipItemInstructionsMs;
                        Repository.Update<mess_t_sys_system>(vip_iteminstructions);
                    }
                    #endregion
                    #region 会员-消费商品马上祝福提示
                    IQueryable<mess_t_sys_system> query_marking_send = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("marking_send"));
                    mess_t_sys_system marking_send = query_marking_send.FirstOrDefault();
                    if (marking_send == null)
                    {
                        marking_send = new mess_t_sys_system();
                        marking_send.sys_var_id = "marking_send";
                        marking_send.sys_var_name = "marking_send";
                        // This is the mess_t_sys_system row for marking_send, holding switch and
                        // text in two fields. The t_sys_system row with the same key is handled
                        // separately below.
                        marking_send.sys_var_value = (model.cbxMarkingSend ? "1" : "0") + "/" + model.MarkingSendMs;
                        Repository.Add<mess_t_sys_system>(marking_send);
                    }
                    else
                    {
                        marking_send.sys_var_value = (model.cbxMarkingSend ? "1" : "0") + "/" + model.MarkingSendMs;
                        Repository.Update<mess_t_sys_system>(marking_send);
                    }
                    #endregion
                }
                // This looks up marking_send in t_sys_system, separate from the mess_t_sys_system
                // row of the same key above. When the row exists it is always set to "1", whatever
                // cbxMarkingSend is.
                IQueryable<t_sys_system> query_vafunc_20 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("marking_send"));
                t_sys_system t_sys_vafunc_20 = query_vafunc_20.FirstOrDefault();
                if (t_sys_vafunc_20 != null)
                {
                    t_sys_vafunc_20.sys_var_value = "1";
                    Repository.Update<t_sys_system>(t_sys_vafunc_20);
                }
                #endregion

                // Commits all the adds and updates queued above in one call.
                Repository.Save();
                // Reached only when Save returned without throwing. tag is never changed on this
                // path, so true is returned.
                return tag;
            }
            catch (Exception ex)
            {

                // The exception message goes back through messing. The method never throws to its
                // caller.
                tag = false;
                messing = ex.Message;
                return tag;
            }
        }
        //保存自动短信配置修改为app接口执行
        public bool SaveAutoMessSetting(AutoMessSettingDTO model, out string messing)
        {
            // Same upsert pattern as SaveAutoMessSettingOld, with the key list differing. This
            // method adds vipbabybirthday and the marketing and time keys, and it never writes
            // stored_expire_warn, so that row keeps its earlier value.
            bool tag = true;
            messing = "";
            try
            {
                #region 短信发送方式
                IQueryable<t_sys_system> querysend_type = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("send_type"));
                // Each lookup is a separate query, because FirstOrDefault runs the IQueryable
                // immediately. A full save therefore reads once per key before the final Save.
                t_sys_system sendtype = querysend_type.FirstOrDefault();
                if (sendtype == null)
                {
                    sendtype = new t_sys_system();
                    sendtype.sys_var_id = "send_type";
                    sendtype.sys_var_name = "send_type";
                    sendtype.sys_var_value = model.send_type;
                    sendtype.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(sendtype);

                }
                else
                {
                    sendtype.sys_var_value = model.send_type;

                    Repository.Update<t_sys_system>(sendtype);

                }
                #endregion

                #region 仅指通过微信公众号推送信息

                IQueryable<t_sys_system> query_onlySendWx = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("onlySendWx"));
                t_sys_system t_onlySendWx = query_onlySendWx.FirstOrDefault();
                if (t_onlySendWx == null)
                {
                    t_onlySendWx = new t_sys_system();
                    t_onlySendWx.sys_var_id = "onlySendWx";
                    t_onlySendWx.sys_var_name = "onlySendWx";
                    t_onlySendWx.sys_var_value = model.onlySendWx;
                    t_onlySendWx.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_onlySendWx);

                }
                else
                {
                    t_onlySendWx.sys_var_value = model.onlySendWx;

                    Repository.Update<t_sys_system>(t_onlySendWx);

                }

                #endregion

                IQueryable<mess_t_sys_system> query = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("auto_time"));
                mess_t_sys_system mess_sendtime = query.FirstOrDefault();
                if (mess_sendtime == null)
                {
                    mess_sendtime = new mess_t_sys_system();
                    mess_sendtime.sys_var_id = "auto_time";
                    mess_sendtime.sys_var_name = "auto_time";
                    // auto_time is copied without parsing, in the same way as in the older saver.
                    mess_sendtime.sys_var_value = model.auto_time;

                    Repository.Add<mess_t_sys_system>(mess_sendtime);
                }
                else
                {
                    mess_sendtime.sys_var_value = model.auto_time;

                    Repository.Update<mess_t_sys_system>(mess_sendtime);
                }
                #region 导购向会员发送短信的时间段
                IQueryable<mess_t_sys_system> query1 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("saleSMS_sendTitem"));
                mess_t_sys_system mess_saleSMS_sendTitem = query1.FirstOrDefault();
                if (mess_saleSMS_sendTitem == null)
                {
                    mess_saleSMS_sendTitem = new mess_t_sys_system();
                    mess_saleSMS_sendTitem.sys_var_id = "saleSMS_sendTitem";
                    mess_saleSMS_sendTitem.sys_var_name = "saleSMS_sendTitem";
                    // The time text is embedded in the format string. "22:00" gives today's date
                    // plus 22:00, and format letters in the text would be expanded.
                    mess_saleSMS_sendTitem.sys_var_value = DateTime.Now.ToString("yyyy-MM-dd " + model.saleSMS_sendbgTitem) + "/" + DateTime.Now.ToString("yyyy-MM-dd " + model.saleSMS_sendedTitem);
                    Repository.Add<mess_t_sys_system>(mess_saleSMS_sendTitem);
                }
                else
                {
                    // Keeps the originally stored date and replaces only the two times. An
                    // unparsable stored value throws and aborts the whole save.
                    string mydate = Convert.ToDateTime(mess_saleSMS_sendTitem.sys_var_value.Split('/')[0]).ToString("yyyy-MM-dd ");
                    // The begin time comes from the model unchanged and follows mydate's trailing
                    // space. For a stored date D, "09:30" gives "D 09:30" as the first half.
                    mess_saleSMS_sendTitem.sys_var_value = mydate + model.saleSMS_sendbgTitem;
                    mess_saleSMS_sendTitem.sys_var_value = mess_saleSMS_sendTitem.sys_var_value + "/" + mydate + model.saleSMS_sendedTitem;
                    Repository.Update<mess_t_sys_system>(mess_saleSMS_sendTitem);
                }
                #endregion 
                #region 自动清理过期储值卡
                IQueryable<mess_t_sys_system> query2 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("clearmsg_save"));
                mess_t_sys_system mess_clearmsg_save = query2.FirstOrDefault();
                if (mess_clearmsg_save == null)
                {
                    mess_clearmsg_save = new mess_t_sys_system();
                    mess_clearmsg_save.sys_var_id = "clearmsg_save";
                    mess_clearmsg_save.sys_var_name = "clearmsg_save";
                    mess_clearmsg_save.sys_var_value = (model.clearmsg_save ? "1" : "0") + "/" + model.daymsg;
                    Repository.Add<mess_t_sys_system>(mess_clearmsg_save);
                }
                else
                {
                    mess_clearmsg_save.sys_var_value = (model.clearmsg_save ? "1" : "0") + "/" + model.daymsg;
                    Repository.Update<mess_t_sys_system>(mess_clearmsg_save);
                }
                #endregion
                #region 会员生日自动保存
                IQueryable<mess_t_sys_system> query3 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipbirthday_save"));
                mess_t_sys_system t_sys_vipbirthday_save = query3.FirstOrDefault();
                if (t_sys_vipbirthday_save == null)
                {
                    t_sys_vipbirthday_save = new mess_t_sys_system();
                    t_sys_vipbirthday_save.sys_var_id = "vipbirthday_save";
                    t_sys_vipbirthday_save.sys_var_name = "vipbirthday_save";
                    // vipbirthday_save is the same "flag/days" pair as in the older saver. For
                    // example, enabled with 15 gives "1/15".
                    t_sys_vipbirthday_save.sys_var_value = (model.cbvipbirthday_save ? "1" : "0") + "/" + model.dayvipbirthday_save;
                    Repository.Add<mess_t_sys_system>(t_sys_vipbirthday_save);
                }
                else
                {
                    t_sys_vipbirthday_save.sys_var_value = (model.cbvipbirthday_save ? "1" : "0") + "/" + model.dayvipbirthday_save;
                    Repository.Update<mess_t_sys_system>(t_sys_vipbirthday_save);
                }
                #endregion
                #region 短信供应商
                IQueryable<t_sys_system> query_i = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("mess_supplier"));
                t_sys_system mess_supplier = query_i.FirstOrDefault();
                if (mess_supplier == null)
                {
                    mess_supplier = new t_sys_system();
                    mess_supplier.sys_var_id = "mess_supplier";
                    mess_supplier.sys_var_name = "mess_supplier";
                    mess_supplier.sys_var_value = model.mess_supplier;
                    mess_supplier.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(mess_supplier);

                }
                else
                {
                    mess_supplier.sys_var_value = model.mess_supplier;

                    Repository.Update<t_sys_system>(mess_supplier);

                }
                #endregion

                #region 短信接口参数

                //网址
                IQueryable<t_sys_system> query_ref = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_ref"));
                t_sys_system t_sys_ref = query_ref.FirstOrDefault();
                if (t_sys_ref == null)
                {
                    t_sys_ref = new t_sys_system();
                    t_sys_ref.sys_var_id = "link_net_ref";
                    t_sys_ref.sys_var_name = "link_net_ref";
                    // The link_net_* values are overwritten on every call, including with empty
                    // strings, just as the older saver does.
                    t_sys_ref.sys_var_value = model.link_net_ref;
                    t_sys_ref.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_sys_ref);

                }
                else
                {
                    t_sys_ref.sys_var_value = model.link_net_ref;

                    Repository.Update<t_sys_system>(t_sys_ref);

                }
                //账号
                IQueryable<t_sys_system> query_id = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_id"));
                t_sys_system t_sys_id = query_id.FirstOrDefault();
                if (t_sys_id == null)
                {
                    t_sys_id = new t_sys_system();
                    t_sys_id.sys_var_id = "link_net_id";
                    t_sys_id.sys_var_name = "link_net_id";
                    t_sys_id.sys_var_value = model.link_net_id;
                    t_sys_id.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_sys_id);

                }
                else
                {
                    t_sys_id.sys_var_value = model.link_net_id;

                    Repository.Update<t_sys_system>(t_sys_id);

                }
                ////口令
                IQueryable<t_sys_system> query_pass = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_pass"));
                t_sys_system t_sys_pass = query_pass.FirstOrDefault();
                if (t_sys_pass == null)
                {
                    t_sys_pass = new t_sys_system();
                    t_sys_pass.sys_var_id = "link_net_pass";
                    t_sys_pass.sys_var_name = "link_net_pass";
                    t_sys_pass.sys_var_value = model.link_net_pass;
                    t_sys_pass.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_sys_pass);

                }
                else
                {
                    t_sys_pass.sys_var_value = model.link_net_pass;

                    Repository.Update<t_sys_system>(t_sys_pass);

                }
                ////短信签名
                IQueryable<t_sys_system> query_messname = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_messname"));
                t_sys_system t_sys_messname = query_messname.FirstOrDefault();
                if (t_sys_messname == null)
                {
                    t_sys_messname = new t_sys_system();
                    t_sys_messname.sys_var_id = "link_net_messname";
                    t_sys_messname.sys_var_name = "link_net_messname";
                    t_sys_messname.sys_var_value = model.link_net_messname;
                    t_sys_messname.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_sys_messname);

                }
                else
                {
                    t_sys_messname.sys_var_value = model.link_net_messname;

                    Repository.Update<t_sys_system>(t_sys_messname);

                }

                #endregion

                #region 消费自动发送短信、积分自动奖励、储值赠送、会员积分卡自动升级、卡余额自动提示余额
                //消费自动发送短信
                IQueryable<mess_t_sys_system> query_consumer_auto = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("consumer_auto"));
                mess_t_sys_system t_sys_consumer_auto = query_consumer_auto.FirstOrDefault();
                if (t_sys_consumer_auto == null)
                {
                    t_sys_consumer_auto = new mess_t_sys_system();
                    t_sys_consumer_auto.sys_var_id = "consumer_auto";
                    t_sys_consumer_auto.sys_var_name = "consumer_auto";
                    // Threshold and text take positions two and three. A text that itself contains
                    // '/' can be recovered only by rejoining everything after the second
                    // separator.
                    t_sys_consumer_auto.sys_var_value = (model.ckVipPay ? "1" : "0") + "/" + model.txtVipPay + "/" + model.VipPayMs;
                    Repository.Add<mess_t_sys_system>(t_sys_consumer_auto);

                }
                else
                {
                    t_sys_consumer_auto.sys_var_value = (model.ckVipPay ? "1" : "0") + "/" + model.txtVipPay + "/" + model.VipPayMs;

                    Repository.Update<mess_t_sys_system>(t_sys_consumer_auto);

                }
                IQueryable<mess_t_sys_system> query_savecard_pay = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("savecard_pay"));
                mess_t_sys_system t_sys_savecard_pay = query_savecard_pay.FirstOrDefault();
                if (t_sys_savecard_pay == null)
                {
                    t_sys_savecard_pay = new mess_t_sys_system();
                    t_sys_savecard_pay.sys_var_id = "savecard_pay";
                    t_sys_savecard_pay.sys_var_name = "savecard_pay";
                    // savecard_pay keeps the two-field layout, so a row written by either saver
                    // has the same shape.
                    t_sys_savecard_pay.sys_var_value = (model.ckStoredcm ? "1" : "0") + "/" + model.StoredcmMs;
                    Repository.Add<mess_t_sys_system>(t_sys_savecard_pay);
                }
                else
                {
                    t_sys_savecard_pay.sys_var_value = (model.ckStoredcm ? "1" : "0") + "/" + model.StoredcmMs;
                    Repository.Update<mess_t_sys_system>(t_sys_savecard_pay);
                }
                IQueryable<mess_t_sys_system> query_vip_giv3 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_giv3"));
                mess_t_sys_system t_sys_vip_giv3 = query_vip_giv3.FirstOrDefault();
                if (t_sys_vip_giv3 == null)
                {
                    t_sys_vip_giv3 = new mess_t_sys_system();
                    t_sys_vip_giv3.sys_var_id = "vip_giv3";
                    t_sys_vip_giv3.sys_var_name = "vip_giv3";
                    t_sys_vip_giv3.sys_var_value = (model.ckGiftExchange ? "1" : "0") + "/" + model.GiftExchangeMs;
                    Repository.Add<mess_t_sys_system>(t_sys_vip_giv3);
                }
                else
                {
                    t_sys_vip_giv3.sys_var_value = (model.ckGiftExchange ? "1" : "0") + "/" + model.GiftExchangeMs;
                    Repository.Update<mess_t_sys_system>(t_sys_vip_giv3);
                }
                //退货
                IQueryable<mess_t_sys_system> query_th_save = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("th_save"));
                mess_t_sys_system t_sys_th_save = query_th_save.FirstOrDefault();
                if (t_sys_th_save == null)
                {
                    t_sys_th_save = new mess_t_sys_system();
                    t_sys_th_save.sys_var_id = "th_save";
                    t_sys_th_save.sys_var_name = "th_save";
                    t_sys_th_save.sys_var_value = (model.ckRenturnGoods ? "1" : "0") + "/" + model.RenturnGoodsMs;
                    Repository.Add<mess_t_sys_system>(t_sys_th_save);
                }
                else
                {
                    t_sys_th_save.sys_var_value = (model.ckRenturnGoods ? "1" : "0") + "/" + model.RenturnGoodsMs;
                    Repository.Update<mess_t_sys_system>(t_sys_th_save);
                }
                IQueryable<mess_t_sys_system> query_vip = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip"));
                mess_t_sys_system t_sys_vip = query_vip.FirstOrDefault();
                if (t_sys_vip == null)
                {
                    t_sys_vip = new mess_t_sys_system();
                    t_sys_vip.sys_var_id = "vip";
                    t_sys_vip.sys_var_name = "vip";
                    // The vip row is rebuilt from the three birthday inputs on each save, and any
                    // stored text is replaced even when BirthdayMs is empty.
                    t_sys_vip.sys_var_value = (model.ckBirthday ? "1" : "0") + "/" + model.txtBirthday + "/" + model.BirthdayMs;
                    Repository.Add<mess_t_sys_system>(t_sys_vip);
                }
                else
                {
                    t_sys_vip.sys_var_value = (model.ckBirthday ? "1" : "0") + "/" + model.txtBirthday + "/" + model.BirthdayMs;
                    Repository.Update<mess_t_sys_system>(t_sys_vip);
                }
                IQueryable<mess_t_sys_system> query_remainderIntegral = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("remainderIntegral"));
                mess_t_sys_system t_sys_remainderIntegral = query_remainderIntegral.FirstOrDefault();
                if (t_sys_remainderIntegral == null)
                {
                    t_sys_remainderIntegral = new mess_t_sys_system();
                    t_sys_remainderIntegral.sys_var_id = "remainderIntegral";
                    t_sys_remainderIntegral.sys_var_name = "remainderIntegral";
                    t_sys_remainderIntegral.sys_var_value = (model.ckSurplusIntegral ? "1" : "0") + "/" + model.txtSurplusIntegral + "/" + model.SurplusIntegralMs;
                    Repository.Add<mess_t_sys_system>(t_sys_remainderIntegral);
                }
                else
                {
                    t_sys_remainderIntegral.sys_var_value = (model.ckSurplusIntegral ? "1" : "0") + "/" + model.txtSurplusIntegral + "/" + model.SurplusIntegralMs;
                    Repository.Update<mess_t_sys_system>(t_sys_remainderIntegral);
                }
                //线上累计积分达标短信
                IQueryable<mess_t_sys_system> query_acc_num = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("acc_num"));
                mess_t_sys_system t_sys_acc_num = query_acc_num.FirstOrDefault();
                if (t_sys_acc_num == null)
                {
                    t_sys_acc_num = new mess_t_sys_system();
                    t_sys_acc_num.sys_var_id = "acc_num";
                    t_sys_acc_num.sys_var_name = "acc_num";
                    t_sys_acc_num.sys_var_value = (model.ckCumulativeIntegral ? "1" : "0") + "/" + model.txtCumulativeIntegral + "/" + model.CumulativeIntegralMs;
                    Repository.Add<mess_t_sys_system>(t_sys_acc_num);
                }
                else
                {
                    t_sys_acc_num.sys_var_value = (model.ckCumulativeIntegral ? "1" : "0") + "/" + model.txtCumulativeIntegral + "/" + model.CumulativeIntegralMs;
                    Repository.Update<mess_t_sys_system>(t_sys_acc_num);
                }
                //充值自动发送短信
                IQueryable<mess_t_sys_system> query_card_save = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("card_save"));
                mess_t_sys_system t_sys_card_save = query_card_save.FirstOrDefault();
                if (t_sys_card_save == null)
                {
                    t_sys_card_save = new mess_t_sys_system();
                    t_sys_card_save.sys_var_id = "card_save";
                    t_sys_card_save.sys_var_name = "card_save";
                    // card_save is built from ckRecharge and RechargeMS in two fields. With the
                    // switch off and no text, the value is "0/".
                    t_sys_card_save.sys_var_value = (model.ckRecharge ? "1" : "0") + "/" + model.RechargeMS;
                    Repository.Add<mess_t_sys_system>(t_sys_card_save);
                }
                else
                {
                    t_sys_card_save.sys_var_value = (model.ckRecharge ? "1" : "0") + "/" + model.RechargeMS;
                    Repository.Update<mess_t_sys_system>(t_sys_card_save);
                }
                //自动预警礼券过期
                IQueryable<mess_t_sys_system> query_gift_overdate = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_overdate"));
                mess_t_sys_system t_sys_gift_overdate = query_gift_overdate.FirstOrDefault();
                if (t_sys_gift_overdate == null)
                {
                    t_sys_gift_overdate = new mess_t_sys_system();
                    t_sys_gift_overdate.sys_var_id = "gift_overdate";
                    t_sys_gift_overdate.sys_var_name = "gift_overdate";
                    t_sys_gift_overdate.sys_var_value = (model.ckVoucherDay ? "1" : "0") + "/" + model.txtVoucherDay + "/" + model.VoucherDayMs;
                    Repository.Add<mess_t_sys_system>(t_sys_gift_overdate);
                }
                else
                {
                    t_sys_gift_overdate.sys_var_value = (model.ckVoucherDay ? "1" : "0") + "/" + model.txtVoucherDay + "/" + model.VoucherDayMs;
                    Repository.Update<mess_t_sys_system>(t_sys_gift_overdate);
                }
                //赠送新建会员积分卡短信
                IQueryable<mess_t_sys_system> query_vip_new = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_new"));
                mess_t_sys_system t_sys_vip_new = query_vip_new.FirstOrDefault();
                if (t_sys_vip_new == null)
                {
                    t_sys_vip_new = new mess_t_sys_system();
                    t_sys_vip_new.sys_var_id = "vip_new";
                    t_sys_vip_new.sys_var_name = "vip_new";
                    t_sys_vip_new.sys_var_value = (model.ckNewEstablish ? "1" : "0") + "/" + model.NewEstablishMs;

                    Repository.Add<mess_t_sys_system>(t_sys_vip_new);
                }
                else
                {
                    t_sys_vip_new.sys_var_value = (model.ckNewEstablish ? "1" : "0") + "/" + model.NewEstablishMs;

                    Repository.Update<mess_t_sys_system>(t_sys_vip_new);
                }
                //赠送礼券短信
                IQueryable<mess_t_sys_system> query_gift_grant = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_grant"));
                mess_t_sys_system t_sys_gift_grant = query_gift_grant.FirstOrDefault();
                if (t_sys_gift_grant == null)
                {
                    t_sys_gift_grant = new mess_t_sys_system();
                    t_sys_gift_grant.sys_var_id = "gift_grant";
                    t_sys_gift_grant.sys_var_name = "gift_grant";
                    t_sys_gift_grant.sys_var_value = (model.ckCoupon ? "1" : "0") + "/" + model.CouponMs;

                    Repository.Add<mess_t_sys_system>(t_sys_gift_grant);
                }
                else
                {
                    t_sys_gift_grant.sys_var_value = (model.ckCoupon ? "1" : "0") + "/" + model.CouponMs;

                    Repository.Update<mess_t_sys_system>(t_sys_gift_grant);
                }
                //返利兑换时发送短信
                IQueryable<mess_t_sys_system> query_fanli_save = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("fanli_save"));
                mess_t_sys_system t_sys_fanli_save = query_fanli_save.FirstOrDefault();
                if (t_sys_fanli_save == null)
                {
                    t_sys_fanli_save = new mess_t_sys_system();
                    t_sys_fanli_save.sys_var_id = "fanli_save";
                    t_sys_fanli_save.sys_var_name = "fanli_save";
                    t_sys_fanli_save.sys_var_value = (model.ckRevaluationRebate ? "1" : "0") + "/" + model.RevaluationRebateMs;
                    Repository.Add<mess_t_sys_system>(t_sys_fanli_save);
                }
                else
                {
                    t_sys_fanli_save.sys_var_value = (model.ckRevaluationRebate ? "1" : "0") + "/" + model.RevaluationRebateMs;
                    Repository.Update<mess_t_sys_system>(t_sys_fanli_save);
                }

                // Stored as "flag/days/text" under the key vipbabybirthday.
                IQueryable<mess_t_sys_system> query_vipbabybirthday = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipbabybirthday"));
                mess_t_sys_system t_sys_vipbabybirthday = query_vipbabybirthday.FirstOrDefault();
                if (t_sys_vipbabybirthday == null)
                {
                    t_sys_vipbabybirthday = new mess_t_sys_system();
                    t_sys_vipbabybirthday.sys_var_id = "vipbabybirthday";
                    t_sys_vipbabybirthday.sys_var_name = "vipbabybirthday";
                    // The switch maps to "1" or "0". For example, enabled with 5 days gives a
                    // value starting "1/5/", and BabyBirthdayMs follows.
                    t_sys_vipbabybirthday.sys_var_value = (model.ckBabyBirthday ? "1" : "0") + "/" + model.txtBabyBirthday + "/" + model.BabyBirthdayMs;
                    Repository.Add<mess_t_sys_system>(t_sys_vipbabybirthday);
                }
                else
                {
                    t_sys_vipbabybirthday.sys_var_value = (model.ckBabyBirthday ? "1" : "0") + "/" + model.txtBabyBirthday + "/" + model.BabyBirthdayMs;
                    Repository.Update<mess_t_sys_system>(t_sys_vipbabybirthday);
                }
                //会员积分卡升级时发送短信
                IQueryable<mess_t_sys_system> query_vip_grade = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_grade"));
                mess_t_sys_system t_sys_vip_grade = query_vip_grade.FirstOrDefault();
                if (t_sys_vip_grade == null)
                {
                    t_sys_vip_grade = new mess_t_sys_system();
                    t_sys_vip_grade.sys_var_id = "vip_grade";
                    t_sys_vip_grade.sys_var_name = "vip_grade";
                    t_sys_vip_grade.sys_var_value = (model.ckUpgrade ? "1" : "0") + "/" + model.UpgradeMs;

                    Repository.Add<mess_t_sys_system>(t_sys_vip_grade);
                }
                else
                {
                    // vip_grade keeps the two-field layout. In this method the sequence goes
                    // straight on to card_little.
                    t_sys_vip_grade.sys_var_value = (model.ckUpgrade ? "1" : "0") + "/" + model.UpgradeMs;

                    Repository.Update<mess_t_sys_system>(t_sys_vip_grade);
                }
                //卡余额小于时发送短信
                IQueryable<mess_t_sys_system> query_card_little = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("card_little"));
                mess_t_sys_system t_sys_card_little = query_card_little.FirstOrDefault();
                if (t_sys_card_little == null)
                {
                    t_sys_card_little = new mess_t_sys_system();
                    t_sys_card_little.sys_var_id = "card_little";
                    t_sys_card_little.sys_var_name = "card_little";
                    t_sys_card_little.sys_var_value = (model.ckCardLowerAmount ? "1" : "0") + "/" + model.txtCardLowerAmount + "/" + model.CardLowerAmountMs;
                    Repository.Add<mess_t_sys_system>(t_sys_card_little);
                }
                else
                {
                    t_sys_card_little.sys_var_value = (model.ckCardLowerAmount ? "1" : "0") + "/" + model.txtCardLowerAmount + "/" + model.CardLowerAmountMs;
                    Repository.Update<mess_t_sys_system>(t_sys_card_little);
                }
                //导购每日总结
                IQueryable<mess_t_sys_system> query_daysum = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("daysum"));
                mess_t_sys_system daysum1 = query_daysum.FirstOrDefault();
                if (daysum1 == null)
                {
                    daysum1 = new mess_t_sys_system();
                    daysum1.sys_var_id = "daysum";
                    daysum1.sys_var_name = "daysum";
                    // The field order matches the older saver exactly, so a daysum row written by
                    // either method has the same five positions.
                    daysum1.sys_var_value = (model.cbxeveryday ? "1" : "0") + "/" + model.txtdtpTime + "/" + model.txtMoblie +
                        "/" + (model.ckbDesFlag ? "1" : "0") + "/" + (model.IsSendDetailMessageToDecisionMaker ? "1" : "0");
                    Repository.Add<mess_t_sys_system>(daysum1);
                }
                else
                {
                    daysum1.sys_var_value = (model.cbxeveryday ? "1" : "0") + "/" + model.txtdtpTime + "/" + model.txtMoblie +
                      "/" + (model.ckbDesFlag ? "1" : "0") + "/" + (model.IsSendDetailMessageToDecisionMaker ? "1" : "0");
                    Repository.Update<mess_t_sys_system>(daysum1);
                }
                #endregion

                #region 会员消费行为配置
                IQueryable<mess_t_sys_system> query_vip_useday = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_useday"));
                mess_t_sys_system vip_usday1 = query_vip_useday.FirstOrDefault();
                if (vip_usday1 == null)
                {
                    vip_usday1 = new mess_t_sys_system();
                    vip_usday1.sys_var_id = "vip_useday";
                    vip_usday1.sys_var_name = "vip_useday";
                    vip_usday1.sys_var_value = (model.cbxVipUseDay ? "1" : "0") + "/" + model.txtVipUseDay + "/" + model.VipUseDayMs;
                    Repository.Add<mess_t_sys_system>(vip_usday1);
                }
                else
                {
                    vip_usday1.sys_var_value = (model.cbxVipUseDay ? "1" : "0") + "/" + model.txtVipUseDay + "/" + model.VipUseDayMs;
                    Repository.Update<mess_t_sys_system>(vip_usday1);
                }
                IQueryable<mess_t_sys_system> query_scvip_sale = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_sale_single"));
                mess_t_sys_system vip_sale_single = query_scvip_sale.FirstOrDefault();
                if (vip_sale_single == null)
                {
                    vip_sale_single = new mess_t_sys_system();
                    vip_sale_single.sys_var_id = "vip_sale_single";
                    vip_sale_single.sys_var_name = "vip_sale_single";
                    // vip_sale_single stays a bare flag in this method as well.
                    vip_sale_single.sys_var_value = model.cbxVipSale ? "1" : "0";
                    Repository.Add<mess_t_sys_system>(vip_sale_single);
                }
                else
                {
                    vip_sale_single.sys_var_value = model.cbxVipSale ? "1" : "0";
                    Repository.Update<mess_t_sys_system>(vip_sale_single);
                }
                #endregion

                #region 进店短信配置
                //webapi接口配置信息
                IQueryable<t_sys_system> query_net_user = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_user"));
                t_sys_system t_sys_net_user = query_net_user.FirstOrDefault();
                if (t_sys_net_user == null)
                {
                    t_sys_net_user = new t_sys_system();
                    t_sys_net_user.sys_var_id = "link_net_user";
                    t_sys_net_user.sys_var_name = "link_net_user";
                    // As in the older saver, link_net_user is written unconditionally, ahead of
                    // the face-recognition check.
                    t_sys_net_user.sys_var_value = model.link_net_user;
                    t_sys_net_user.sys_ver_flag = "1";
                    Repository.Add<t_sys_system>(t_sys_net_user);

                }
                else
                {
                    t_sys_net_user.sys_var_value = model.link_net_user;
                    Repository.Update<t_sys_system>(t_sys_net_user);

                }

                IQueryable<t_sys_system> query_isUseFace = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("is_UseFace"));
                t_sys_system t_sys_isUseFace = query_isUseFace.FirstOrDefault();
                // The in-store settings are saved only when face recognition is switched on ("1").
                if (t_sys_isUseFace != null && t_sys_isUseFace.sys_var_value == "1")//如果是使用面孔识别方案
                {
                    #region 进店短信配置
                    IQueryable<mess_t_sys_system> query_vip_comein = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_comein"));
                    mess_t_sys_system vip_comein = query_vip_comein.FirstOrDefault();
                    if (vip_comein == null)
                    {
                        vip_comein = new mess_t_sys_system();
                        vip_comein.sys_var_id = "vip_comein";
                        vip_comein.sys_var_name = "vip_comein";
                        // When is_UseFace is missing or holds anything but "1", this whole block
                        // is skipped and the four in-store rows are left as stored.
                        vip_comein.sys_var_value = (model.cbxStoreSendVipMsg ? "1" : "0") + "/" + model.StoreSendVipMsg;
                        Repository.Add<mess_t_sys_system>(vip_comein);
                    }
                    else
                    {
                        vip_comein.sys_var_value = (model.cbxStoreSendVipMsg ? "1" : "0") + "/" + model.StoreSendVipMsg;
                        Repository.Update<mess_t_sys_system>(vip_comein);
                    }
                    #endregion


                    #region 会员优惠提醒
                    IQueryable<mess_t_sys_system> query_vip_discounts = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_discounts"));
                    mess_t_sys_system vip_discounts = query_vip_discounts.FirstOrDefault();
                    if (vip_discounts == null)
                    {
                        vip_discounts = new mess_t_sys_system();
                        vip_discounts.sys_var_id = "vip_discounts";
                        vip_discounts.sys_var_name = "vip_discounts";
                        vip_discounts.sys_var_value = model.cbxStoreSendVipProMsg ? "1" : "0";
                        Repository.Add<mess_t_sys_system>(vip_discounts);
                    }
                    else
                    {
                        vip_discounts.sys_var_value = model.cbxStoreSendVipProMsg ? "1" : "0";
                        Repository.Update<mess_t_sys_system>(vip_discounts);
                    }
                    #endregion
                    #region 会员常来提醒导购
                    IQueryable<mess_t_sys_system> query_vipcome_man = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipcome_man"));
                    mess_t_sys_system vipcome_man = query_vipcome_man.FirstOrDefault();
                    if (vipcome_man == null)
                    {
                        vipcome_man = new mess_t_sys_system();
                        vipcome_man.sys_var_id = "vipcome_man";
                        vipcome_man.sys_var_name = "vipcome_man";
                        vipcome_man.sys_var_value = (model.cbxStoreSendSaleManMsg ? "1" : "0") + "/" + model.StoreSendSaleManMsg;
                        Repository.Add<mess_t_sys_system>(vipcome_man);
                    }
                    else
                    {
                        vipcome_man.sys_var_value = (model.cbxStoreSendSaleManMsg ? "1" : "0") + "/" + model.StoreSendSaleManMsg;
                        Repository.Update<mess_t_sys_system>(vipcome_man);
                    }


                    #endregion
                    #region 会员常来商家提示自己
                    IQueryable<mess_t_sys_system> query_vipoften_man = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipoften_man"));
                    mess_t_sys_system vipoften_man = query_vipoften_man.FirstOrDefault();
                    if (vipoften_man == null)
                    {
                        vipoften_man = new mess_t_sys_system();
                        vipoften_man.sys_var_id = "vipoften_man";
                        vipoften_man.sys_var_name = "vipoften_man";
                        vipoften_man.sys_var_value = model.cbxStoreSendVip ? "1" : "0";
                        Repository.Add<mess_t_sys_system>(vipoften_man);
                    }
                    else
                    {
                        vipoften_man.sys_var_value = model.cbxStoreSendVip ? "1" : "0";
                        Repository.Update<mess_t_sys_system>(vipoften_man);
                    }


                    #endregion
                }
                IQueryable<t_sys_system> query_vafunc_19 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("vafunc_19"));
                t_sys_system t_sys_vafunc_19 = query_vafunc_19.FirstOrDefault();
                // Gated on the row existing, regardless of its stored value.
                if (t_sys_vafunc_19 != null)
                {
                    #region 会员-消费商品短信通知
                    IQueryable<mess_t_sys_system> query_vip_iteminstructions = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_iteminstructions"));
                    mess_t_sys_system vip_iteminstructions = query_vip_iteminstructions.FirstOrDefault();
                    if (vip_iteminstructions == null)
                    {
                        vip_iteminstructions = new mess_t_sys_system();
                        vip_iteminstructions.sys_var_id = "vip_iteminstructions";
                        vip_iteminstructions.sys_var_name = "vip_iteminstructions";
                        vip_iteminstructions.sys_var_value = (model.cbxVipItemInstructions ? "1" : "0") + "/" + model.VipItemInstructionsMs;
                        Repository.Add<mess_t_sys_system>(vip_iteminstructions);
                    }
                    else
                    {
                        vip_iteminstructions.sys_var_value = (model.cbxVipItemInstructions ? "1" : "0") + "/" + model.VipItemInstructionsMs;
                        Repository.Update<mess_t_sys_system>(vip_iteminstructions);
                    }
                    #endregion
                    #region 会员-消费商品马上祝福提示
                    IQueryable<mess_t_sys_system> query_marking_send = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("marking_send"));
                    mess_t_sys_system marking_send = query_marking_send.FirstOrDefault();
                    if (marking_send == null)
                    {
                        marking_send = new mess_t_sys_system();
                        marking_send.sys_var_id = "marking_send";
                        marking_send.sys_var_name = "marking_send";
                        // The mess_t_sys_system marking_send row follows the model switch here.
                        // The t_sys_system row with the same key is set to "1" right after this
                        // block.
                        marking_send.sys_var_value = (model.cbxMarkingSend ? "1" : "0") + "/" + model.MarkingSendMs;
                        Repository.Add<mess_t_sys_system>(marking_send);
                    }
                    else
                    {
                        marking_send.sys_var_value = (model.cbxMarkingSend ? "1" : "0") + "/" + model.MarkingSendMs;
                        Repository.Update<mess_t_sys_system>(marking_send);
                    }
                    #endregion
                }
                // If the t_sys_system row marking_send exists, it is forced to "1" independently
                // of the model.
                IQueryable<t_sys_system> query_vafunc_20 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("marking_send"));
                t_sys_system t_sys_vafunc_20 = query_vafunc_20.FirstOrDefault();
                if (t_sys_vafunc_20 != null)
                {
                    t_sys_vafunc_20.sys_var_value = "1";
                    Repository.Update<t_sys_system>(t_sys_vafunc_20);
                }
                #endregion

                #region 营销短信
                //赠送礼券短信--赠送匿名礼券
                IQueryable<mess_t_sys_system> query_gift_grantxx = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_grantxx"));
                mess_t_sys_system gift_grantxx = query_gift_grantxx.FirstOrDefault();
                if (gift_grantxx == null)
                {
                    gift_grantxx = new mess_t_sys_system();
                    gift_grantxx.sys_var_id = "gift_grantxx";
                    gift_grantxx.sys_var_name = "gift_grantxx";
                    // Three fields: the coupon switch, the onlySendMsg flag, then the text. The
                    // text must stay last.
                    gift_grantxx.sys_var_value = (model.ckxxCoupon ? "1" : "0") + "/" + (model.onlySendMsg ? "1" : "0") + "/" + model.xxCouponMsg;

                    Repository.Add<mess_t_sys_system>(gift_grantxx);
                }
                else
                {
                    // The update builds the same three-field text. With both switches off and no
                    // text, the stored value is "0/0/".
                    gift_grantxx.sys_var_value = (model.ckxxCoupon ? "1" : "0") + "/" + (model.onlySendMsg ? "1" : "0") + "/" + model.xxCouponMsg;

                    Repository.Update<mess_t_sys_system>(gift_grantxx);
                }
                IQueryable<mess_t_sys_system> query_plusvip_save = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("plusvip_save"));
                mess_t_sys_system plusvip_save = query_plusvip_save.FirstOrDefault();
                if (plusvip_save == null)
                {
                    plusvip_save = new mess_t_sys_system();
                    plusvip_save.sys_var_id = "plusvip_save";
                    plusvip_save.sys_var_name = "plusvip_save";
                    // plusvip_save uses switch and text only. A null GoumaiPlusMsg leaves the
                    // value as "1/" or "0/".
                    plusvip_save.sys_var_value = (model.ckGoumaiPlus ? "1" : "0") + "/" + model.GoumaiPlusMsg;

                    Repository.Add<mess_t_sys_system>(plusvip_save);
                }
                else
                {
                    plusvip_save.sys_var_value = (model.ckGoumaiPlus ? "1" : "0") + "/" + model.GoumaiPlusMsg;

                    Repository.Update<mess_t_sys_system>(plusvip_save);
                }
                IQueryable<mess_t_sys_system> query_plusvip_overdate = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("plusvip_overdate"));
                mess_t_sys_system plusvip_overdate = query_plusvip_overdate.FirstOrDefault();
                if (plusvip_overdate == null)
                {
                    plusvip_overdate = new mess_t_sys_system();
                    plusvip_overdate.sys_var_id = "plusvip_overdate";
                    plusvip_overdate.sys_var_name = "plusvip_overdate";
                    // Stored as "flag/days/text". For example, enabled with 7 days gives "1/7/…".
                    plusvip_overdate.sys_var_value = (model.ckPulsLittle ? "1" : "0") + "/" + model.PulsLittleDay + "/" + model.PulsLittleMsg;

                    Repository.Add<mess_t_sys_system>(plusvip_overdate);
                }
                else
                {
                    plusvip_overdate.sys_var_value = (model.ckPulsLittle ? "1" : "0") + "/" + model.PulsLittleDay + "/" + model.PulsLittleMsg;
                    Repository.Update<mess_t_sys_system>(plusvip_overdate);
                }
                //会员生日前短信提醒
                IQueryable<mess_t_sys_system> query_plus_vip = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("plus_vip"));
                mess_t_sys_system plus_vip = query_plus_vip.FirstOrDefault();
                if (plus_vip == null)
                {
                    plus_vip = new mess_t_sys_system();
                    plus_vip.sys_var_id = "plus_vip";
                    plus_vip.sys_var_name = "plus_vip";
                    // plus_vip stores the switch, the PulsBirthday value and the text.
                    // PulsBirthday sits in the middle field, where the day counts go in the other
                    // three-field keys.
                    plus_vip.sys_var_value = (model.ckPulsBirthday ? "1" : "0") + "/" + model.PulsBirthday + "/" + model.PulsBirthdayMsg;
                    Repository.Add<mess_t_sys_system>(plus_vip);
                }
                else
                {
                    plus_vip.sys_var_value = (model.ckPulsBirthday ? "1" : "0") + "/" + model.PulsBirthday + "/" + model.PulsBirthdayMsg;
                    Repository.Update<mess_t_sys_system>(plus_vip);
                }
                //会员招募短信发送
                IQueryable<mess_t_sys_system> query_vip_faplan = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_faplan"));
                mess_t_sys_system vip_faplan = query_vip_faplan.FirstOrDefault();
                if (vip_faplan == null)
                {
                    vip_faplan = new mess_t_sys_system();
                    vip_faplan.sys_var_id = "vip_faplan";
                    vip_faplan.sys_var_name = "vip_faplan";
                    // vip_faplan stores the switch from cbxFenxiao and the text FenxiaoMsg in two
                    // fields.
                    vip_faplan.sys_var_value = (model.cbxFenxiao ? "1" : "0") + "/" + model.FenxiaoMsg;
                    Repository.Add<mess_t_sys_system>(vip_faplan);
                }
                else
                {
                    vip_faplan.sys_var_value = (model.cbxFenxiao ? "1" : "0") + "/" + model.FenxiaoMsg;
                    Repository.Update<mess_t_sys_system>(vip_faplan);
                }
                //会员关怀信息发送时间配置
                IQueryable<mess_t_sys_system> query_careSMS_sendTitem = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("careSMS_sendTitem"));
                mess_t_sys_system t_sys_careSMS_sendTitem = query_careSMS_sendTitem.FirstOrDefault();
                if (t_sys_careSMS_sendTitem == null)
                {
                    t_sys_careSMS_sendTitem = new mess_t_sys_system();
                    t_sys_careSMS_sendTitem.sys_var_id = "careSMS_sendTitem";
                    t_sys_careSMS_sendTitem.sys_var_name = "careSMS_sendTitem";
                    // Unlike saleSMS_sendTitem, these times are stored raw as "begin/end", with no
                    // date part.
                    t_sys_careSMS_sendTitem.sys_var_value = model.vipCareSendBeginTime + "/" + model.vipCareSendEndTime;
                    Repository.Add<mess_t_sys_system>(t_sys_careSMS_sendTitem);
                }
                else
                {
                    // With begin 09:00 and end 20:00, the stored text is "09:00/20:00". Empty
                    // inputs give just "/".
                    t_sys_careSMS_sendTitem.sys_var_value = model.vipCareSendBeginTime + "/" + model.vipCareSendEndTime;
                    Repository.Update<mess_t_sys_system>(t_sys_careSMS_sendTitem);
                }

                IQueryable<mess_t_sys_system> query_allsalehh = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("allsalehh"));
                mess_t_sys_system mess_allsalehh = query_allsalehh.FirstOrDefault();
                if (mess_allsalehh == null)
                {
                    mess_allsalehh = new mess_t_sys_system();
                    mess_allsalehh.sys_var_id = "allsalehh";
                    mess_allsalehh.sys_var_name = "allsalehh";
                    // allsalehh is copied from the model without conversion, so its format is
                    // whatever the caller sends.
                    mess_allsalehh.sys_var_value = model.allsalehh;
                    Repository.Add<mess_t_sys_system>(mess_allsalehh);

                }
                else
                {
                    mess_allsalehh.sys_var_value = model.allsalehh;

                    Repository.Update<mess_t_sys_system>(mess_allsalehh);

                }
                #endregion 

                IQueryable<mess_t_sys_system> query_onlineorlinunder = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("onlineorlinunder"));
                mess_t_sys_system mess_onlineorlinunder = query_onlineorlinunder.FirstOrDefault();
                if (mess_onlineorlinunder == null)
                {
                    mess_onlineorlinunder = new mess_t_sys_system();
                    mess_onlineorlinunder.sys_var_id = "onlineorlinunder";
                    mess_onlineorlinunder.sys_var_name = "onlineorlinunder";
                    // The key onlineorlinunder holds model.Giftime as-is.
                    mess_onlineorlinunder.sys_var_value = model.Giftime;
                    Repository.Add<mess_t_sys_system>(mess_onlineorlinunder);
                }
                else
                {
                    mess_onlineorlinunder.sys_var_value = model.Giftime;

                    Repository.Update<mess_t_sys_system>(mess_onlineorlinunder);
                }

                IQueryable<mess_t_sys_system> query_TodaysendTime = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("TodaysendTime"));
                mess_t_sys_system mess_TodaysendTime = query_TodaysendTime.FirstOrDefault();
                if (mess_TodaysendTime == null)
                {
                    mess_TodaysendTime = new mess_t_sys_system();
                    mess_TodaysendTime.sys_var_id = "TodaysendTime";
                    mess_TodaysendTime.sys_var_name = "TodaysendTime";
                    // TodaysendTime is stored raw under a key of the same name. It has no date
                    // prefix, unlike saleSMS_sendTitem.
                    mess_TodaysendTime.sys_var_value = model.TodaysendTime;
                    Repository.Add<mess_t_sys_system>(mess_TodaysendTime);
                }
                else
                {
                    mess_TodaysendTime.sys_var_value = model.TodaysendTime;

                    Repository.Update<mess_t_sys_system>(mess_TodaysendTime);
                }

                //会员获得积分奖励活动
                IQueryable<mess_t_sys_system> query_vip_bonus_points = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_bonus_points"));
                mess_t_sys_system vip_bonus_points = query_vip_bonus_points.FirstOrDefault();
                if (vip_bonus_points == null)
                {
                    vip_bonus_points = new mess_t_sys_system();
                    vip_bonus_points.sys_var_id = "vip_bonus_points";
                    vip_bonus_points.sys_var_name = "vip_bonus_points";
                    // vip_bonus_points is the last key queued, as a two-field switch and text. It
                    // is committed by the same Save as every other change above.
                    vip_bonus_points.sys_var_value = (model.ckVipintegralreward ? "1" : "0") + "/" + model.VipintegralrewardMsg;
                    Repository.Add<mess_t_sys_system>(vip_bonus_points);
                }
                else
                {
                    vip_bonus_points.sys_var_value = (model.ckVipintegralreward ? "1" : "0") + "/" + model.VipintegralrewardMsg;
                    Repository.Update<mess_t_sys_system>(vip_bonus_points);
                }


                // All queued changes in this method are committed together here.
                Repository.Save();
                // A true result means Save completed, and messing is still the empty string set at
                // the start.
                return tag;
            }
            catch (Exception ex)
            {

                tag = false;
                // The message is returned through messing. If the failure came before Save, no
                // change from this call was committed.
                messing = ex.Message;
                return tag;
            }
        }
        /// <summary>
        /// 生成数据
        /// </summary>
        public bool Generate(out string messinge)
        { bool tag = true;
            // messinge is emptied first, so a successful run reports an empty message.
            messinge = "";
            // The cast treats Repository as an Entity Framework DbContext, so that its Database
            // can execute raw SQL. If Repository is not a DbContext, the cast throws
            // InvalidCastException, and the catch turns that into false as well.
            try
            {
                SqlParameter[] param = new SqlParameter[1];
                ((DbContext)Repository).Database.ExecuteSqlCommand("exec pr_messing_send_data", param);

            }
            catch (Exception ex)
            {
                tag = false;
                // Any failure of the procedure call arrives here, including an error raised inside
                // pr_messing_send_data, which surfaces as an exception. Its message is returned
                // and tag becomes false.
                messinge = ex.Message;
            }
            // The single return after the try/catch yields true only when ExecuteSqlCommand
            // finished without an exception.
            return tag;
        }
    }
}
