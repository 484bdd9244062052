/*
 * Serves PLUS member plans over Web API. The base controller handles list queries, and this class
 * narrows and sorts them and adds gift loading, plan goods details, system settings and a mobile
 * purchase action. The query overrides build LINQ filters from the request JObject and both drop
 * plans whose stop_flag is "1". PurchasePlus runs a fixed chain of checks on the member card and
 * the chosen plan, then debits the card's stored balance, and only afterwards records the purchase
 * under the same flow number. Each action catches exceptions and returns them as a failed response
 * carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.WEBSERVICE;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class PlusVipPlanController : BaseInfoController<PlusVipPlanListDTO, PlusVipPlanDTO, t_rm_vip_plus>
    {
        public PlusVipPlanController() : base(new PlusVipPlanAppService())
        {

        }

        /// <summary>
        /// The cast is valid as long as BaseAS is the PlusVipPlanAppService instance the
        /// constructor passed to the base.
        /// </summary>
        public PlusVipPlanAppService Service
        {
            get
            {
                return (PlusVipPlanAppService)BaseAS;
            }
        }


        #region 重写

        /// <summary>
        /// Builds the list-view filter without calling the base, so the only DTO condition is that
        /// stop_flag is not "1"; the request data is not read here.
        /// </summary>
        protected override List<Expression<Func<PlusVipPlanListDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            /*重写方式*/
            List<Expression<Func<PlusVipPlanListDTO, bool>>> lWhere = new List<Expression<Func<PlusVipPlanListDTO, bool>>>();
            ////除了标准条件外，还有额外条件
            lWhere.Add(t => t.stop_flag != "1");
            return lWhere;
        }

        /// <summary>
        /// Starts from the base filters built from the request, then adds optional flow_id and
        /// plus_no matches and the stop_flag exclusion.
        /// </summary>
        protected override List<Expression<Func<t_rm_vip_plus, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            /*系统默认方式*/
            var lWhere = base.CreateQueryEntityWhereExpression(data);

            if (data != null && data["flow_id"] != null)
            {
                // The value is converted into a local first, so the lambda captures a plain
                // decimal rather than the JToken.
                decimal flowId = data["flow_id"].ToObject<decimal>();
                // Only positive ids filter: flow_id 0 or -3 adds no condition and leaves every
                // plan in the result.
                if (flowId > 0)
                {
                    lWhere.Add(t => t.flow_id == flowId);
                }
            }

            if (data != null && data["plus_no"] != null)
            {
                // Surrounding spaces are trimmed before matching, so " P01 " filters on "P01"; a
                // blank or all-space value adds no condition.
                string plusNo = data["plus_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(plusNo))
                {
                    lWhere.Add(t => t.plus_no == plusNo);
                }
            }

            // Stopped plans are excluded at the entity level too, the same rule as the DTO filter.
            lWhere.Add(t => t.stop_flag != "1");
            return lWhere;

        }

        protected override Expression<Func<PlusVipPlanListDTO, object>> CreateOrderByExpression(JObject data, out bool? asc)
        {
            // The base ordering is the fallback when sort is missing, empty or not one of the
            // names mapped below.
            var func = base.CreateOrderByExpression(data, out asc);

            string sort = (data["sort"] != null) ? data["sort"].ToObject<string>() : "";
            string order = (data["order"] != null) ? data["order"].ToObject<string>() : "";

            // Only the exact string "desc" gives descending order. A missing order, "DESC" or any
            // other value sorts ascending, and this replaces whatever direction the base call set.
            asc = (order == "desc") ? false : true;
            if (!string.IsNullOrEmpty(sort))
            {
                /* 可以增加排序字段映射 */
                switch (sort)
                {

                    case "plus_no":
                        func = e => e.plus_no;
                        break;

                    case "plus_name":
                        func = e => e.plus_name;
                        break;

                    case "sale_price":
                        // The numeric columns are returned inside an anonymous object rather than
                        // as the bare value.
                        func = e => new { e.sale_price };
                        break;

                    case "valid_days":
                        func = e => new { e.valid_days };
                        break;

                    case "vip_type":
                        func = e => e.vip_type;
                        break;

                }
            }

            return func;
        }

        #endregion

        /// <summary>
        /// PLUS赠品
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ModifyResponseListDTO<PlusVipPlanGiftDTO> LoadGift()
        {
            ModifyResponseListDTO<PlusVipPlanGiftDTO> result = new ModifyResponseListDTO<PlusVipPlanGiftDTO>();
            try
            {

                // The service result becomes Data; any exception is caught below and returned as
                // success false with its message instead of propagating.
                result.Data = Service.LoadGift(1);
                result.success = true;

            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
            return result;
        }

        /// <summary>
        /// Buys a PLUS plan for a member card from the mobile side and pays for it from the card's
        /// stored balance. The checks run in this order, and each returns a failed response with a
        /// message at the first problem: feature switch, required cardId and plusNo, card lookup,
        /// stored-value flag and period, card status and use count, password, plan availability for
        /// the card, and balance. Only then is the balance deducted and BuyVipPlus called to record
        /// the purchase.
        /// </summary>
        [HttpPost]
        public BaseResponseDTO PurchasePlus(JObject data)
        {
            BaseResponseDTO result = new BaseResponseDTO();

            try
            {
                #region 初始化
                PosServiceBll DAOvip = new PosServiceBll(); //加载pos对应的sqlserver数据库访问类
                string card_no = string.Empty; //卡号
                string card_pass = string.Empty; //输入的卡密
                string card_id = string.Empty; //会员卡号
                string cardType = string.Empty; //卡类型
                string Card_pass = string.Empty; //卡的密码 
                decimal cardLeave = 0; //卡余额
                string plusNo = string.Empty; //PLUS编号
                decimal salePrice = 0; //PLUS优惠价格
                string Flow_no = string.Empty; //流水号
                string branch_no = string.Empty; //门店代号
                string oper_id = string.Empty; //操作员
                string saleMan = string.Empty; //业务员
                string pay_way = string.Empty; //付款方式
                string memo = string.Empty; //备注

                // This one-row table is handed to BuyVipPlus. Columns.Add with only a name creates
                // string columns, so numbers such as salePrice are stored as text.
                DataTable PurTable = new DataTable(); //购买PLUS表
                PurTable.Columns.Add("flow_no");
                PurTable.Columns.Add("flow_id");
                PurTable.Columns.Add("branch_no");
                PurTable.Columns.Add("card_id");
                PurTable.Columns.Add("card_no");
                PurTable.Columns.Add("pay_card");
                PurTable.Columns.Add("sale_amount");
                PurTable.Columns.Add("pay_amount");
                PurTable.Columns.Add("oper_id");
                PurTable.Columns.Add("memo");
                PurTable.Columns.Add("pay_way");
                PurTable.Columns.Add("coin_rate");
                PurTable.Columns.Add("other1");
                PurTable.Columns.Add("voucher_no");
                PurTable.Columns.Add("sale_man");
                PurTable.Columns.Add("shift_no");
                PurTable.Columns.Add("upcert_flag");      
                #endregion

                // The flow number uses the "PT" prefix. It is written to the purchase row, passed
                // to both the balance deduction and BuyVipPlus, and quoted in the failure message.
                Flow_no = CommonBLL.GetSheetNo("PT", branch_no); //获取流水号
                // Store, operator, salesman, payment way and memo are fixed for every mobile
                // purchase rather than taken from the request.
                branch_no = "0000"; //门店代号
                oper_id = "1001"; //操作员
                saleMan = "9999"; //业务员
                pay_way = "SAV"; //付款方式
                memo = "PLUS会员购买-移动端"; //备注

                #region (5/5)非空判断
                //配置pos_print_plusqrcode开启，才允许此操作
                if (!this.Service.IsShowSysSetFunc("pos_print_plusqrcode"))
                {
                    result.success = false;
                    result.message = "商家未开通移动端购买PLUS功能";
                    return result;
                }
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // cardId and plusNo are mandatory and cardPassword is optional; an omitted
                // password stays empty and is compared as empty further down.
                if (data["cardId"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "cardId");
                    return result;
                }
                else
                {
                    card_id = data["cardId"].ToObject<string>(); //会员卡号
                }
                if (data["cardPassword"] != null) 
                {
                    card_pass = data["cardPassword"].ToObject<string>(); //会员卡密
                }
                if (data["plusNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "plusNo");
                    return result;
                }
                else
                {
                    plusNo = data["plusNo"].ToObject<string>(); //PLUS编号
                }
                #endregion

                #region (5/5)查询会员卡信息，会员卡不存在或者储值功能不开启至此结束购买
                // A lookup that returns no table, no rows or more than one row is treated as an
                // invalid card.
                DataTable dtCard = DAOvip.GetSingleVipCard(card_id, false, 2, "", ""); //通过会员卡号获取会员信息
                if (dtCard == null || dtCard.Rows.Count != 1)
                {
                    result.success = false;
                    result.message = string.Format("会员卡{0}无效", card_id);
                    return result;
                }
                else
                {
                    string savingFlag = SIString.TryStr(dtCard.Rows[0]["saving_flag"]).Trim();
                    // Only the exact value "0" after trimming blocks stored-value use; any other
                    // value, including empty, passes.
                    if (savingFlag == "0")
                    {
                        result.success = false;
                        result.message = string.Format("该卡{0}没有储值功能", card_id);
                        return result;
                    }
                    // The stored-value period is checked only when both dates are present; if
                    // either is empty, the card passes.
                    if (!string.IsNullOrEmpty(dtCard.Rows[0]["sav_start_date"].ToString()) && !string.IsNullOrEmpty(dtCard.Rows[0]["sav_end_date"].ToString()))
                    {
                        int check_start_date = (Convert.ToDateTime(dtCard.Rows[0]["sav_end_date"]) - System.DateTime.Now).Days;
                        int check_end_date = (Convert.ToDateTime(dtCard.Rows[0]["sav_start_date"]) - System.DateTime.Now).Days;
                        // TimeSpan.Days truncates toward zero, so only whole days count. An end
                        // date 10 hours ago gives 0 and is accepted, while 30 hours ago gives -1
                        // and is rejected. Likewise, a start date 10 hours ahead gives 0 and is
                        // accepted, while 30 hours ahead gives 1 and is rejected.
                        if (check_start_date < 0 || check_end_date > 0)
                        {
                            result.success = false;
                            result.message = string.Format("该卡{0}不在储值有效期内", card_id);
                            return result;
                        }
                    }
                }
                #endregion

                #region (5/5)卡片状态和使用次数判断
                string cardStatus = dtCard.Rows[0]["card_status"].ToString();//0正常1无效2挂失3作废4黑名单
                Decimal cardNum = Convert.ToDecimal(dtCard.Rows[0]["use_num"].ToString());//卡可使用次数
                // The sale stops for any status other than "0" or for a use count of zero or less.
                // use_num must convert to a decimal, otherwise the exception reaches the catch
                // below.
                if (!cardStatus.Equals("0") || cardNum <= 0)//卡状态不等于正常、卡可用次数不足时不允许进行交易
                {
                    // Status codes outside the switch keep this default text.
                    string status = "无效";
                    switch (cardStatus)
                    {   //0正常1无效2挂失3作废4黑名单
                        case "1":
                            status = "无效";
                            break;
                        case "2":
                            status = "挂失";
                            break;
                        case "3":
                            status = "作废";
                            break;
                        case "4":
                            status = "黑名单";
                            break;
                    }
                    // A normal card ("0") reaches this branch only through its use count; for
                    // example, use_num 0 yields "超过使用次数" instead of a status text.
                    if (cardStatus.Equals("0") && cardNum <= 0) { status = "超过使用次数"; }
                    result.success = false;
                    result.message = string.Format("该卡{0}{1}", card_id, status);
                    return result;
                }
                else
                {
                    cardType = SIString.TryStr(dtCard.Rows[0]["card_type"]); //会员卡的卡类型
                    Card_pass = SIString.TryStr(dtCard.Rows[0]["card_pass"]); //会员卡的卡密钥
                    card_no = SIString.TryStr(dtCard.Rows[0]["card_no"]); //会员卡的卡号
                    cardLeave = SIString.TryDec(dtCard.Rows[0]["residual_amt"]); //会员卡的余额
                    // The entered password must equal the stored one exactly; with no cardPassword
                    // sent, only a card whose stored password comes back empty passes.
                    if (!card_pass.Equals(Card_pass))
                    {
                        result.success = false;
                        result.message = string.Format("该卡{0}密码不正确，请重新输入", card_id);
                        return result;
                    }
                }
                #endregion

                #region (5/5)查询PLUS方案
                // Plans are fetched for this card id and its card type, so the list holds what
                // this member may buy.
                DataSet dsPlusPlan = DAOvip.GetVipPlusPlanAndInfo(card_id, cardType); //通过会员卡号和卡类型获取PLUS卡方案
                if (dsPlusPlan == null || dsPlusPlan.Tables.Count == 0)
                {
                    result.success = false;
                    result.message = string.Format("无法拉取PLUS方案");
                    return result;
                }
                else
                {
                    if (dsPlusPlan.Tables.Contains("GetVipPlusPlan"))
                    {
                        if (dsPlusPlan.Tables["GetVipPlusPlan"] == null || dsPlusPlan.Tables["GetVipPlusPlan"].Rows.Count == 0)
                        {
                            result.success = false;
                            result.message = string.Format("无法拉取PLUS方案");
                            return result;
                        }

                        DataView dvGPlus = dsPlusPlan.Tables["GetVipPlusPlan"].DefaultView;//可购买PLUS方案
                        // Single quotes in plusNo are doubled so the value stays one string
                        // literal inside the RowFilter expression; for example, A'1 becomes
                        // plus_no='A''1'.
                        dvGPlus.RowFilter = string.Format(" plus_no='{0}'", plusNo == null ? plusNo : plusNo.Replace("'", "''")); //搜索出符合plus自编码

                        // No matching row means the plan is not among those offered for this card.
                        if (dvGPlus == null || dvGPlus.Count == 0)
                        {
                            result.success = false;
                            result.message = string.Format("当前会员等级无法购买此PLUS方案！");
                            return result;
                        }

                        DataTable dtGPlus = dvGPlus.ToTable();//可购买PLUS方案      
                        // The first matching row's sale_price is the amount charged.
                        salePrice = SIString.TryDec(dtGPlus.Rows[0]["sale_price"]); //PLUS优惠价格
                    }
                }
                #endregion

                #region (5/5)卡余额判断
                // A balance equal to the price is enough: with balance 100.00, a price of 100.00
                // proceeds and 100.01 is rejected. The message shows the price with two decimals.
                if (salePrice > cardLeave)
                {
                    result.success = false;
                    result.message = string.Format("卡余额不足。卡余额：{0}元，PLUS价格：{1}元", cardLeave, salePrice.ToString("0.00"));
                    return result;
                }
                #endregion

                #region 写入购买PLUS表
                DataRow drPurTable = PurTable.NewRow();//购买PLUS表
                drPurTable["flow_no"] = Flow_no; //流水号
                // flow_id is 1 because the table carries a single row for this flow number.
                drPurTable["flow_id"] = 1; //流水序号
                drPurTable["branch_no"] = branch_no; //分店代号
                drPurTable["card_id"] = card_id; //卡号||cardNo
                drPurTable["card_no"] = card_no; //卡号||cardId
                // The card_no from the lookup serves as both the buying card and the paying card.
                drPurTable["pay_card"] = card_no; //卡号||cardId
                drPurTable["sale_amount"] = salePrice; //原销售金额
                drPurTable["pay_amount"] = salePrice; //实际销售金额
                drPurTable["oper_id"] = oper_id; //操作员||oper
                drPurTable["memo"] = memo;       //备注
                drPurTable["pay_way"] = pay_way; //付款方式
                drPurTable["coin_rate"] = DBNull.Value;
                drPurTable["other1"] = DBNull.Value;
                drPurTable["voucher_no"] = DBNull.Value;
                drPurTable["sale_man"] = saleMan; //业务员
                drPurTable["shift_no"] = DBNull.Value;
                drPurTable["upcert_flag"] = DBNull.Value;
                PurTable.Rows.Add(drPurTable);

                #endregion

                #region 扣卡金额
                string rtnMsg = string.Empty;
                //扣减储值卡金额
                DAOvip.SavCardPlusAmt2(branch_no, false, card_id, card_no, card_pass, salePrice, true, Flow_no, oper_id, false, null, "0", ref rtnMsg);
                // Failure is judged solely by rtnMsg: a non-empty message stops here, before the
                // purchase is recorded.
                if (!string.IsNullOrEmpty(rtnMsg))
                {
                    result.success = false;
                    result.message = string.Format("扣减卡金额失败：{0}", rtnMsg);
                    return result;
                }
                #endregion

                #region 数据写入
                bool blPlus = DAOvip.BuyVipPlus(card_id, plusNo, Flow_no, branch_no, oper_id, saleMan, PurTable);
                // The card has already been debited at this point, so the failure message quotes
                // the flow number under which that debit was made.
                if (!blPlus)
                {
                    result.success = false;
                    result.message = string.Format("购买失败，请截图记录本单流水号：{0}", Flow_no);
                    return result;
                }
                else
                {
                    result.success = blPlus;
                } 
                #endregion

            }
            catch (Exception ex)
            {
                // An exception from any step, including data conversion and database calls,
                // becomes a failed response with the exception message.
                result.success = false;
                result.message = ex.Message;
                return result;
            }

            return result;
        }

        /// <summary>
        /// 系统设置
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSystemSetting(Newtonsoft.Json.Linq.JObject setting)
        {
            // Base settings are added first, then the two flags. Each flag is true only when its
            // database config equals "1", and "0" is used when the key is absent. JObject.Add
            // throws if a property with the same name already exists.
            base.BuildSystemSetting(setting);

            //PLUS优惠、商品自动促销优先
            //配置vip表参数字段:1-商品自动促销优先  0-PLUS优惠优先
            var plusDisByProDis = Domain.Core.ConfigManager.GetDBConfig("PLUS_DISBYPRODIS", "0") == "1";
            setting.Add(new JProperty("PLUSDisByProDis", plusDisByProDis));

            //全部商品折扣计算按会员价算配置标志
            var pos_AllDisByVip = Domain.Core.ConfigManager.GetDBConfig("pos_AllDisByVip", "0") == "1";
            setting.Add(new JProperty("pos_AllDisByVip", pos_AllDisByVip));
        }

        /// <summary>
        /// 读取PLUS适用商品详情
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<PlusVipPlanForGoodsDTO> LoadDetailsForGoods([FromBody]JObject data)
        {
            // Returns one page of goods covered by a PLUS plan, or every row when loadAll is true.
            var result = new GridResponseDTO<PlusVipPlanForGoodsDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                // rows, page and plus_no must all be present even when loadAll is set, although
                // the paging values are then discarded.
                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }

                if (data["page"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "page");
                    return result;
                }

                if (data["plus_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "plus_no");
                    return result;
                }


                // JSON null is accepted for rows and page and reaches the service as null.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // loadAll clears both paging values, so the service is asked for every row.
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string plusNo = data["plus_no"].ToObject<string>();

                int total = 0; //总条数

                // The total count comes back from the service through the ref argument.
                var goodsTmp = Service.LoadDetailsForGoods(plusNo, page, rows, ref total);

                result.total = total;


                // A null or empty result leaves rows empty while total is still reported.
                if (goodsTmp != null && goodsTmp.Any())
                {
                    result.rows.AddRange(goodsTmp);
                }

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
    }
}
