/*
 * Recharges stored-value cards in batches and serves the lookups around that: bonus rules, members
 * the login may recharge, Excel import and franchise saving quotas. BatchRecharge first builds
 * in-memory rows with Convert2VipSavelistAndPayflow. BatchGenerateRebate then adds installment
 * bonuses to those same lists. The sqlJoin2 helpers turn each list into parameterized SQL, and
 * BatchRecharge runs it all on one connection inside one transaction.
 * Convert2VipSavelistAndPayflow fills a card_id-to-balance dictionary with each card's balance as
 * read at the start, and sqlJoin2Vip uses it to guard every balance update. The overload that
 * takes a trade type first checks the branch's saving grant through GetJMDGrant, SetJMDGrantDate
 * and GetJMDUsedAmt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Net.Http;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 储值卡批量充值资源API
    /// </summary>
    public partial class ValueCardBatchRechargeAppService : Core.BaseGridAppService
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        /// <summary>
        /// Supplies the "PT" sheet numbers that BatchRecharge uses as flow_no for cash and card
        /// payments, and that GenerateFlowNo returns.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Builds its own service objects with new. None are passed in, so every instance holds
        /// separate ones.
        /// </summary>
        public ValueCardBatchRechargeAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }
        /// <summary>
        /// 根据条件生成储值卡充值相关信息
        /// </summary>
        /// <param name="tb_vipinfo">充值卡集合</param>
        /// <param name="dic">更改前的充值卡信息集合</param>
        /// <returns>打包好的Sql语句集合，<Sql语句，参数列表>，之后使用数据库操作实现增删改查</returns>
        ///使用cardId与原始residual_amt作为条件以锁定vip记录
        private List<KeyValuePair<string, object[]>> sqlJoin2Vip(List<t_rm_vip_info> tb_vipinfo, Dictionary<string, string> dic)
        {
            // Builds one update per card in tb_vipinfo. By this point
            // Convert2VipSavelistAndPayflow and GenerateSaveRebate have already put the new
            // save_amt and residual_amt on those entities.
            List<KeyValuePair<string, object[]>> sqlLst = new List<KeyValuePair<string, object[]>>();
            int count = tb_vipinfo.Count;
            for (int i = 0; i < count; i++)
            {
                // Parameter names carry the row index, so every statement in the batch has its own
                // distinct names.
                string txt_save_amt = "@save_amt" + i;
                string txt_residual_amt = "@residual_amt" + i;
                string txt_card_id = "@card_id" + i;
                string txt_residual_amt2 = "@residual_amt_" + i;              
                // The where clause also matches on the balance read before this batch. If another
                // writer changed the card's balance in the meantime, the update touches 0 rows
                // instead of overwriting that change. Each statement's row count is added to
                // effectLines by the caller.
                string sqlVip = string.Format(@"update t_rm_vip_info set save_amt=" + txt_save_amt + ",residual_amt=" + txt_residual_amt + " where card_id=" + txt_card_id+ " and (residual_amt=" + txt_residual_amt2 + " or (residual_amt is null and " + txt_residual_amt2 + " is null)) ");
                // dic[card_id] throws KeyNotFoundException for any card that
                // Convert2VipSavelistAndPayflow did not add to dic, and BatchRecharge's outer
                // catch then returns false. A null original balance is sent as DBNull, so the "is
                // null" branch of the where clause can still match that card.
                object[] paramVip =
                {
                    new SqlParameter(txt_save_amt,tb_vipinfo[i].save_amt),
                    new SqlParameter(txt_residual_amt,tb_vipinfo[i].residual_amt),
                    new SqlParameter(txt_card_id,tb_vipinfo[i].card_id),
                    new SqlParameter(txt_residual_amt2,(object)(dic[tb_vipinfo[i].card_id])??DBNull.Value)
                };
                KeyValuePair<string, object[]> item = new KeyValuePair<string, object[]>(sqlVip, paramVip);
                sqlLst.Add(item);
            }
            // The list follows the order of tb_vipinfo, which is the order the cards came back
            // from the database query, not the order of rechargeLst.
            return sqlLst;
        }
        /// <summary>
        /// 将充值的储值vip账务过程信息集合打包
        /// </summary>
        /// <param name="tb_savelist">账务过程信息集合</param>
        /// <returns>打包好的Sql语句集合，<Sql语句，参数列表>，之后使用数据库操作实现增删改查</returns>
        private List<KeyValuePair<string, object[]>> sqlJoin2SaveList(List<t_rm_vip_savelist> tb_savelist)
        {
            // One insert per balance-change row. The list holds the recharge rows from
            // Convert2VipSavelistAndPayflow, followed by any first-installment rows that
            // GenerateSaveRebate appended.
            int count = tb_savelist.Count;
            List<KeyValuePair<string, object[]>> sqlLst = new List<KeyValuePair<string, object[]>>();
            for (int i = 0; i < count; i++)
            {
                #region 生成语句和参数列表
                /*新增储值卡充值信息放入KeyValuePair的数组中*/
                string txt_card_id = "@card_id" + i;
                string txt_card_no = "@card_no" + i;
                string txt_card_type = "@card_type" + i;
                string txt_branch_no = "@branch_no" + i;
                string txt_flow_no = "@flow_no" + i;
                string txt_db_flag = "@db_flag" + i;
                string txt_consum_amt = "@consum_amt" + i;
                string txt_remain_amt = "@remain_amt" + i;
                string txt_oper_des = "@oper_des" + i;
                string txt_oper_type = "@oper_type" + i;
                string txt_oper_id = "@oper_id" + i;
                string txt_ope_date = "@ope_date" + i;
                string txt_memo = "@memo" + i;
                string txt_sale_qty = "@sale_qty" + i;
                string txt_real_amt = "@real_amt" + i;
                string txt_com_flag = "@com_flag" + i;
                string txt_pay_num = "@pay_num" + i;
                // All seventeen columns are bound by parameter name, and consum_amt is the only
                // value computed here rather than copied from the entity.
                string sqlSvl = string.Format(@"INSERT INTO t_rm_vip_savelist(
card_id,card_no,card_type,branch_no,flow_no ,db_flag,
consum_amt,remain_amt,oper_des,oper_type,oper_id,
ope_date,memo,sale_qty ,real_amt,com_flag,pay_num)
VALUES " + "(" + txt_card_id + "," + txt_card_no + "," + txt_card_type + "," + txt_branch_no + "," + txt_flow_no + "," + txt_db_flag + "," +
                    txt_consum_amt + "," + txt_remain_amt + "," + txt_oper_des + "," + txt_oper_type + "," + txt_oper_id + "," + txt_ope_date + "," + txt_memo + "," +
                    txt_sale_qty + "," + txt_real_amt + "," + txt_com_flag + "," + txt_pay_num + @")");
                // The consum_amt written is recharge plus immediate bonus. With recharge_amt 100,
                // send_amt 20 and send_cnt 1, it stores 120. With send_cnt 3, send_amt was set to
                // 0, so 100 is stored and the installment row stores its own amount. Installment
                // rows from GenerateSaveRebate do not set send_amt.
                object[] paramSvl =
                {
                    new SqlParameter(txt_card_id,tb_savelist[i].card_id),
                    new SqlParameter(txt_card_no,tb_savelist[i].card_no),
                    new SqlParameter(txt_card_type,tb_savelist[i].card_type),
                    new SqlParameter(txt_branch_no,tb_savelist[i].branch_no),
                    new SqlParameter(txt_flow_no,tb_savelist[i].flow_no),
                    new SqlParameter(txt_db_flag,tb_savelist[i].db_flag),
                    new SqlParameter(txt_consum_amt,tb_savelist[i].consum_amt+(tb_savelist[i].send_amt ?? 0)),//充值金额计算增加赠送金额
                    new SqlParameter(txt_remain_amt,tb_savelist[i].remain_amt),
                    new SqlParameter(txt_oper_des,tb_savelist[i].oper_des),
                    new SqlParameter(txt_oper_type,tb_savelist[i].oper_type),
                    new SqlParameter(txt_oper_id,tb_savelist[i].oper_id),
                    new SqlParameter(txt_ope_date,tb_savelist[i].ope_date),
                    new SqlParameter(txt_memo,tb_savelist[i].memo),
                    new SqlParameter(txt_sale_qty,tb_savelist[i].sale_qty),
                    new SqlParameter(txt_real_amt,tb_savelist[i].real_amt),
                    new SqlParameter(txt_com_flag,tb_savelist[i].com_flag),
                    new SqlParameter(txt_pay_num,tb_savelist[i].pay_num)
                };
                KeyValuePair<string, object[]> item = new KeyValuePair<string, object[]>(sqlSvl, paramSvl);
                sqlLst.Add(item);
                #endregion
            }
            return sqlLst;
        }
        /// <summary>
        /// 将充值结果付款流水信息打包
        /// </summary>
        /// <param name="tb_payflow">充值结果</param>
        /// <returns>打包好的Sql语句集合，<Sql语句，参数列表>，之后使用数据库操作实现增删改查</returns>
        private KeyValuePair<string, object[]> sqlJoin2PayFlow(t_rm_payflow tb_payflow)
        {
            // Builds the single payment insert for the whole batch. Its parameter names need no
            // index because BatchRecharge runs this statement alone and clears the command's
            // parameters before and after it.
            KeyValuePair<string, object[]> item = new KeyValuePair<string, object[]>();
            string txt_flow_no = "@flow_no";
            string txt_flow_id = "@flow_id";
            string txt_branch_no = "@branch_no";
            string txt_sell_way = "@sell_way";
            string txt_sale_amount = "@sale_amount";
            string txt_pay_way = "@pay_way";
            string txt_pay_card = "@pay_card";
            string txt_coin_no = "@coin_no";
            string txt_coin_rate = "@coin_rate";
            string txt_pay_amount = "@pay_amount";
            string txt_oper_date = "@oper_date";
            string txt_oper_id = "@oper_id";
            string txt_memo = "@memo";
            string txt_voucher_no = "@voucher_no";
            string txt_shift_no = "@shift_no";
            string txt_pay_flag = "@pay_flag";
            string txt_com_flag = "@com_flag";
            string txt_sale_man = "@sale_man";

            // Convert2VipSavelistAndPayflow fixes flow_id at 1, so each batch writes one payment
            // line under its flow_no.
            string sqlPayflw = string.Format(@"INSERT INTO dbo.t_rm_payflow(
flow_no ,flow_id ,branch_no ,sell_way  ,sale_amount ,pay_way  ,pay_card,coin_no  ,coin_rate ,pay_amount ,
oper_date,oper_id,memo ,voucher_no,shift_no ,pay_flag,com_flag,sale_man)
VALUES  " + "(" + txt_flow_no + "," + txt_flow_id + "," + txt_branch_no + "," + txt_sell_way + "," + txt_sale_amount + "," + txt_pay_way + "," + txt_pay_card + "," +
                txt_coin_no + "," + txt_coin_rate + "," + txt_pay_amount + "," + txt_oper_date + "," + txt_oper_id + "," + txt_memo + "," + txt_voucher_no + "," +
                txt_shift_no + "," + txt_pay_flag + "," + txt_com_flag + "," + txt_sale_man + ")");
            object[] paramPayflw =
            {
                new SqlParameter(txt_flow_no,tb_payflow.flow_no),
                new SqlParameter(txt_flow_id,tb_payflow.flow_id),
                new SqlParameter(txt_branch_no,tb_payflow.branch_no),
                new SqlParameter(txt_sell_way,tb_payflow.sell_way),
                new SqlParameter(txt_sale_amount,tb_payflow.sale_amount),
                new SqlParameter(txt_pay_way,tb_payflow.pay_way),
                new SqlParameter(txt_pay_card,tb_payflow.pay_card),
                new SqlParameter(txt_coin_no,tb_payflow.coin_no),
                new SqlParameter(txt_coin_rate,tb_payflow.coin_rate),
                new SqlParameter(txt_pay_amount,tb_payflow.pay_amount),
                new SqlParameter(txt_oper_date,tb_payflow.oper_date),
                new SqlParameter(txt_oper_id,tb_payflow.oper_id),
                new SqlParameter(txt_memo,tb_payflow.memo),
                new SqlParameter(txt_voucher_no,tb_payflow.voucher_no),
                new SqlParameter(txt_shift_no,tb_payflow.shift_no),
                new SqlParameter(txt_pay_flag,tb_payflow.pay_flag),
                new SqlParameter(txt_com_flag,tb_payflow.com_flag),
                new SqlParameter(txt_sale_man,tb_payflow.sale_man)
            };
            item = new KeyValuePair<string, object[]>(sqlPayflw, paramPayflw);
            return item;
        }
        /// <summary>
        /// 将充值的储值vip积分集合打包
        /// </summary>
        /// <param name="acclist">积分集合</param>
        /// <returns>打包好的Sql语句集合，<Sql语句，参数列表>，之后使用数据库操作实现增删改查</returns>
        ///当前处理方式未考虑充值优惠累计积分累计生成多条record的情况，默认仅一条
        private List<KeyValuePair<string, object[]>> sqlJoin2AccList(List< t_rm_vip_acclist> acclist)
        {
            // Receives only the points rows whose recharge item had acc_flag "1". The list may be
            // empty, and then nothing is inserted.
            int count = acclist.Count;
            List<KeyValuePair<string, object[]>> sqlLst = new List<KeyValuePair<string, object[]>>();
            #region 生成充值相关的记录对象插入vip积分表
            for (int i = 0; i < count; i++)
            {
                #region 组装生成储值卡积分表相关对象
                string txt_card_id = "@card_id" + i;
                string txt_card_no = "@card_no" + i;
                string txt_card_type = "@card_type" + i;
                string txt_branch_no = "@branch_no" + i;
                string txt_db_flag = "@db_flag" + i;
                string txt_acc_num = "@acc_num" + i;
                string txt_remain_acc = "@remain_acc" + i;
                string txt_oper_des = "@oper_des" + i;
                string txt_oper_type = "@oper_type" + i;
                string txt_oper_id = "@oper_id" + i;
                string txt_ope_date = "@ope_date" + i;
                string txt_memo = "@memo" + i;
                // sqlJoin2Vip does not update the member's points columns in t_rm_vip_info. This
                // row is the only record this batch makes of the granted points.
                string sqlAcc = string.Format(@" insert into t_rm_vip_acclist (card_id, card_no, card_type, branch_no,
db_flag, acc_num, remain_acc, oper_des,
oper_type, oper_id, ope_date,memo) values(" +
txt_card_id + "," + txt_card_no + "," + txt_card_type + "," + txt_branch_no + "," + txt_db_flag + "," + txt_acc_num + "," + txt_remain_acc + "," + txt_oper_des + "," +
txt_oper_type + "," + txt_oper_id + "," + txt_ope_date + "," + txt_memo + @")");
                object[] paramAcc = {
                    new SqlParameter(txt_card_id,acclist[i].card_id),
                    new SqlParameter(txt_card_no,acclist[i].card_no),
                    new SqlParameter(txt_card_type,acclist[i].card_type),
                    new SqlParameter(txt_branch_no,acclist[i].branch_no),
                    new SqlParameter(txt_db_flag,acclist[i].db_flag),
                    new SqlParameter(txt_acc_num,acclist[i].acc_num),
                    new SqlParameter(txt_remain_acc,acclist[i].remain_acc),
                    new SqlParameter(txt_oper_des,acclist[i].oper_des),
                    new SqlParameter(txt_oper_type,acclist[i].oper_type),
                    new SqlParameter(txt_oper_id,acclist[i].oper_id),
                    new SqlParameter(txt_ope_date,acclist[i].ope_date),
                    new SqlParameter(txt_memo,acclist[i].memo)
                };
                KeyValuePair<string, object[]> item = new KeyValuePair<string, object[]>(sqlAcc, paramAcc);
                sqlLst.Add(item);
                #endregion
            }
            #endregion
            return sqlLst;
        }
        /// <summary>
        /// 将充值的储存vip信息返利信息集合打包
        /// </summary>
        /// <param name="rebateList">返利信息集合</param>
        /// <returns>打包好的Sql语句集合，<Sql语句，参数列表>，之后使用数据库操作实现增删改查</returns>
        private List<KeyValuePair<string, object[]>> sqlJoin2Rebate(List<t_rm_vip_rebate> rebateList)
        {
            // Receives the rows from BatchGenerateRebate. For each multi-installment bonus there
            // is one paid row, followed by the scheduled rows for the later months.
            int rebate_cnt = rebateList.Count;
            List<KeyValuePair<string, object[]>> sqlLst = new List<KeyValuePair<string, object[]>>();
            for (int i = 0; i < rebate_cnt; i++)
            {
                #region 生成vip返利信息相关SQL语句和参数列表
                string txt_voucher_no = "@voucher_no" + i;
                string txt_card_id = "@card_id" + i;
                string txt_send_cnt = "@send_cnt" + i;
                string txt_send_amt = "@send_amt" + i;
                string txt_send_date = "@send_date" + i;
                string txt_oper_id = "@oper_id" + i;
                string txt_send_flag = "@send_flag" + i;
                string txt_oper_date = "@oper_date" + i;
                string txt_memo = "@memo" + i;
                // oper_type 'A' and an empty flow_no are fixed in the SQL text. The entity's own
                // values for them are not used.
                string sqlRebate = string.Format(@" INSERT INTO dbo.t_rm_vip_rebate(voucher_no ,card_id ,oper_type ,
send_cnt,send_amt,send_date ,send_flag ,oper_id ,oper_date ,flow_no ,memo)  values(" +
txt_voucher_no + "," + txt_card_id + ",'A'," + txt_send_cnt + "," + txt_send_amt + "," + txt_send_date + "," + txt_send_flag + "," + txt_oper_id + "," + txt_oper_date + ",''," + txt_memo + @")");
                // A SqlParameter whose Value is null is not sent at all, so a missing oper_date
                // must be passed as DBNull.Value.
                object operDate = rebateList[i].oper_date == null ? DBNull.Value : (object)rebateList[i].oper_date;
                // The SqlParameter array is stored as object[] through array covariance.
                // Parameters bind by name, so their order here need not match the column order in
                // the SQL: send_flag sits before send_date in this array but after it in the
                // insert.
                SqlParameter[] paramRebate =
                {
                    new SqlParameter(txt_voucher_no,rebateList[i].voucher_no),
                    new SqlParameter(txt_card_id,rebateList[i].card_id),
                    new SqlParameter(txt_send_cnt,rebateList[i].send_cnt),
                    new SqlParameter(txt_send_amt,rebateList[i].send_amt),
                    new SqlParameter(txt_send_flag,rebateList[i].send_flag),
                    new SqlParameter(txt_send_date,rebateList[i].send_date),
                    new SqlParameter(txt_oper_id,rebateList[i].oper_id),
                    new SqlParameter(txt_oper_date,operDate),
                    new SqlParameter(txt_memo,rebateList[i].memo)
                };
                // Index 7 is the oper_date parameter in the array above.
                paramRebate[7].IsNullable = true;
                // Only the first installment row from GenerateSaveRebate sets oper_date. The later
                // rows leave it unset, and those rows are the ones the DBNull substitution above
                // serves.
                KeyValuePair<string, object[]> item = new KeyValuePair<string, object[]>(sqlRebate, paramRebate);
                sqlLst.Add(item);
                #endregion
            }
            return sqlLst;
        }
        /// <summary>
        /// 批量充值储值卡
        /// </summary>
        /// <param name="oper_id">操作员编号</param>
        /// <param name="loginBranchNo">店铺编号</param>
        /// <param name="pay_way">支付方式</param>
        /// <param name="rechargeLst">充值操作相关的VIP充值集合</param>
        /// <param name="memo">备注</param>
        /// <param name="flowno">流水号</param>
        /// <returns>批量充值成功与否</returns>
        public bool BatchRecharge(string oper_id, string loginBranchNo, string pay_way, List<ValueCardBatchRechargeDTO> rechargeLst,string memo, string flowno,ref string errorMsg, string saleId)
        {
            // flg changes only in the two catch blocks. saleId reaches the database only as
            // sale_man on the payment row.
            bool flg = true;
            // Convert2VipSavelistAndPayflow reads the cards through the repository context, while
            // every write runs on this separate connection. The residual_amt condition in
            // sqlJoin2Vip is what ties the read to the write.
            using (SqlConnection conn = new SqlConnection(base.Repository.Database.Connection.ConnectionString))
            {
                try
                {
                    //定义bach实体
                    #region 创建储值卡批量充值相关的实体及集合
                    List<t_rm_vip_savelist> tb_savelist = new List<t_rm_vip_savelist>();
                    t_rm_payflow tb_payflow = new t_rm_payflow();
                    List<t_rm_vip_info> tb_vipinfo = new List<t_rm_vip_info>();
                    List<t_rm_vip_acclist> tb_acclist = new List<t_rm_vip_acclist>();
                    #endregion
                    // This value becomes flow_no on every balance-change row and on the payment
                    // row, and voucher_no on every rebate row.
                    string vflowno = flowno;
                    // Cash and card payments get a fresh PT sheet number. Other pay ways keep the
                    // flowno passed in.
                    if ("RMB".Equals(pay_way) || "CRD".Equals(pay_way))
                    {
                        vflowno = _sheetNoSrv.GetSheetNo("PT", loginBranchNo);
                    }
                    // Convert2VipSavelistAndPayflow fills this with each found card's balance
                    // before the batch changes it, and sqlJoin2Vip reads it back as the update
                    // guard.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    Convert2VipSavelistAndPayflow(oper_id, loginBranchNo, vflowno, pay_way, rechargeLst,memo, ref tb_savelist, ref tb_payflow, ref tb_vipinfo, ref tb_acclist, ref dic, saleId);
                    // Rebate generation also changes tb_vipinfo and adds to tb_savelist. It must
                    // run after Convert2VipSavelistAndPayflow and before the SQL lists are built.
                    List<t_rm_vip_rebate> tb_rebatelist = BatchGenerateRebate(rechargeLst, oper_id, vflowno, ref tb_vipinfo, ref tb_savelist);
                    // When rechargeLst is empty, nothing is written and the method returns true.
                    if (tb_savelist.Any())
                    {
                        int effectLines = 0;

                        #region 组装Sql语句和参数集合
                        List<KeyValuePair<string, object[]>> sqlVip = sqlJoin2Vip(tb_vipinfo,dic);
                        List<KeyValuePair<string, object[]>> sqlSvl = sqlJoin2SaveList(tb_savelist);
                        KeyValuePair<string, object[]> sqlPayflw = sqlJoin2PayFlow(tb_payflow);
                        List<KeyValuePair<string, object[]>> sqlAcc = sqlJoin2AccList(tb_acclist);
                        List<KeyValuePair<string, object[]>> sqlRebate = sqlJoin2Rebate(tb_rebatelist);

                        #endregion
                        #region 执行批量更新、插入操作
                        conn.Open();
                        // Balance updates, balance-change rows, payment, points and rebates are
                        // committed together. Any failure rolls back all of them.
                        SqlTransaction transaction = conn.BeginTransaction();
                        try
                        {
                            // One command object is reused for every statement, so its parameter
                            // collection has to be emptied before the next AddRange. Otherwise
                            // names from the previous statement would still be attached.
                            SqlCommand cmd = conn.CreateCommand();
                            #region 将Sql语句转入执行，执行批量修改、新增、插入操作
                            cmd.Transaction = transaction;
                            // Balance updates run first, before the inserts that record them.
                            foreach (KeyValuePair<string, object[]> sql in sqlVip)
                            {
                                cmd.CommandText = sql.Key;
                                cmd.Parameters.AddRange(sql.Value);
                                int rows = cmd.ExecuteNonQuery();
                                if (rows == 0)
                                {
                                    // This is thrown inside the transaction, so the updates
                                    // already run for earlier cards in this loop are undone as
                                    // well. The message reaches the caller through errorMsg.
                                    throw new Exception("储值卡余额已变动，请重新充值");
                                }
                                effectLines += rows;
                                // Clearing the parameters lets the shared command take the next
                                // statement's parameters without the earlier ones still attached.
                                cmd.Parameters.Clear();
                            }
                            cmd.Parameters.Clear();//清理完毕后重新装载参数
                            // The balance-change rows come next, then the payment, points and
                            // rebates. None of these inserts checks its row count.
                            foreach (KeyValuePair<string, object[]> sql in sqlSvl)
                            {
                                cmd.CommandText = sql.Key;
                                cmd.Parameters.AddRange(sql.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                            cmd.Parameters.Clear();//清理完毕后重新装载参数
                            cmd.CommandText = sqlPayflw.Key;
                            cmd.Parameters.AddRange(sqlPayflw.Value);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            foreach (KeyValuePair<string, object[]> sql in sqlAcc)
                            {
                                cmd.CommandText = sql.Key;
                                cmd.Parameters.AddRange(sql.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                            cmd.Parameters.Clear();
                            foreach (KeyValuePair<string, object[]> sql in sqlRebate)
                            {
                                cmd.CommandText = sql.Key;
                                cmd.Parameters.AddRange(sql.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                            #endregion
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            errorMsg = ex.Message;
                            flg = false;
                        }
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // Errors raised while building the batch, such as a duplicate card_id, land
                    // here before any transaction is opened.
                    conn.Close();
                    errorMsg = ex.Message;
                    flg = false;
                }
            }
            return flg;
        }
        /// <summary>
        /// 批量充值储值卡
        /// </summary>
        /// <param name="oper_id">操作员编号</param>
        /// <param name="loginBranchNo">店铺编号</param>
        /// <param name="pay_way">支付方式</param>
        /// <param name="rechargeLst">充值操作相关的VIP充值集合</param>
        /// <param name="memo">备注</param>
        /// <param name="flowno">流水号</param>
        /// <param name="loginTradeType">交易类型</param>
        /// <returns>批量充值成功与否</returns>
        public bool BatchRecharge(string oper_id, string loginBranchNo, string pay_way, List<ValueCardBatchRechargeDTO> rechargeLst, string memo, string flowno, ref string errorMsg, string loginTradeType, string saleId)
        {
            // Follows the same build and write steps as the overload without loginTradeType, but
            // first checks the branch's saving grant quota.
            bool flg = true;
            using (SqlConnection conn = new SqlConnection(base.Repository.Database.Connection.ConnectionString))
            {
                try
                {
                    //定义bach实体
                    #region 创建储值卡批量充值相关的实体及集合
                    List<t_rm_vip_savelist> tb_savelist = new List<t_rm_vip_savelist>();
                    t_rm_payflow tb_payflow = new t_rm_payflow();
                    List<t_rm_vip_info> tb_vipinfo = new List<t_rm_vip_info>();
                    List<t_rm_vip_acclist> tb_acclist = new List<t_rm_vip_acclist>();
                    #endregion
                    string vflowno = flowno;
                    #region 账户级别授权
                    //获取加盟店储值授权信息
                    t_sys_saving_grant jmdGrant = GetJMDGrant(loginBranchNo);
                    if (jmdGrant != null)
                    {
                        //设置加盟店储值授权开始时间及结束时间
                        SetJMDGrantDate(jmdGrant);
                        //取得加盟店已使用的储值金额
                        decimal? used = GetJMDUsedAmt(loginBranchNo, jmdGrant.begin_date, jmdGrant.end_date);
                        #region 待充值额度验证
                        decimal? grantAmt = jmdGrant.grant_amt;
                        //已使用金额尚未达到授权额度
                        if (grantAmt > used)
                        {
                            // Sum over nullable decimals skips nulls and gives 0 for an empty
                            // list.
                            decimal? rechargeTotalAmt = rechargeLst.Sum(k => k.recharge_amt);
                            if (rechargeTotalAmt != null)
                            {
                                // Example: grant_amt 10000 and used 8000 leave 2000. A batch
                                // totalling 2500 is refused, while one totalling exactly 2000
                                // passes because the test is strictly greater than.
                                decimal? leftOverAmt = grantAmt - used;
                                //若当次批量充值的总额超出了剩余授权额度了，则提示错误
                                if (rechargeTotalAmt > leftOverAmt)
                                {
                                    errorMsg ="加盟店 - 储值卡充值金额超出加盟店储值授权的授权金额了";
                                    flg = false;
                                }
                            }
                        }
                        else
                        {
                            errorMsg = "加盟店充值已经超出加盟店储值授权的授权金额";
                            flg = false;
                        }
                        #endregion
                    }
                    else//店铺未授权储值卡给加盟店，直接提示错误
                    {
                        errorMsg = "加盟店储值授权未授权当前加盟店或者当前日期超出了加盟店储值授权的加盟店日期";
                        flg = false;
                    }
                    #endregion
                    // On a refused quota, nothing is read from the cards and nothing is written.
                    if (!flg)
                    {
                        return flg;
                    }
                    // The sheet number is drawn only after the quota check passes, so a refused
                    // batch never requests one.
                    if ("RMB".Equals(pay_way) || "CRD".Equals(pay_way))
                    {
                        vflowno = _sheetNoSrv.GetSheetNo("PT", loginBranchNo);
                    }
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // From here on, the steps are the same as in the other overload.
                    Convert2VipSavelistAndPayflow(oper_id, loginBranchNo, vflowno, pay_way, rechargeLst, memo, ref tb_savelist, ref tb_payflow, ref tb_vipinfo, ref tb_acclist, ref dic, saleId);
                    List<t_rm_vip_rebate> tb_rebatelist = BatchGenerateRebate(rechargeLst, oper_id, vflowno, ref tb_vipinfo, ref tb_savelist);
                    if (tb_savelist.Any())
                    {
                        int effectLines = 0;

                        #region 组装Sql语句和参数集合
                        List<KeyValuePair<string, object[]>> sqlVip = sqlJoin2Vip(tb_vipinfo, dic);
                        List<KeyValuePair<string, object[]>> sqlSvl = sqlJoin2SaveList(tb_savelist);
                        KeyValuePair<string, object[]> sqlPayflw = sqlJoin2PayFlow(tb_payflow);
                        List<KeyValuePair<string, object[]>> sqlAcc = sqlJoin2AccList(tb_acclist);
                        List<KeyValuePair<string, object[]>> sqlRebate = sqlJoin2Rebate(tb_rebatelist);

                        #endregion
                        #region 执行批量更新、插入操作
                        conn.Open();
                        SqlTransaction transaction = conn.BeginTransaction();
                        try
                        {
                            SqlCommand cmd = conn.CreateCommand();
                            #region 将Sql语句转入执行，执行批量修改、新增、插入操作
                            cmd.Transaction = transaction;
                            foreach (KeyValuePair<string, object[]> sql in sqlVip)
                            {
                                cmd.CommandText = sql.Key;
                                cmd.Parameters.AddRange(sql.Value);
                                int rows = cmd.ExecuteNonQuery();
                                if (rows == 0)
                                {
                                    throw new Exception("储值卡余额已变动，请重新充值");
                                }
                                effectLines += rows;
                                cmd.Parameters.Clear();
                            }
                            cmd.Parameters.Clear();//清理完毕后重新装载参数
                            foreach (KeyValuePair<string, object[]> sql in sqlSvl)
                            {
                                cmd.CommandText = sql.Key;
                                cmd.Parameters.AddRange(sql.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                            cmd.Parameters.Clear();//清理完毕后重新装载参数
                            cmd.CommandText = sqlPayflw.Key;
                            cmd.Parameters.AddRange(sqlPayflw.Value);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();//清理完毕后重新装载参数
                            foreach (KeyValuePair<string, object[]> sql in sqlAcc)
                            {
                                cmd.CommandText = sql.Key;
                                cmd.Parameters.AddRange(sql.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                            cmd.Parameters.Clear();//清理完毕后重新装载参数
                            foreach (KeyValuePair<string, object[]> sql in sqlRebate)
                            {
                                cmd.CommandText = sql.Key;
                                cmd.Parameters.AddRange(sql.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                            #endregion
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            errorMsg = ex.Message;
                            flg = false;
                        }
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    conn.Close();
                    errorMsg = ex.Message;
                    flg = false;
                }
            }
            return flg;
        }
        /// <summary>
        /// 储值卡充值金额加密
        /// </summary>
        /// <param name="amt">需要加密的充值金额</param>
        /// <returns>加密后的字符串</returns>
        public string GetAmtEn(string amt)
        {
            // Uses the same AmtDeEncrypt scheme that Convert2VipSavelistAndPayflow applies to the
            // text of an amount when it stores residual_amt.
            return AmtDeEncrypt.Encrypt(amt);
        }
        /// <summary>
        /// 生成流水号
        /// </summary>
        /// <param name="loginBranchNo">店铺编号</param>
        /// <returns>流水号字符串</returns>
        public string GenerateFlowNo(string loginBranchNo)
        {
            // Asks for the same sheet kind "PT", with the same branch, that BatchRecharge requests
            // for RMB and CRD payments.
            return _sheetNoSrv.GetSheetNo("PT", loginBranchNo);
        }
        /// <summary>
        /// 组装储值卡付流水和储存vip付款记录
        /// </summary>
        /// <param name="loginBranchNo">登录账号</param>
        /// <param name="rechargeLst">批量充值vip的相关对象集合</param>
        /// <param name="tb_savelist">返回储值账户付款信息集合</param>
        /// <param name="tb_payflow">返回储值卡付流水记录</param>
        /// <param name="vipinfos">返回批量操作对象集合</param>
        /// <param name="dic">储值卡售前集合</param>
        private void Convert2VipSavelistAndPayflow(string oper_id, string loginBranchNo, string flow_no, string pay_way, List<ValueCardBatchRechargeDTO> rechargeLst, string memo, ref List<t_rm_vip_savelist> tb_savelist, ref t_rm_payflow tb_payflow, ref List<t_rm_vip_info> vipinfos, ref List<t_rm_vip_acclist> acclist, ref Dictionary<string, string> dic, string saleId)
        {
            #region 批量操作数据初始化
            //获取充值列表中的所有vipid
            IEnumerable<string> cardIDs = rechargeLst.Select(e => e.card_id);
            //获取批量操作的vip会员 value_card_vip
            List<t_rm_vip_info> vipContxt = base.Repository.t_rm_vip_info.Where(vip => cardIDs.Contains(vip.card_id)).ToList();
            //初始化此次批量操作的时间
            DateTime oper_date = DateTime.Now;
            //初始化此次批量操作的请求金额
            decimal pay_amount = 0;
            #endregion
            #region 构造储值账务过程表
            // Every item gets one balance-change row, whether or not its card was found. All rows
            // of the batch share the single oper_date taken above.
            foreach (ValueCardBatchRechargeDTO item in rechargeLst)
            {
                t_rm_vip_savelist vip_Savelist = new t_rm_vip_savelist();
                vip_Savelist.card_id = item.card_id;
                vip_Savelist.card_no = item.card_no;
                vip_Savelist.branch_no = loginBranchNo;
                vip_Savelist.flow_no = flow_no;
                vip_Savelist.db_flag = 1;
                vip_Savelist.consum_amt = item.recharge_amt;
                // send_amt stays on the row only for bonuses paid at once, and sqlJoin2SaveList
                // adds it to consum_amt. A multi-installment bonus is recorded through
                // GenerateSaveRebate instead.
                vip_Savelist.send_amt = item.send_cnt <= 1 ? item.send_amt : 0;
                vip_Savelist.oper_des = "储值卡批量充值";
                vip_Savelist.oper_type = "4";
                vip_Savelist.oper_id = oper_id;
                vip_Savelist.ope_date = oper_date;
                vip_Savelist.memo = item.memo == null ? "" : item.memo;
                vip_Savelist.real_amt = item.pay_amt;
                vip_Savelist.sale_qty = 0;
                // This overwrites the per-item memo set above, so every row in the batch carries
                // the batch memo.
                vip_Savelist.memo = memo;
                vip_Savelist.com_flag = "0";
                vip_Savelist.pay_num = 0;
                // A null pay_amt counts as 0. The total becomes both sale_amount and pay_amount of
                // the single payment row for the whole batch.
                pay_amount += item.pay_amt ?? 0;
                // The request card_id is trimmed only for this in-memory match. The database query
                // and the dic key use it untrimmed.
                t_rm_vip_info t_rm_vip = vipContxt.FirstOrDefault(t => t.card_id == item.card_id.Trim());
                // A card not found in t_rm_vip_info still gets a balance-change row, but no
                // card_type, no remain_amt, no balance update and no points row.
                if (t_rm_vip != null)
                {
                    // dic.Add throws ArgumentException when rechargeLst holds the same card_id
                    // twice. BatchRecharge catches it and returns false with nothing written.
                    dic.Add(item.card_id, t_rm_vip.residual_amt);
                    // dic received residual_amt above, before the lines below overwrite it. Had it
                    // been read afterwards, it would hold the new balance, and every guarded
                    // update would match no row.
                    vip_Savelist.card_type =t_rm_vip.card_type;
                    // With send_cnt 1 or less, the whole bonus is added to the balance now.
                    // Otherwise only recharge_amt is added here, and GenerateSaveRebate adds the
                    // first installment.
                    if (item.send_cnt <= 1)
                    {
                        // The stored balance is encrypted text. It is decrypted, added to and
                        // encrypted again, and a null balance counts as 0.
                        vip_Savelist.remain_amt = (t_rm_vip.residual_amt == null ? 0 : AmtDeEncrypt.Decrypt(t_rm_vip.residual_amt)) + item.recharge_amt + item.send_amt;
                    }
                    else
                    {
                        // Example: stored balance 50, recharge_amt 100, send_amt 20. With send_cnt
                        // 1, remain_amt is 170. With send_cnt 3 it is 150 here, and
                        // GenerateSaveRebate's first installment of 6.66 gives 156.66 on the row
                        // it adds.
                        vip_Savelist.remain_amt = (t_rm_vip.residual_amt == null ? 0 : AmtDeEncrypt.Decrypt(t_rm_vip.residual_amt)) + item.recharge_amt;
                    }
                    //若非合并支付则后续无法计算会员积分次数，未使用到的其余相关字段为业务未需求
                    t_rm_vip.save_amt = (t_rm_vip.save_amt ?? 0) + item.pay_amt;
                    // save_amt above grows by pay_amt, the paid amount, and a null pay_amt makes
                    // it null. The balance below instead uses recharge_amt and send_amt, treating
                    // nulls as 0.
                    if(item.send_cnt <= 1)
                    {
                        // The original residual_amt is decrypted inside the expression and
                        // replaced only once the whole expression has been evaluated. The new
                        // total is turned into text with "" + decimal before it is encrypted.
                        t_rm_vip.residual_amt = AmtDeEncrypt.Encrypt("" + ((t_rm_vip.residual_amt == null ? 0 : AmtDeEncrypt.Decrypt(t_rm_vip.residual_amt)) + (item.recharge_amt ?? 0) + (item.send_amt ?? 0)));
                    }
                    else
                    {
                        t_rm_vip.residual_amt = AmtDeEncrypt.Encrypt("" + ((t_rm_vip.residual_amt == null ? 0 : AmtDeEncrypt.Decrypt(t_rm_vip.residual_amt)) + (item.recharge_amt ?? 0)));
                    }
                    // The points row is built for every found card, but it is kept only when the
                    // acc_flag test below passes.
                    t_rm_vip_acclist tb = new t_rm_vip_acclist();
                    tb.card_id = item.card_id;
                    tb.card_no = item.card_no;
                    tb.card_type = t_rm_vip.card_type;
                    tb.branch_no = loginBranchNo;
                    tb.db_flag = 1;
                    tb.acc_num = item.send_acc;
                    // Example: now_acc_num 380 and send_acc 50 give remain_acc 430. A null
                    // now_acc_num counts as 0.
                    tb.remain_acc = (item.now_acc_num ?? 0) + item.send_acc;
                    tb.oper_des = "积分奖励";
                    tb.oper_type = "2";
                    tb.oper_id = oper_id;
                    tb.ope_date = oper_date;
                    tb.memo = "充值优惠积分赠送";
                    // A points record is written only when the recharge rule marks points as
                    // granted (acc_flag "1"). remain_acc is the member's current points plus
                    // send_acc.
                    if (item.acc_flag == "1")
                    {
                        acclist.Add(tb);
                    }

                }
                // The row is added after the card lookup so that tb_savelist follows the order of
                // rechargeLst. GenerateSaveRebate relies on the first row for each card_id being
                // this recharge row.
                tb_savelist.Add(vip_Savelist);
            }
            #endregion
            // These tracked entities carry the new balances. Later steps write them through raw
            // SQL, not through the context.
            vipinfos.AddRange(vipContxt);
            #region 构造付款流水表对象
            // One payment row covers the whole batch. Its amount sums pay_amt over every item,
            // including items whose card was not found, and coin_no repeats pay_way.
            tb_payflow.flow_no = flow_no;
            tb_payflow.branch_no = loginBranchNo;
            tb_payflow.sale_amount = pay_amount;
            tb_payflow.sell_way = "A";
            tb_payflow.pay_way = pay_way;
            tb_payflow.pay_card = "";
            tb_payflow.coin_no = pay_way;
            tb_payflow.coin_rate = 1;
            tb_payflow.sale_man = saleId;
            tb_payflow.pay_amount = pay_amount;
            tb_payflow.oper_date = oper_date;
            tb_payflow.oper_id = oper_id;
            tb_payflow.memo = "储值卡批量充值";
            tb_payflow.voucher_no = "";
            tb_payflow.shift_no = "";
            tb_payflow.flow_id = 1;
            tb_payflow.pay_flag = "0";
            tb_payflow.com_flag = "0";
            #endregion
        }
        /// <summary>
        /// 根据条件生成储值卡赠送返利
        /// </summary>
        /// <param name="card_id">储值卡编号</param>
        /// <param name="voucher_no">储值卡流水编号</param>
        /// <param name="sendAmt">赠送金额</param>
        /// <param name="sendCnt">赠送次数</param>
        /// <param name="oper_id">操作员编号</param>
        /// <param name="vip">充值储值卡对象集合</param>
        /// <param name="savelist"></param>
        /// <returns></returns>
        public List<t_rm_vip_rebate> GenerateSaveRebate(string card_id, string voucher_no, decimal sendAmt, int sendCnt, string oper_id, ref List<t_rm_vip_info> vip, ref List<t_rm_vip_savelist> savelist)
        {
            // Splits one card's bonus into sendCnt monthly rebate rows. It pays the first
            // installment at once into the shared vip and savelist lists and returns all rows for
            // sqlJoin2Rebate.
            List<t_rm_vip_rebate> rebateList = new List<t_rm_vip_rebate>();
            DateTime date = DateTime.Now;
            // The day count of the current month. Below it is compared with each target month's
            // day count to decide whether the installment date moves to that month's last day.
            int daysOfTheMonth = DateTime.DaysInMonth(date.Year, date.Month);
            // Only multi-installment bonuses are handled here. When send_cnt is 1 or less,
            // Convert2VipSavelistAndPayflow already adds the whole send_amt to the balance, and
            // this returns an empty list.
            if (sendCnt > 1)//赠送金额返回充值卡
            {
                // Each installment is cut down, not rounded, to two decimals. For example, sendAmt
                // 100 with sendCnt 3 gives 100/3*100 = 3333.33, cast to 3333, so 33.33. The
                // (Int32) cast throws OverflowException when sendAmt/sendCnt*100 is beyond the int
                // range.
                decimal eachAmt = (decimal)((Int32)((sendAmt / ((decimal)sendCnt)) * 100) / 100d);
                t_rm_vip_rebate rebate = new t_rm_vip_rebate();
                rebate.card_id = card_id;
                rebate.voucher_no = voucher_no;
                rebate.oper_type = "A";
                rebate.send_cnt = 1;
                rebate.send_amt = eachAmt;
                // send_date keeps only the date part, while oper_date below keeps the full time.
                rebate.send_date = new DateTime(date.Year, date.Month, date.Day);
                // The first installment is paid at once: send_flag "1", today's date, and it is
                // added to the balance below. The later installments are written with send_flag
                // "0" and future send_date values.
                rebate.send_flag = "1";
                rebate.oper_id = oper_id;
                rebate.oper_date = date;
                rebate.flow_no = "";
                rebate.memo = "首次充值返利";
                rebateList.Add(rebate);
                //更新储值卡余额
                t_rm_vip_info v = vip.FirstOrDefault(e => e.card_id == card_id.Trim());
                if (v != null)
                {
                    // This changes the same t_rm_vip_info object that sqlJoin2Vip later writes. It
                    // must therefore run before the SQL is built, or the first installment would
                    // not reach the stored balance.
                    v.residual_amt = AmtDeEncrypt.Encrypt("" + ((v.residual_amt == null ? 0 : AmtDeEncrypt.Decrypt(v.residual_amt)) + eachAmt));
                }
                //插入储值账务过程
                t_rm_vip_savelist s = savelist.FirstOrDefault(e => e.card_id == card_id.Trim());
                // s is the recharge row that Convert2VipSavelistAndPayflow added for this card,
                // because that row comes before anything appended here. For a card missing from
                // t_rm_vip_info, s still exists but its remain_amt is null, so this row's
                // remain_amt is null too.
                if (s != null)
                {
                    t_rm_vip_savelist dto = new t_rm_vip_savelist();
                    dto.card_id = s.card_id;
                    dto.card_no = s.card_no;
                    dto.card_type = s.card_type;
                    dto.branch_no = s.branch_no;
                    dto.flow_no = s.flow_no;
                    dto.db_flag = 1;
                    dto.consum_amt = eachAmt;
                    // remain_amt is the balance after the recharge row plus this installment, so
                    // the two balance-change rows follow each other in order.
                    dto.remain_amt = (s.remain_amt + eachAmt);
                    dto.oper_des = "充值赠送金额返利";
                    dto.oper_type = "4";
                    dto.oper_id = s.oper_id;
                    dto.ope_date = s.ope_date;
                    dto.memo = s.memo == null ? "" : s.memo;
                    dto.real_amt = eachAmt;
                    dto.sale_qty = 0;
                    dto.memo = s.memo;
                    dto.com_flag = "0";
                    dto.pay_num = 0;
                    savelist.Add(dto);
                }
                // i starts at 1 because installment 1 was written above. send_cnt runs from 2 up
                // to sendCnt, and send_date moves forward one month per installment.
                for (int i = 1; i < sendCnt; i++)
                {
                    // AddMonths(i) counts from the original date, not from the previous
                    // installment, so moving one month's date does not shift the later ones.
                    // Starting on 31 Jan, i=1 gives 28 or 29 Feb and i=2 gives 31 Mar.
                    DateTime date2 = date.AddMonths(i);
                    int daysOfTheMonth2 = DateTime.DaysInMonth(date2.Year, date2.Month);
                    DateTime theDate = date;
                    // When the current month has more days than the target month, the date is set
                    // to the target month's last day instead of the same day number. So starting
                    // on the 15th of a 31-day month, the next 30-day month's installment falls on
                    // its 30th.
                    if (daysOfTheMonth > daysOfTheMonth2)
                    {
                        theDate = new DateTime(date2.Year, date2.Month, daysOfTheMonth2);
                    }
                    else
                    {
                        theDate = date2;
                    }
                    // The last installment takes the remainder, so the installments always add up
                    // to sendAmt. In the example above it is 100 - 33.33*2 = 33.34.
                    if (i == sendCnt - 1)
                    {
                        // eachAmt still holds the first installment here, because it is reassigned
                        // only on this last pass. With sendCnt 2 and sendAmt 25, both installments
                        // are 12.5.
                        eachAmt = sendAmt - eachAmt * (sendCnt - 1);
                    }
                    rebate = new t_rm_vip_rebate();
                    rebate.card_id = card_id;
                    rebate.voucher_no = voucher_no;
                    rebate.oper_type = "A";
                    rebate.send_cnt = i + 1;
                    rebate.send_amt = eachAmt;
                    rebate.send_date = new DateTime(theDate.Year, theDate.Month, theDate.Day);
                    // Later installments are written with send_flag "0", an empty oper_id and no
                    // oper_date. From row to row they differ in send_cnt, send_date and, on the
                    // last row, send_amt.
                    rebate.send_flag = "0";
                    rebate.oper_id = "";
                    rebate.flow_no = "";
                    rebate.memo = "";
                    rebateList.Add(rebate);
                }
            }
            return rebateList;
        }
        /// <summary>
        /// 根据充值结果生成vip储值卡返利集合
        /// </summary>
        /// <param name="rechargeLst">批量充值的充值集合</param>
        /// <param name="oper_id">储值客服编号</param>
        /// <param name="flow_no">流水号，储值赠送编号同储值流水号</param>
        /// <param name="vip">批量充值的储值卡集合</param>
        /// <param name="savelist">批量充值生成的储值vip账务过程记录集合</param>
        /// <returns>整个批量处理过程生成的储值卡充值赠送返利集合</returns>
        public List<t_rm_vip_rebate> BatchGenerateRebate(List<ValueCardBatchRechargeDTO> rechargeLst, string oper_id, string flow_no, ref List<t_rm_vip_info> vip, ref List<t_rm_vip_savelist> savelist)
        {
            // Items with a null send_amt are skipped. The rest go to GenerateSaveRebate, which
            // returns an empty list when send_cnt is 1 or less.
            List<t_rm_vip_rebate> list = new List<t_rm_vip_rebate>();
            List<t_rm_vip_rebate> Rlist;
            foreach (ValueCardBatchRechargeDTO rItem in rechargeLst)
            {
                if (rItem.send_amt != null)
                {
                    // vip and savelist are passed by ref, so GenerateSaveRebate changes the same
                    // lists that BatchRecharge later turns into SQL. Every rebate in the batch
                    // gets flow_no as its voucher_no.
                    Rlist = GenerateSaveRebate(rItem.card_id, flow_no, rItem.send_amt ?? 0, rItem.send_cnt, oper_id, ref vip, ref savelist);
                    if (Rlist.Any())
                    {
                        list.AddRange(Rlist);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 获取合并筛选字符串
        /// </summary>
        /// <param name="valueList">储值vip</param>
        private void Get_vip_nameShowType(List<ValueCardBatchRechargeDTO> valueList)
        {
            // Masks the names in place in the list it is given and returns nothing.
            // ValueCardBatchImport applies it to the rows it returns.
            string vip_nameTemp = "";
            for (int i = 0; i < valueList.Count; i++)
            {
                vip_nameTemp = valueList[i].vip_name;
                // The last character of the name is replaced with "*", so "Wang" becomes "Wan*"
                // and a one-character name becomes "*". Null or empty names are left as they are.
                valueList[i].vip_name = string.IsNullOrEmpty(vip_nameTemp) ? vip_nameTemp : vip_nameTemp.Substring(0, vip_nameTemp.Length - 1) + "*";
            }
        }
        /// <summary>
        /// 将数据表转换为充值集合
        /// </summary>
        /// <param name="dt">卡号及充值金额数据表</param>
        private List<ValueCardBatchRechargeDTO> ConvertDt2RechargeDTO(DataTable dt)
        {
            // Reads only the first two columns of each row. ValueCardBatchImport fills in the rest
            // of the card data afterwards.
            List<ValueCardBatchRechargeDTO> list = new List<ValueCardBatchRechargeDTO>();
            DataRowCollection rowList = dt.Rows;
            foreach (DataRow item in rowList)
            {
                ValueCardBatchRechargeDTO dto = new ValueCardBatchRechargeDTO();
                // Because send_amt starts at 0 and not null, BatchGenerateRebate, which skips only
                // null send_amt, passes these rows to GenerateSaveRebate with a bonus of 0.
                dto.send_amt = 0;
                dto.pay_amt = 0;
                dto.send_acc = 0;
                var lastrow = item[0];
                // Column 0 holds the card id. Rows with a blank id are skipped.
                if (lastrow == null || lastrow.ToString().Trim() == "") continue;
                string vip = lastrow.ToString().Trim();
                string hf_amt = item[1] == null ? "0" : item[1].ToString();
                decimal hf_amt_num = 0;
                // Column 1 holds the amount. Rows whose amount does not parse, including DBNull,
                // which reads as empty text, are dropped without notice.
                bool convert_flag = Decimal.TryParse(hf_amt, out hf_amt_num);
                // Example: a row holding "  C001 " and "200.5" gives card_id "C001" and
                // recharge_amt 200.5 when the current culture uses "." as the decimal point. A row
                // holding "C002" and "abc" is dropped.
                if (convert_flag)
                {
                    dto.recharge_amt = hf_amt_num;
                    dto.card_id = vip;
                    list.Add(dto);
                }
            }
            return list;

        }
        /// <summary>
        /// 获取合并筛选字符串
        /// </summary>
        /// <param name="valueList">储值vip</param>
        private void Get_vip_nameShowType(List<ValueCardBatchRechargeVipDTO> valueList)
        {
            // Applies the same last-character masking as the overload above, here to the name
            // field of member lookup rows. QueryVipInfos calls it after the page has been loaded.
            string vip_nameTemp = "";
            for (int i = 0; i < valueList.Count; i++)
            {
                vip_nameTemp = valueList[i].name;
                valueList[i].name = string.IsNullOrEmpty(vip_nameTemp) ? vip_nameTemp : vip_nameTemp.Substring(0, vip_nameTemp.Length - 1) + "*";
            }
        }
        /// <summary>
        /// 获取当前店铺的加盟店储值授权 
        /// </summary>
        /// <param name="branch_no"></param>
        public void GetSavingGrant(string branch_no)
        {
            
        }
        /// <summary>
        /// 获取兑换规则中充值对应的赠送金额 
        /// </summary>
        /// <param name="rechargeAmt"> 充值金额 </param>
        /// <param name="branchno"> 店铺编号 </param>
        /// <param name="isVip"> 储值卡类型为是否vip </param>
        /// <returns></returns>
        public decimal GetSendAmtByRechargeAmt(decimal? rechargeAmt, string branchno, bool isVip)
        {
            StringBuilder sbr = new StringBuilder();
            // This returns the largest bonus among the rules whose start_amt is at or below the
            // recharge amount and whose date range covers today, counting whole days.
            sbr.Append("select max(send_amt) from [t_rm_vip_saveset] where 1=1 ");
            // For VIP cards, only rules naming the branch apply. For other cards, rules with
            // branch_no 'ALL' also apply. charindex is a substring match, so branch "01" also
            // matches a list containing "101".
            if (isVip)
            {
                sbr.Append(" and  charindex(@BranchNo,branch_no)>0");
            }
            else
            {
                sbr.Append(" and (branch_no='ALL' or  charindex(@BranchNo,branch_no)>0) ");
            }
            sbr.Append(" and start_amt <= @RechareAmt  ");
            sbr.Append("  and datediff(day,getdate(),begin_date) <=0 and datediff(day,getdate(),end_date) >=0   ");

            // A null rechargeAmt or branchno leaves a parameter whose Value is null. SqlClient
            // does not send such a parameter, so the query fails and the catch below returns 0.
            SqlParameter[] parameters = {
                     new SqlParameter("@RechareAmt",rechargeAmt),
                     new SqlParameter("@BranchNo",branchno)
                    };
            SqlConnection conn = new SqlConnection(base.Repository.Database.Connection.ConnectionString);
            try
            {
                conn.Open();
                // Disposing the connection in the finally block also ends this transaction. The
                // statement only reads.
                SqlTransaction transation = conn.BeginTransaction();
                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.Transaction = transation;
                    cmd.CommandText = sbr.ToString();
                    cmd.Parameters.AddRange(parameters);
                    // max() always returns exactly one row. When no rule matches, that row holds
                    // NULL, which arrives here as DBNull.
                    object val = cmd.ExecuteScalar();
                    // When no rule matches or the query fails, the bonus is 0.
                    if (object.Equals(val,null) || object.Equals(val,DBNull.Value))
                    {
                            return 0;
                    }
                    else
                            return SIConverter.TryDec(val,0);
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }
        /// <summary>
        /// 获取兑换规则中指定充值金额，赠送金额对应的赠送积分
        /// </summary>
        /// <param name="RechareAmt"></param>
        /// <param name="SendAmt"></param>
        /// <param name="isVip"></param>
        /// <param name="BranchNo"></param>
        /// <returns></returns>
        public decimal? GetSendAcc(decimal? RechareAmt,decimal? SendAmt, bool isVip, string BranchNo)
        {
            // Example: with rules (start_amt 100, send_amt 10, send_acc 50) and (start_amt 500,
            // send_amt 60, send_acc 300), recharging 600 with SendAmt 60 gives 300, and with
            // SendAmt 10 gives 50. Both rules have start_amt at or below 600; send_amt picks
            // between them.
            StringBuilder sbr = new StringBuilder();
            // This matches rules by their exact send_amt. A null send_acc counts as 0.
            sbr.Append(" select MAX(isnull(send_acc,0)) from [t_rm_vip_saveset] where 1=1 ");
            if (isVip)
            {
                sbr.Append(" and charindex(@BranchNo,branch_no)>0 ");
            }
            else
            {
                sbr.Append(" and (branch_no='ALL' or charindex(@BranchNo,branch_no)>0) ");
            }
            // A SendAmt that equals no rule's send_amt, within the branch and date filters, gives
            // 0.
            sbr.Append(" and send_amt=@SendAmt ");
            sbr.Append(" and start_amt <= @RechareAmt  ");
            sbr.Append("  and datediff(day,getdate(),begin_date) <=0 and datediff(day,getdate(),end_date) >=0   ");

            // As in GetSendAmtByRechargeAmt, a null argument leaves its parameter unsent, and the
            // method returns 0 through the catch.
            SqlParameter[] parameters = {
                     new SqlParameter("@RechareAmt",RechareAmt),
                     new SqlParameter("@BranchNo",BranchNo),
                     new SqlParameter("@SendAmt",SendAmt)
                    };
            SqlConnection conn = new SqlConnection(base.Repository.Database.Connection.ConnectionString);
            try
            {
                conn.Open();
                SqlTransaction transation = conn.BeginTransaction();
                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.Transaction = transation;
                    cmd.CommandText = sbr.ToString();
                    cmd.Parameters.AddRange(parameters);
                    object val = cmd.ExecuteScalar();
                    if (object.Equals(val, null) || object.Equals(val, DBNull.Value))
                    {
                        return 0;
                    }
                    else
                        return SIConverter.TryDec(val, 0);
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }
        /// <summary>
        /// 获取兑换规则中指定充值金额，赠送金额对应的赠送次数
        /// </summary>
        /// <param name="RechareAmt"></param>
        /// <param name="SendAmt"></param>
        /// <param name="isVip"></param>
        /// <param name="BranchNo"></param>
        /// <returns></returns>
        public decimal? GetSendCnt(decimal? RechareAmt, decimal? SendAmt, bool isVip, string BranchNo)
        {
            StringBuilder sbr = new StringBuilder();
            // A null send_cnt counts as 1, meaning the bonus is paid at once. When nothing matches
            // or the query fails, 1 is returned too.
            sbr.Append(" select MAX(isnull(send_cnt,1)) from [t_rm_vip_saveset] where 1=1 ");
            if (isVip)
            {
                sbr.Append(" and charindex(@BranchNo,branch_no)>0 ");
            }
            else
            {
                sbr.Append(" and (branch_no='ALL' or charindex(@BranchNo,branch_no)>0) ");
            }
            sbr.Append(" and send_amt=@SendAmt ");
            sbr.Append(" and start_amt <= @RechareAmt  ");
            sbr.Append("  and datediff(day,getdate(),begin_date) <=0 and datediff(day,getdate(),end_date) >=0   ");

            // A null argument leaves its parameter unsent, and the catch then returns 1, the same
            // as when no rule matches.
            SqlParameter[] parameters = {
                     new SqlParameter("@RechareAmt",RechareAmt),
                     new SqlParameter("@BranchNo",BranchNo),
                     new SqlParameter("@SendAmt",SendAmt)
                    };
            SqlConnection conn = new SqlConnection(base.Repository.Database.Connection.ConnectionString);
            try
            {
                conn.Open();
                SqlTransaction transation = conn.BeginTransaction();
                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.Transaction = transation;
                    cmd.CommandText = sbr.ToString();
                    cmd.Parameters.AddRange(parameters);
                    // The count goes through SIConverter.TryInt with 1 as the fallback and is then
                    // widened to the decimal? return type.
                    object val = cmd.ExecuteScalar();
                    if (object.Equals(val, null) || object.Equals(val, DBNull.Value))
                    {
                        return 1;
                    }
                    else
                        return SIConverter.TryInt(val, 1);//基数为1
                }
                catch (Exception ex)
                {
                    return 1;
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }
        /// <summary>
        /// 营业员须存在，否则抛出异常，整批不充值
        /// </summary>
        public void checkSaleman(string saleId)
        {
            // This throws instead of returning false, so the exception itself stops the caller.
            if (!Repository.t_rm_saleman.Any(s => s.sale_id == saleId))
            {
                throw new Exception(string.Format("营业员[{0}]不存在！", saleId));
            }
        }

        /// <summary>
        /// 充值行校验：会员卡须存在，充值金额须大于 0，否则抛出异常
        /// </summary>
        public void vipValidator(ValueCardBatchRechargeDTO dto)
        {
            // The card is looked up by exact card_id through the repository.
            if (!Repository.t_rm_vip_info.Any(v => v.card_id == dto.card_id))
            {
                throw new Exception(string.Format("会员卡[{0}]不存在！", dto.card_id));
            }
            // A null recharge_amt makes the comparison false, so a missing amount throws the same
            // error as 0 or a negative amount.
            if (!(dto.recharge_amt > 0))
            {
                throw new Exception(string.Format("会员卡[{0}]的充值金额必须大于0！", dto.card_id));
            }
        }

        /// <summary>
        /// 门店今天有效的充值赠送规则，按起充金额排序。储值卡为会员卡时只取指定本门店的规则，否则也取 ALL 的规则
        /// </summary>
        public List<t_rm_vip_saveset> GetSendAmtAndAcc(string branchNo, bool isVip)
        {
            // isVip chooses the branch condition in C#, but the branch value itself always goes in
            // as the @BranchNo parameter.
            string sql = "select branch_no, start_amt, send_amt, send_acc, send_cnt, begin_date, end_date from t_rm_vip_saveset where "
                + (isVip ? "charindex(@BranchNo,branch_no)>0" : "(branch_no='ALL' or charindex(@BranchNo,branch_no)>0)")
                + " and datediff(day,getdate(),begin_date) <=0 and datediff(day,getdate(),end_date) >=0 order by start_amt";
            // A null branchNo becomes empty text, so the parameter is always sent. SqlQuery maps
            // the selected columns onto t_rm_vip_saveset by name.
            return Repository.Database.SqlQuery<t_rm_vip_saveset>(sql, new SqlParameter("@BranchNo", branchNo ?? string.Empty)).ToList();
        }

        /// <summary>
        /// 可充值的会员：按会员类型、卡号/卡面号/姓名/手机过滤，限登录门店权限；姓名按系统规则隐藏
        /// </summary>
        public List<ValueCardBatchRechargeVipDTO> QueryVipInfos(string operId, string isVipOnly, string branchNo, bool isAreaLogin, string areaNo,
            string vipManageByArea, string clsNo, string query, int? pageIndex, int? pageSize, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, out int total)
        {
            // Starts from the members this login may see, then narrows by card type and a
            // free-text search before counting and paging.
            IQueryable<t_rm_vip_info> vips = FilterVips(operId, isVipOnly, branchNo, isAreaLogin, areaNo, vipManageByArea, conditions);
            if (!string.IsNullOrEmpty(clsNo))
            {
                vips = vips.Where(v => v.card_type == clsNo);
            }
            if (!string.IsNullOrEmpty(query))
            {
                // Each Contains becomes a substring search in SQL. A member matches when any one
                // of the four columns contains query.
                vips = vips.Where(v => v.card_id.Contains(query) || v.card_no.Contains(query) || v.vip_name.Contains(query) || v.mobile.Contains(query));
            }
            // total counts every filtered member before paging, so it is the full result size, not
            // the size of one page.
            total = vips.Count();
            // The left join keeps members whose branch_no has no t_bd_branch_info row, and their
            // branch_name is null. The orderby on card_id is needed because LINQ to Entities
            // rejects Skip on an unordered query.
            var rows = from v in vips
                       join b in Repository.t_bd_branch_info on v.branch_no equals b.branch_no into bs
                       from b in bs.DefaultIfEmpty()
                       orderby v.card_id
                       select new ValueCardBatchRechargeVipDTO
                       {
                           // now_acc_num is acc_num minus dec_num with nulls as 0, so 500 and 120
                           // give 380. ValueCardBatchImport uses the same formula, and
                           // Convert2VipSavelistAndPayflow adds send_acc to it for remain_acc.
                           id = v.card_id,
                           name = v.vip_name,
                           card_no = v.card_no,
                           tel = v.mobile,
                           branch_no = v.branch_no,
                           branch_name = b.branch_name,
                           now_acc_num = (v.acc_num ?? 0) - (v.dec_num ?? 0)
                       };
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex counts from 1, so pageIndex 3 with pageSize 20 skips 40 rows and takes
                // 20. Paging applies only when both values are given.
                rows = rows.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            List<ValueCardBatchRechargeVipDTO> list = rows.ToList();
            // Names are masked only after loading, so the search above still ran against the full
            // names.
            Get_vip_nameShowType(list);
            return list;
        }

        /// <summary>
        /// 导入批量充值的 Excel(第 1 列卡号，第 2 列充值金额)：dataCount 为读到的行数，返回在权限内存在的会员的充值行
        /// </summary>
        public List<ValueCardBatchRechargeDTO> ValueCardBatchImport(string excelPath, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, out int dataCount)
        {
            DataTable dt = ExcelHelper.GetDataTable(excelPath, true);
            // dataCount is taken before any filtering, so it includes blank, unparsable, unknown
            // and out-of-scope rows.
            dataCount = dt.Rows.Count;
            List<ValueCardBatchRechargeDTO> rows = ConvertDt2RechargeDTO(dt);
            List<string> cardIds = rows.Select(r => r.card_id).ToList();
            // conditions must hold CurrentOperId, IsVipOnly, CurrentBranchNo, IsAreaLogin,
            // CurrentAreaNo and VipManageByArea, or the lookup throws KeyNotFoundException. Only
            // cards that are both in the file and visible to this login are loaded.
            var vips = FilterVips(conditions["CurrentOperId"].ToObject<string>(), conditions["IsVipOnly"].ToObject<string>(),
                    conditions["CurrentBranchNo"].ToObject<string>(), conditions["IsAreaLogin"].ToObject<bool>(),
                    conditions["CurrentAreaNo"].ToObject<string>(), conditions["VipManageByArea"].ToObject<string>(), conditions)
                .Where(v => cardIds.Contains(v.card_id)).ToList().ToDictionary(v => v.card_id);
            // Rows whose card is unknown or outside the login's scope are dropped without notice.
            // A card listed twice in the file stays twice, and BatchRecharge later fails on such a
            // list when dic.Add meets the repeated card_id.
            List<ValueCardBatchRechargeDTO> result = rows.Where(r => vips.ContainsKey(r.card_id)).ToList();
            // Each kept row is filled in from its member record, and the recharge_amt parsed from
            // the file is left as it is.
            result.ForEach(r =>
            {
                t_rm_vip_info vip = vips[r.card_id];
                r.card_no = vip.card_no;
                r.card_type = vip.card_type;
                r.vip_name = vip.vip_name;
                r.branch_no = vip.branch_no;
                r.now_acc_num = (vip.acc_num ?? 0) - (vip.dec_num ?? 0);
            });
            Get_vip_nameShowType(result);
            return result;
        }

        /// <summary>
        /// 登录者可充值的会员：超级管理员不限；营业员只看自己的会员；按地区管理会员时限地区的会员类型，
        /// 只能本店消费(IsVipOnly 为 1)时限本门店的会员
        /// </summary>
        private IQueryable<t_rm_vip_info> FilterVips(string operId, string isVipOnly, string branchNo, bool isAreaLogin, string areaNo,
            string vipManageByArea, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions)
        {
            // Returns a query that has not run yet, so callers can add filters, counts and paging
            // that all run as one SQL statement.
            IQueryable<t_rm_vip_info> vips = Repository.t_rm_vip_info;
            // The checks return early in this order: operId "1001", then sale_flag, then the area
            // card types, then isVipOnly. A match at one step skips all later filters, so with
            // sale_flag true the isVipOnly filter is not applied.
            if (operId == "1001")
            {
                return vips;
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // The id is read into a local first because LINQ to Entities cannot translate a
                // JToken call inside the predicate.
                string saleId = conditions["sale_id"].ToObject<string>();
                return vips.Where(v => v.sale_id == saleId);
            }
            if (vipManageByArea == "1")
            {
                string types = new Domain.Vip.Implement.VipSettingService().IsVipManageByAreaActive(operId, branchNo, isAreaLogin, areaNo);
                if (!string.IsNullOrEmpty(types))
                {
                    // Example: types "'A','B'" becomes ["A","B"] after splitting on commas and
                    // trimming the quotes. An empty types string falls through to the isVipOnly
                    // check.
                    List<string> typeIds = types.Split(',').Select(t => t.Trim('\'')).ToList();
                    return vips.Where(v => typeIds.Contains(v.card_type));
                }
            }
            if (isVipOnly == "1")
            {
                vips = vips.Where(v => v.branch_no == branchNo);
            }
            return vips;
        }

        /// <summary>
        /// 加盟店当前有效的储值授权(今天在授权起止日期内)，没有时为 null
        /// </summary>
        public t_sys_saving_grant GetJMDGrant(string branchNo)
        {
            // DateTime.Today has no time part. A grant ending today still covers today, while one
            // whose begin_date is later today has not started yet.
            DateTime today = DateTime.Today;
            // AsNoTracking returns a detached entity, so the date changes SetJMDGrantDate makes
            // are not saved by the context.
            return Repository.t_sys_saving_grant.AsNoTracking()
                .FirstOrDefault(g => g.branch_no == branchNo && g.begin_date <= today && g.end_date >= today);
        }

        /// <summary>
        /// 加盟店在授权期间内已使用的储值金额：储值卡充值、批量充值的充值金额合计
        /// </summary>
        public decimal? GetJMDUsedAmt(string branchNo, DateTime? beginDate, DateTime? endDate)
        {
            // Counts only rows whose oper_des is one of the two recharge texts. Batch rows written
            // by this class store recharge plus any immediate bonus in consum_amt, so that bonus
            // counts as used, while installment rows carry a different oper_des and are left out.
            // The ?? 0 covers an empty set, for which Sum gives null.
            return Repository.t_rm_vip_savelist
                .Where(s => s.branch_no == branchNo && (s.oper_des == "储值卡充值" || s.oper_des == "储值卡批量充值")
                    && s.ope_date >= beginDate && s.ope_date <= endDate)
                .Sum(s => s.consum_amt) ?? 0;
        }
        /// <summary>
        /// 设置加盟店储值授权日期
        /// </summary>
        /// <param name="saving">当前加盟店储值授权信息</param>
        /// <returns>设置后的储值授权信息</returns>
        public t_sys_saving_grant SetJMDGrantDate(t_sys_saving_grant saving)
        {
            // Works from the current time and changes saving in place. The object returned is the
            // one passed in, and BatchRecharge reads the new dates from it without using the
            // return value.
            DateTime today = DateTime.Now;
            DateTime begin_Date = today;
            DateTime end_Date = today;
            switch (saving.grant_type)
            {
                case "y":
                    // Example: any day in a year gives 1 Jan 00:00:00 through 31 Dec 23:59:59 of
                    // that year.
                    begin_Date = new DateTime(today.Year, 1, 1);
                    DateTime twDate = new DateTime(today.Year, 12, 31);
                    // Periods end at 23:59:59 on their last day, so usage on that day still
                    // counts.
                    end_Date = twDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    break;
                // Quarters: a month of 5, for example, gives Apr 1 through Jun 30 23:59:59.
                case "s":
                    if (today.Month <= 3)
                    {
                        begin_Date = new DateTime(today.Year, 1, 1);
                        DateTime thDate = new DateTime(today.Year, 3, 31);
                        end_Date = thDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else if (today.Month <= 6)
                    {
                        begin_Date = new DateTime(today.Year, 4, 1);
                        DateTime thDate = new DateTime(today.Year, 6, 30);
                        end_Date = thDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else if (today.Month <= 9)
                    {
                        begin_Date = new DateTime(today.Year, 7, 1);
                        DateTime thDate = new DateTime(today.Year, 9, 30);
                        end_Date = thDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else if (today.Month <= 12)
                    {
                        begin_Date = new DateTime(today.Year, 10, 1);
                        DateTime thDate = new DateTime(today.Year, 12, 31);
                        end_Date = thDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    break;
                case "m":
                    begin_Date = new DateTime(today.Year, today.Month, 1);
                    // The month end is found as the first of the next month minus one day, so
                    // February gets 28 or 29 as the calendar gives.
                    DateTime beginDateM = begin_Date.AddMonths(1);
                    DateTime nDate = beginDateM.AddDays(-1);
                    end_Date = nDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    break;
                default:
                    break;
            }
            // For an unknown grant_type, both dates stay at now, and the grant keeps its stored
            // begin_date and end_date.
            if (begin_Date != today && end_Date != today)
            {
                saving.begin_date = begin_Date;
                saving.end_date = end_Date;
            }
            return saving;
        }
        /// <summary>
        /// 获取vip管理方式
        /// </summary>
        public String VipManageByArea
        {
            get
            {
                // When the setting is missing, "0" is returned. The same holds for the settings
                // below.
                return base.SysSettingSrv.GetSystemValByVarId("vip_manage_by_area", "0");
            }
        }
        /// <summary>
        /// 获取是否为pos
        /// </summary>
        public String PosSavPlus
        {
            // Each get reads pos_sav_plus from the settings service again, because nothing is
            // cached in this class.
            get
            {
                return base.SysSettingSrv.GetSystemValByVarId("pos_sav_plus", "0");
            }
        }
        /// <summary>
        /// 获取储值标志
        /// </summary>
        public String VipsavAmtEqual
        {
            get
            {
                // Each get reads vip_sav_amt_equal from the settings service, with "0" as the
                // default.
                return base.SysSettingSrv.GetSystemValByVarId("vip_sav_amt_equal", "0");
            }
        }
        ///<summary>
        /// 获取储值必须授权才可以进行充值
        ///</summary>
        public String SavingGrantSet
        {
            get
            {
                // Each get reads saving_grant_set from the settings service, with "0" as the
                // default.
                return base.SysSettingSrv.GetSystemValByVarId("saving_grant_set", "0");
            }
        }
    }
}
