/*
 * Validates a customer record from the phone client, fills in defaults and may generate its code,
 * then inserts it into t_bd_supcust_info. Processing stops at the first failed check, which puts a
 * message in err and returns false. Defaults and the optional code generation run before
 * validation, so a generated code passes the required-code and duplicate-code checks. All lookups
 * filter on supcust_flag "C", so only customer rows in the shared table are compared. The data is
 * written by one Add followed by Save.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class PhoneBasicAppService : BaseAppService
    {
        #region 购货单位
        /// <summary>
        /// 保存购货客户信息
        /// </summary>
        /// <returns></returns>
        public bool SaveCustomer(SupcustDTO entity,ref string err)
        {
            #region 1. 数据校验
            // check_out_date keeps its value only when check_out_flag is "3", and check_out_day
            // only when it is "2". Otherwise each is set to 30.
            entity.check_out_date = entity.check_out_flag == "3" ? entity.check_out_date : 30;
            entity.check_out_day = entity.check_out_flag == "2" ? entity.check_out_day : 30;
            // The login branch overwrites whatever branch_grant the caller sent. Flag "C" marks
            // the row as a customer for every query below.
            entity.branch_grant = GlobalContext.Gvar.LoginBranchNo;
            entity.supcust_flag = "C";
            entity.trans_flag = "0";

            // A blank sub_no is filled by the database function f_get_zjm applied to sup_name. It
            // stays null if the query returns no row.
            if (string.IsNullOrWhiteSpace(entity.sub_no))
            {
                var pradd2 = new SqlParameter("@sup_name", entity.sup_name);
                entity.sub_no = Repository.Database.SqlQuery<string>("select top 1 dbo.f_get_zjm(@sup_name)sysobjects", pradd2).FirstOrDefault();
            }
            #region 编码必填自动生成
            // The setting is read as "type/fixed/step/length" and must have at least four
            // slash-separated parts. An empty value or "0" turns generation off and keeps the
            // caller's supcust_no.
            string gcode = GetSystemValByVarId("bi_auto_cust_set");
            if (gcode != "" && gcode != "0")
            {
                // The region is required in both generation modes, not only in "cls" mode.
                if (string.IsNullOrWhiteSpace(entity.supcust_clsno))
                {
                    err = "自动生成编码模式下区域必填";
                    return false;
                }

                string[] codeList = gcode.Split('/');
                string codeType = codeList[0];  //自动生成编码类型
                string codeLeft = codeList[1];   //固定部分
                string codeStep = codeList[2];   //步长
                string codeLen = codeList[3];    //总长度
                StringBuilder sbSql = new StringBuilder();
                // In "gd" mode the fixed part is literal text. For example, with "gd/C/1/6" and an
                // existing maximum of "C00041", Substring(1) gives 41, plus 1 is 42, and the code
                // becomes "C" + "00042".
                if (codeType == "gd")    //固定模式
                {
                    sbSql.Append("select Max (supcust_no) ");
                    sbSql.Append(" FROM t_bd_supcust_info ");
                    sbSql.Append("WHERE supcust_flag='C' and supcust_no Like @code_head + '%' AND Len ( supcust_no ) =@code_len");   //可以很简单的筛选出有0000前缀+最后4位数字的数据
                    // The codes are filtered to one length and zero-padded, so the string MAX also
                    // gives the highest number.
                    string maxCode = Repository.Database.SqlQuery<string>(sbSql.ToString(), new SqlParameter("@code_head", codeLeft), new SqlParameter("@code_len", SIConverter.TryInt(codeLen))).FirstOrDefault();//获取最大编码
                    if (maxCode != null)
                    {
                        int iStep = SIConverter.TryInt(codeStep);
                        do
                        {
                            int iOldCode = SIConverter.TryInt(maxCode.ToString().Substring(codeLeft.Length))+ iStep;
                            entity.supcust_no = codeLeft + iOldCode.ToString().PadLeft(SIConverter.TryInt(codeLen) - codeLeft.Length, '0');
                            // After a collision the next attempt adds one more than before, not
                            // another full step.
                            iStep++;
                        } while (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "C"));
                    }
                    else
                    {
                        // When no code matches, numbering starts at 1, as in "C00001".
                        entity.supcust_no = codeLeft + "1".PadLeft(SIConverter.TryInt(codeLen) - codeLeft.Length, '0');
                    }
                }
                else if (codeType == "cls")     //分类模式
                {
                    // In "cls" mode the fixed part is a character count. The prefix is the region
                    // number left-padded with zeros and cut to that length. With "cls/2/1/6" and
                    // region "5", the prefix is "05", and a maximum of "050007" yields "050008".
                    string headSz = entity.supcust_clsno;
                    if(headSz.Length < SIConverter.TryInt(codeLeft))
                    {
                        headSz = headSz.PadLeft(SIConverter.TryInt(codeLeft), '0');
                    }
                    headSz = headSz.Substring(0, SIConverter.TryInt(codeLeft));
                    sbSql.Append("select Max (supcust_no) ");
                    sbSql.Append(" FROM t_bd_supcust_info ");
                    sbSql.Append("WHERE supcust_flag='C' and supcust_no Like @code_head + '%' AND Len ( supcust_no ) =@code_len");   //可以很简单的筛选出有上级编码+编码的数据
                    string maxCode = Repository.Database.SqlQuery<string>(sbSql.ToString(), new SqlParameter("@code_head", headSz), new SqlParameter("@code_len", SIConverter.TryInt(codeLen))).FirstOrDefault();//获取最大编码
                    if (maxCode != null)
                    {
                        int iStep = SIConverter.TryInt(codeStep);
                        do
                        {
                            int iOldCode = SIConverter.TryInt(maxCode.ToString().Substring(SIConverter.TryInt(codeLeft))) + iStep;
                            entity.supcust_no = headSz + iOldCode.ToString().PadLeft(SIConverter.TryInt(codeLen)- SIConverter.TryInt(codeLeft),'0');
                            iStep++;
                        } while (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "C"));
                    }
                    else
                    {
                        entity.supcust_no = headSz + "1".PadLeft(SIConverter.TryInt(codeLen) - SIConverter.TryInt(codeLeft), '0');
                    }
                }
            }
            #endregion
            // This check comes after generation, so in auto mode it only fails if generation left
            // the code empty. In manual mode the caller must supply the code.
            if (string.IsNullOrWhiteSpace(entity.supcust_no))
            {
                err = "编码必填";
                return false;
            }

            if (string.IsNullOrWhiteSpace(entity.sup_name))
            {
                err = "名称必填";
                return false;
            }

            // A mobile number must begin with 1 followed by ten more digits. An empty value skips
            // the check.
            if (!string.IsNullOrWhiteSpace(entity.mobile) && !Regex.IsMatch(entity.mobile, @"^[1]\d{10}"))
            {
                err = "手机号格式不正确";
                return false;
            }
            // A phone number is accepted if it contains eleven consecutive digits, or if the whole
            // value is 7–8 digits with an optional 3–4 digit area code and an optional 1–4 digit
            // extension, joined by hyphens, e.g. "010-12345678-12".
            if (!string.IsNullOrWhiteSpace(entity.sup_tel) && !Regex.IsMatch(entity.sup_tel, @"((\d{11})|^((\d{7,8})|(\d{4}|\d{3})-(\d{7,8})|(\d{4}|\d{3})-(\d{7,8})-(\d{4}|\d{3}|\d{2}|\d{1})|(\d{7,8})-(\d{4}|\d{3}|\d{2}|\d{1}))$)"))
            {
                err = "电话号码格式不正确";
                return false;
            }
            if (string.IsNullOrWhiteSpace(entity.sup_name))
            {
                err = "名称必填";
                return false;
            }
            // The discount rate must lie in (0, 1]. For example, 0.95 passes, while 0 or 1.2 are
            // rejected.
            if (entity.discount > 1 || entity.discount<=0)
            {
                err = "扣率必须大于0且小于等于1";
                return false;
            }
            // This catches duplicate codes entered by hand as well as generated ones.
            if (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "C"))
            {
                err = "已存在相同编码的客户";
                return false;
            }
            // Business licence numbers are checked for uniqueness only when setting wm_shop_card
            // is "1" and a value is given.
            if (GetSystemValByVarId("wm_shop_card", "0") == "1" && !string.IsNullOrWhiteSpace(entity.shopcard) && Repository.t_bd_supcust_info.Any(p => p.shopcard == entity.shopcard && p.supcust_flag == "C"))
            {
                err = "已存在相同的营业执照号";
                return false;
            }
            // Customer names are checked for uniqueness only when setting bi_cust_repeat_set is
            // "1".
            if (GetSystemValByVarId("bi_cust_repeat_set", "0") == "1" && !string.IsNullOrWhiteSpace(entity.sup_name) && Repository.t_bd_supcust_info.Any(p => p.sup_name == entity.sup_name && p.supcust_flag == "C"))
            {
                err = "已存在相同的名称";
                return false;
            }

            // A salesperson, if given, must exist with status "正常".
            if (!string.IsNullOrWhiteSpace(entity.oper_id) && !Repository.t_sys_operator.Any(p => p.oper_id == entity.oper_id && p.oper_status=="正常"))
            {
                err = "业务员不存在";
                return false;
            }
            // Stored class numbers are trimmed of trailing whitespace before the comparison. Only
            // customer classes count.
            if (!string.IsNullOrWhiteSpace(entity.supcust_clsno) && !Repository.t_bd_supcust_cls.Any(p => p.supcust_clsno.TrimEnd(new char[] { }) == entity.supcust_clsno && p.supcust_flag=="C"))
            {
                err = "区域不存在";
                return false;
            }
            #endregion

            #region 2. 数据保存

            // Only the fields listed below are copied into the new entity. Any other DTO field is
            // not stored.
            var model = new t_bd_supcust_info();
            model.branch_grant = entity.branch_grant;
            model.supcust_no = entity.supcust_no;
            model.sup_name = entity.sup_name;
            model.sup_man = entity.sup_man;
            model.mobile = entity.mobile;
            model.sup_tel = entity.sup_tel;
            model.sale_way = entity.sale_way;
            model.credit_amt = entity.credit_amt;
            model.discount = entity.discount;
            model.backup_amt = entity.backup_amt;
            model.check_out_flag = entity.check_out_flag;
            model.acc_level = entity.acc_level;
            model.oper_id = entity.oper_id;
            model.supcust_clsno = entity.supcust_clsno;
            model.po_cycle = entity.po_cycle;
            model.sup_acct_back = entity.sup_acct_back;
            model.sup_acct_no = entity.sup_acct_no;
            model.shopcard = entity.shopcard;
            model.sup_type = entity.sup_type;
            model.pay_flag = entity.pay_flag;
            model.sup_tax_no = entity.sup_tax_no;
            model.sup_acct_name = entity.sup_acct_name;
            model.order_flag = entity.order_flag;
            model.check_out_date = entity.check_out_date;
            model.check_out_day = entity.check_out_day;
            model.supcust_flag = entity.supcust_flag;
            model.trans_flag = entity.trans_flag;
            model.sub_no = entity.sub_no;
            Repository.t_bd_supcust_info.Add(model);
            // Save returns the number of affected rows, and a count below 1 is treated as failure.
            if (Repository.Save() < 1)
            {
                err = "保存失败";
                return false;
            }
            #endregion
            // On success err is left as the caller passed it.
            return true;
        }
        #endregion
    }
}
