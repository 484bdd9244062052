using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.PublicComponent;


namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class PhoneBasicAppService : BaseAppService
    {

        /// <summary>
        /// 保存款号快速申请单（包括新增和修改）
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public Boolean SaveGoodApplicate(GoodApplicateDTO entity, ref string err)
        {
            // Any exception thrown below lands in the catch, which sets a generic err and returns
            // false. This includes Trim on a missing flag string, .Value on a missing price, or a
            // short barcode entry.
            try
            {
                // These four fields are overwritten whatever the client sent, so package ratio,
                // sale flag, purchase spec and stock type cannot be chosen through this path.
                entity.package_ratio = 1;//通包装数量

                entity.sale_flag = "0";

                entity.purchase_spec = Convert.ToDecimal(1);

                entity.stock_type = "B";

                //商品简称没有传值时，默认商品名称
                entity.item_subname = string.IsNullOrWhiteSpace(entity.item_subname) ? entity.item_name : entity.item_subname;
                //款号自动生成的编号格式
                string ruleSetCode = GetSystemValByVarId("bi_auto_itemno_set", "");

                //自编码自动生成的编码格式
                string childRuleCode = GetSystemValByVarId("bi_auto_subno_set", "");

                //品名自动生成方式
                string goodNameRuleCode = GetSystemValByVarId("bi_auto_name_set", "");

                //验证PLU
                string weightno_set = GetSystemValByVarId("verify_plu", "");
                //上传PLU
                bool uploadchenxin = GetSystemValByVarId("weightno_set", "0") == "1" ? true : false;

                // Both flags only matter when equal to "1": bi_sub_have_set then lets sub_no stay
                // empty, and bi_code_repeatabili then skips the duplicate sub_no check. Note that
                // weightno_set above holds the verify_plu setting.
                string bi_sub_have_set = GetSystemValByVarId("bi_sub_have_set", "0");//是否允许编辑全码
                string bi_code_repeatabili = GetSystemValByVarId("bi_code_repeatabili", "0");//是否允许编辑重复的全码


                //如果款号没有，并设定款号按规则自动生成，则需要按规则生成款号
                if (string.IsNullOrEmpty(entity.item_no) && !string.IsNullOrWhiteSpace(ruleSetCode))
                {
                    // A rule starting with "cls/" builds the number from the category, so it fails
                    // here rather than calling AutoCreateNo without one.
                    if (string.IsNullOrEmpty(entity.item_clsno) && ruleSetCode.StartsWith("cls/"))
                    {
                        err = "设定了货号按类别为前缀自动生成，请先选择类别！";
                        return false;
                    }
                    // The generated number is upper-cased. The "itemno" kind and the supplier
                    // number are passed so AutoCreateNo can apply the item-number rule.
                    entity.item_no = AutoCreateNo(ruleSetCode, entity.item_clsno, "itemno", entity.supplies_no, "").ToUpper();
                    //款号
                    if (string.IsNullOrWhiteSpace(entity.item_no))
                    {
                        err = "款号自动生成失败！";
                        return false;
                    }

                    //判断废弃表中是否存在款号
                    System.Data.DataTable dt = new ItemOutBll().CheckItemNOUique(entity.item_no);
                    // Only generated numbers are checked against the discarded-items table, and
                    // any returned row rejects them. Numbers typed by the client skip this lookup.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        err = "商品款号已存在于系统商品档案废弃表中,请重新输入款号！";
                        return false;
                    }
                }
                else
                {
                    // When the client supplied the number and verify_plu is "1", GetPLU's result
                    // replaces it.
                    if (!string.IsNullOrEmpty(entity.item_no) && weightno_set == "1")
                    {
                        entity.item_no = GetPLU(entity.item_no);
                    }
                }

                //如果品名没有，并设定品名按规则自动生成，则需要按规则生成品名
                if (string.IsNullOrEmpty(entity.item_name) && goodNameRuleCode == "1")
                {
                    // The name is built from the brand, so a brand is required first. The check is
                    // on item_brand, but the text concatenated is item_brandname.
                    if (string.IsNullOrEmpty(entity.item_brand))
                    {
                        err = "设定了品名按品牌+款号自动生成,请先选择品牌！";
                        return false;
                    }
                    // For example, brand name "AB" and item_no "X100" give "ABX100". The name is
                    // then cut to 80 characters and the short name to 20.
                    entity.item_name = entity.item_brandname + entity.item_no;
                    //品名
                    entity.item_name = EVMETOR.ESHOP5.Common.SIConverter.GetString(entity.item_name, 80);
                    //商品简称
                    entity.item_subname = SIConverter.GetString(entity.item_name, 20);
                    // Checked after truncation, because an empty brand name plus item number would
                    // leave nothing to store.
                    if (string.IsNullOrEmpty(entity.item_name))
                    {
                        err = "品名自动生成失败！";
                        return false;
                    }
                }



                //如果自编码为空且不是无自编码这种业务场景，并设定自编码按规则自动生成，则需要按规则生成自编码
                if (childRuleCode != "0" && childRuleCode != "")
                {
                    // Whenever a sub-code rule is set, sub_no is regenerated here and any value
                    // the client sent is discarded.
                    if (childRuleCode.StartsWith("itemno/"))
                    {
                        // 货号作为款号
                        string[] words = childRuleCode.Split('/');
                        // The part after "itemno/" must be an integer. A non-numeric value throws
                        // and ends in the catch.
                        int iWordLength = Convert.ToInt32(words[1]);
                        // The count is clamped to the item number's length. With "itemno/4",
                        // "A12345" yields "2345", while "X1" yields the whole "X1".
                        if (entity.item_no.Length < iWordLength)
                        {
                            iWordLength = entity.item_no.Length;
                        }

                        // 取货号字符 作为 自编码
                        entity.sub_no = entity.item_no.Substring(entity.item_no.Length - iWordLength);

                        //自编码
                        if (string.IsNullOrWhiteSpace(entity.sub_no))
                        {
                            err = "自编码自动生成失败！";
                            return false;
                        }
                    }
                    else if (childRuleCode.StartsWith("equalno/"))
                    {
                        //货号作为款号
                        entity.sub_no = entity.item_no;

                        //自编码
                        if (string.IsNullOrWhiteSpace(entity.sub_no))
                        {
                            err = "自编码自动生成失败！";
                            return false;
                        }
                    }
                    else
                    {
                        // Any other rule goes through AutoCreateNo with the "subno" kind. Unlike
                        // the item number, this result is not upper-cased.
                        entity.sub_no = AutoCreateNo(childRuleCode, entity.item_clsno, "subno", entity.supplies_no, "");

                        //自编码
                        if (string.IsNullOrWhiteSpace(entity.sub_no))
                        {
                            err = "自编码自动生成失败！";
                            return false;
                        }
                    }
                }


                // The required-field checks run after generation so that generated values count.
                // Their order decides which message the caller sees first.
                if (string.IsNullOrWhiteSpace(entity.item_no))
                {
                    err = "款号必填！";
                    return false;
                }
                if (string.IsNullOrWhiteSpace(entity.item_name))
                {
                    err = "品名必填！";
                    return false;
                }
                // sub_no may be empty only when bi_sub_have_set is "1".
                if (string.IsNullOrWhiteSpace(entity.sub_no) && bi_sub_have_set != "1")
                {
                    err = "自编码必填！";
                    return false;
                }
                if (string.IsNullOrWhiteSpace(entity.item_clsno))
                {
                    err = "类别必填！";
                    return false;
                }
                if (string.IsNullOrWhiteSpace(entity.unit_no))
                {
                    err = "单位必填！";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(entity.item_brand))
                {
                    err = "品牌必填！";
                    return false;
                }
                if (!entity.price.HasValue)
                {
                    err = "进价必填！";
                    return false;
                }

                // Equal prices pass: with a price of 50, a sale price of 50 is accepted and 49 is
                // rejected.
                if (entity.sale_price.Value < entity.price.Value)
                {
                    err = "零售价必须大于进价！";
                    return false;
                }

                if (!entity.base_price.HasValue)
                {
                    err = "批发价必填！";
                    return false;
                }
                // Taxes are fractions in the closed range 0 to 1, so 0.13 passes and 13 fails.
                if (entity.purchase_tax < 0 || entity.purchase_tax > 1)
                {
                    err = "进项税须大于0且小于1！";
                    return false;
                }
                if (entity.sale_tax < 0 || entity.sale_tax > 1)
                {
                    err = "销项税须大于0且小于1！";
                    return false;
                }

                // Joint-operation and rate-consignment goods need a non-zero rate. Other supply
                // modes ignore sup_rate here.
                if (entity.item_sup_flag.Trim() == "联营" || entity.item_sup_flag.Trim() == "扣率代销")
                {
                    if (Convert.ToDecimal(entity.sup_rate) == 0)
                    {
                        err = "联营或扣率代销的商品,扣率等于0";
                        return false;
                    }
                }


                string repeat = GetSystemValByVarId("bd_repeat_itemname", ""); //查询  是否允许商品名称重复

                // Name uniqueness is checked only against the application table, and only when
                // bd_repeat_itemname is not "1".
                if (repeat != "1")
                {
                    //预留作数据校验
                    if (Repository.t_bd_appitem_info.Any(p => p.item_name == entity.item_name)) //判断商品名称是否存在
                    {
                        err = "商品名称已经存在,请在[基本档案]->[商品设置]中修改设置或者重新输入商品名称！";
                        return false;
                    }
                }
                //预留作数据校验
                if (Repository.t_bd_appitem_info.Any(p => p.item_no == entity.item_no)) //判断是否有此新品商品存在
                {
                    // The item number must be new in both the application table and the formal
                    // item table, whatever the settings. The comparison uses the number before the
                    // trimming and space removal applied when storing.
                    err = "已存在相同款号的新品";
                    return false;
                }

                if (Repository.t_bd_item_info.Any(p => p.item_no == entity.item_no)) //判断是否有此新品商品存在
                {
                    err = "已存在相同款号的商品";
                    return false;
                }

                // A duplicate sub-code is looked for only among applications, and only when
                // repeats are not allowed and a sub-code exists.
                if (bi_code_repeatabili != "1" && !string.IsNullOrEmpty(entity.sub_no) && Repository.t_bd_appitem_info.Any(p => p.item_subno == entity.sub_no)) //判断是否有此新品商品存在
                {
                    err = "已存在相同自编码的新品";
                    return false;
                }

                //预留作数据校验
                if (!Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supplies_no))
                {
                    // The supplier must already exist in the supplier/customer table, and the
                    // category in the category table below.
                    err = "供应商不存在";
                    return false;
                }
                //预留作数据校验
                if (!Repository.t_bd_item_cls.Any(p => p.item_clsno == entity.item_clsno))
                {
                    err = "类别不存在";
                    return false;
                }

                // 判断是否设置档案设置-商品管理-商品末级类别  1 必选  0可选
                if (base.SysSettingSrv.GetSystemValByVarId("item_cls_end", "0") == "1")
                {
                    base.SysSettingSrv.GetSystemValByVarId("item_cls_level", null);

                    //次级编号
                    int num = Repository.t_bd_item_cls.Where(p => p.item_clsno.StartsWith(entity.item_clsno)).Max(p => p.item_clsno.Length);



                    // num is the longest category code that starts with the chosen one. If that
                    // code is at least two characters longer, a child exists and the choice is not
                    // last-level. Chosen "01" with "0102" present gives 2 <= 2, which is rejected.
                    // Chosen "0102" with nothing longer gives 4 <= 2, which is accepted.
                    if (entity.item_clsno.Length <= num - 2)
                    {
                        err = string.Format("系统设置了只能选择末级类别编码");
                        return false;
                    }
                }

                if (!Repository.t_bd_item_brand.Any(p => p.item_brand == entity.item_brand))
                {
                    err = "品牌不存在";
                    return false;
                }

                // Both the code rule and the barcode list are required, because the barcode list
                // is parsed into request rows further down.
                if (string.IsNullOrWhiteSpace(entity.code_order))
                {
                    err = "子码规则必填!";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(entity.item_barcodes))
                {
                    err = "必须维护子码信息";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(entity.item_subname))
                {
                    entity.item_subname = SIConverter.GetString(entity.item_name, 20);
                }

                if (string.IsNullOrWhiteSpace(entity.item_rem))
                {
                    //首字母简写
                    SqlParameter parameter = new SqlParameter("@item_name", entity.item_name);


                    // The short code comes from the database scalar function dbo.f_get_zjm applied
                    // to the item name, taking the first row. A result longer than 10 characters
                    // keeps only its first 10.
                    entity.item_rem = Repository.Database.SqlQuery<string>(
                        "select top 1 dbo.f_get_zjm(@item_name)sysobjects", parameter).FirstOrDefault();

                    if (entity.item_rem.Length > 10)
                    {
                        entity.item_rem = entity.item_rem.Substring(0, 10);
                    }

                }

                // Picture paths get a single leading "~": "img/a.jpg" becomes "~img/a.jpg", and
                // "~img/a.jpg" stays as it is.
                if (!string.IsNullOrWhiteSpace(entity.pictures) && !entity.pictures.StartsWith("~"))
                {
                    entity.pictures = "~" + entity.pictures;
                }

                //t_bd_appitem_info
                t_bd_appitem_info tti = new t_bd_appitem_info
                {
                    item_no = entity.item_no.Trim().Replace(" ", ""),
                    season_no = entity.season_no,
                    year_no = entity.year_no,
                    item_name = entity.item_name,

                    item_subno = entity.sub_no,
                    item_subname = entity.item_subname,

                    item_rem = entity.item_rem,
                    item_clsno = entity.item_clsno,
                    item_brand = entity.item_brand,
                    item_brandname = entity.item_brandname,
                    price = entity.price.Value,
                    sale_price = entity.sale_price,
                    base_price = entity.base_price.Value,
                    vip_price = entity.vip_price,
                    vip_price2 = 0,
                    vip_price3 = 0,
                    vip_price4 = 0,
                    vip_price5 = 0,
                    unit_no = entity.unit_no, //商品单位

                    main_supcust = entity.supplies_no,

                    combine_sta = entity.combine_sta,
                    status = entity.status, //审核状态
                    purchase_spec = entity.purchase_spec, //采购比例
                    purchase_tax = entity.purchase_tax, //进货税
                    sale_tax = entity.sale_tax, //销售税
                    item_picture = entity.pictures,//商品图片
                    sale_flag = entity.sale_flag, //销售区分
                    build_date = DateTime.Now, //新建日期 (当前时间)
                    oper_id = GlobalContext.Gvar.OperId, //操作员
                    item_size = entity.item_size,//商品尺寸
                    po_cycle = entity.po_cycle,//采购周期(通过采购计划创建时需要用到)
                    display_flag = "1",  //显示区分(1显示)
                    approve_flag = "0", //审核标志(0待审,1已审)
                    app_branch_no = GlobalContext.Gvar.LoginBranchNo, //申请的分公司编码
                    measure_flag = entity.measure_flag, // 计量统计方式


                    sup_ly_rate = EVMETOR.Common.SIString.TryDec(entity.sup_rate, 0), //联营扣率
                    item_stock = entity.isStock.Trim().ToLower() == "false" ? "0" : "1",//是否库存管理
                    color_group_id = entity.colorGroupID,//颜色组
                    size_group_id = entity.sizeGroupID,//尺码组
                    code_order = entity.code_order,//全码规则

                    en_dis = entity.en_dis.Trim().ToLower() == "false" ? "0" : "1", //否允许折扣
                    change_price = entity.change_price.Trim().ToLower() == "false" ? "0" : "1",//允许改价
                    en_gift = entity.en_gift.Trim().ToLower() == "false" ? "0" : "1",  //是否允许赠送
                    vip_acc_flag = entity.vip_acc_flag.Trim().ToLower() == "false" ? "0" : "1",//参与积分累计
                    promote_flag = entity.promote_flag.Trim().ToLower() == "false" ? "0" : "1", //参与促销

                    dpfm_type = entity.dpfm_type,//档期属性
                    return_rate = entity.return_rate,//退货比例
                    sale_min_price = entity.sale_min_price,//允许销售最低价格
                    branch_price = string.IsNullOrEmpty(entity.branch_price) ? "0" : entity.branch_price,//商品的门店成本价
                    safe_standard = entity.safe_standard,//安全标准
                    exec_standard = entity.exec_standard,//执行标准
                    scheme_price = entity.scheme_price //方案结算价
                };

                // The supply mode label becomes a one-letter code. Purchase-sale is "A",
                // consignment and rate consignment are both "B", joint operation is "C", lease is
                // "D", and any other text falls back to "A".
                if (entity.item_sup_flag.Trim() == "购销")
                {
                    tti.item_sup_flag = "A";
                }
                else if (entity.item_sup_flag.Trim() == "代销")
                {
                    tti.item_sup_flag = "B";
                }
                else if (entity.item_sup_flag.Trim() == "联营")
                {
                    tti.item_sup_flag = "C";
                }
                else if (entity.item_sup_flag.Trim() == "租赁")
                {
                    tti.item_sup_flag = "D";
                }
                else if (entity.item_sup_flag.Trim() == "扣率代销")
                {
                    tti.item_sup_flag = "B";
                }
                else
                {
                    tti.item_sup_flag = "A";
                }

                //数据验证完成
                #region 商品子码全码

                //全码
                var listBarcode = new List<t_bd_item_barcode_request>();


                // Entries are separated by ";" and fields by ",": barcode, color, size. A trailing
                // ";" is trimmed and blank entries are skipped. With item_no "X100",
                // "****01,R,M;****02,B,L;" yields barcode "X10001" with color R and size M, then
                // "X10002" with B and L. An entry with fewer than three fields throws.
                string ibcs = entity.item_barcodes.TrimEnd(';');
                var ibs = ibcs.Split(';');
                foreach (string ib in ibs)
                {
                    if (!string.IsNullOrWhiteSpace(ib))
                    {
                        var single = ib.Split(',');
                        t_bd_item_barcode_request bir = new t_bd_item_barcode_request
                        {
                            item_barcode = single[0].Trim().Replace("****", entity.item_no).Replace(" ", ""), //全码
                            color_id = single[1].Trim(), // 颜色
                            size_id = single[2].Trim(), // 尺码
                            item_no = entity.item_no.Trim().Replace(" ", ""), // 款号
                            modify_date = DateTime.Now
                        };
                        // Every request row shares the cleaned item number, and its "****"
                        // placeholder has already been replaced by the untrimmed item_no.
                        listBarcode.Add(bir);
                    }
                }
                #endregion

                // The barcode requests and the application row go into the same context and are
                // written by one SaveChanges. A result of zero affected rows is treated as
                // failure.
                Repository.t_bd_item_barcode_request.AddRange(listBarcode);

                Repository.t_bd_appitem_info.Add(tti);
                if (Repository.SaveChanges() < 1)
                {
                    err = "保存失败";
                    return false;
                }

                // When new_item_app is "1", the application is approved straight away. The rows
                // are already saved by then, so an approval failure returns false while the stored
                // application remains, and the approval's own err is replaced.
                if (GetSystemValByVarId("new_item_app", "0") == "1")
                {
                    if (!ApproveGoodApplicates(new[] { tti.item_no }, ref err))
                    {
                        err = "审核失败";
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The log entry holds the generic text plus the exception and inner-exception
                // messages. The caller only receives the generic text in err.
                err = "保存数据发生异常";
                Logger.Error(err + ex.Message + ex.InnerException);
                return false;
            }
        }
    }
}
