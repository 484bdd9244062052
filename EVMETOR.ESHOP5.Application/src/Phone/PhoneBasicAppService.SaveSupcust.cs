/*
 * Saves a new supplier row from a SupcustDTO and reports any failure through err with a false
 * return. It first fills in defaults: the settlement date and day, the granting branch, the
 * supplier flag and the mnemonic code. If the bi_auto_sup_set setting asks for it, it then
 * generates a supplier code. Next it checks the required fields, phone formats and duplicates,
 * then maps the DTO onto t_bd_supcust_info and saves. Code generation must run before the
 * required-code and duplicate-code checks, because a generated code is what those checks see.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Common;
using System.Text;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class PhoneBasicAppService : BaseAppService
    {
        #region 供应商保存
        /// <summary>
        /// 供应商保存
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool SaveSupcust(SupcustDTO entity, ref string err)
        {
            // check_out_date is kept only when check_out_flag is "3" and check_out_day only when
            // it is "2"; the other one becomes 30. With flag "2", for example, the date becomes 30
            // and the given day is kept.
            entity.check_out_date = entity.check_out_flag == "3" ? entity.check_out_date : 30;
            entity.check_out_day = entity.check_out_flag == "2" ? entity.check_out_day : 30;
            entity.branch_grant = GlobalContext.Gvar.LoginBranchNo;
            // "S" marks supplier rows in the shared table, and every lookup below filters on it.
            entity.supcust_flag = "S";
            entity.trans_flag = "0";
            if (string.IsNullOrWhiteSpace(entity.sub_no))
            {
                // The mnemonic sub_no comes from the database function dbo.f_get_zjm applied to
                // sup_name; if the query returns no row, FirstOrDefault leaves it null.
                var param = new SqlParameter("@sup_name", entity.sup_name);
                entity.sub_no = Repository.Database.SqlQuery<string>("select top 1 dbo.f_get_zjm(@sup_name)sysobjects", param).FirstOrDefault();
            }
            // The setting is read as four slash-separated parts: style, head, start value and
            // total length. An empty value or "0" turns auto-numbering off, so the caller's
            // supcust_no is used.
            var autoSupNo = GetSystemValByVarId("bi_auto_sup_set", "");
            if (autoSupNo != "" && autoSupNo != "0")
            {
                // Both numbering styles reject a blank supcust_clsno here, before any code is
                // generated.
                if (string.IsNullOrWhiteSpace(entity.supcust_clsno))
                {
                    err = "自动生成编码模式下区域必填";
                    return false;
                }
                var attr = autoSupNo.Split('/');
                string style = attr[0];//cls:单据头加类别编码+序号,gd:固定头加序号
                string head = attr[1];//头
                string head2 = attr[2];//起始数
                string len = attr[3];//长度

                StringBuilder sb = new StringBuilder();
                // In the gd style the prefix is the head text itself, and the query takes the
                // largest existing supplier code with that prefix and exactly len characters.
                if (style == "gd")
                {
                    sb.Append("select Max (supcust_no) ");
                    sb.Append(" FROM t_bd_supcust_info ");
                    sb.Append("WHERE supcust_flag='S' and supcust_no Like @prefix + '%' AND Len ( supcust_no ) = @len");
                    string result = Repository.Database.SqlQuery<string>(sb.ToString(), new SqlParameter("@prefix", head), new SqlParameter("@len", SIConverter.TryInt(len))).FirstOrDefault();
                    if (result != null)
                    {
                        int head2Int = SIConverter.TryInt(head2);
                        do
                        {
                            // The numeric part after the prefix is increased by the start value,
                            // then by one more on each pass, until no supplier has the code. For
                            // example, head "S", len 6, start 1 and max "S00012" give "S00013",
                            // then "S00014" if that is taken.
                            int newSupcustNo = SIConverter.TryInt(result.ToString().Substring(head.Length)) + head2Int;
                            entity.supcust_no = head + (newSupcustNo).ToString().PadLeft(SIConverter.TryInt(len) - head.Length, '0');
                            head2Int = head2Int + 1;
                        } while (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "S"));
                    }
                    else
                    {
                        // With no existing match, numbering begins at 1 and the start value is not
                        // used; head "S" and len 6 give "S00001".
                        entity.supcust_no = head + "1".PadLeft(SIConverter.TryInt(len) - head.Length, '0');
                    }

                }
                else if (style == "cls")
                {
                    string clsHead = entity.supcust_clsno;
                    // In the cls style head is a length. The area code is left-padded with zeros
                    // and then cut to that many characters, so with head "2", "5" becomes "05" and
                    // "0103" becomes "01".
                    if (clsHead.Length < SIConverter.TryInt(head))
                    {
                        clsHead = clsHead.PadLeft(SIConverter.TryInt(head), '0');
                    }
                    clsHead = clsHead.Substring(0, SIConverter.TryInt(head));
                    sb.Append("select Max (supcust_no) ");
                    sb.Append(" FROM t_bd_supcust_info ");
                    sb.Append("WHERE supcust_flag='S' and supcust_no Like @prefix + '%' AND Len ( supcust_no ) = @len");
                    string result = Repository.Database.SqlQuery<string>(sb.ToString(), new SqlParameter("@prefix", clsHead), new SqlParameter("@len", SIConverter.TryInt(len))).FirstOrDefault();
                    if (result != null)
                    {
                        int head2Int = SIConverter.TryInt(head2);
                        do
                        {
                            // The suffix is read after the first head characters of the max code;
                            // with clsHead "01", len 6, start 1 and max "010007", the new code is
                            // "010008".
                            int newSupcustNo = SIConverter.TryInt(result.ToString().Substring(SIConverter.TryInt(head))) + head2Int;
                            entity.supcust_no = clsHead + (newSupcustNo).ToString().PadLeft(SIConverter.TryInt(len) - SIConverter.TryInt(head), '0');
                            head2Int = head2Int + 1;
                        } while (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "S"));
                    }
                    else
                    {
                        entity.supcust_no = clsHead + "1".PadLeft(SIConverter.TryInt(len) - SIConverter.TryInt(head), '0');
                    }
                }
            }

            // Without auto-numbering, the caller must have supplied the code.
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
            // The mobile number must begin with 1 followed by ten digits; the pattern is anchored
            // only at the start.
            if (!string.IsNullOrWhiteSpace(entity.mobile) && !Regex.IsMatch(entity.mobile, @"^[1]\d{10}"))
            {
                err = "手机号格式不正确";
                return false;
            }
            // This accepts an 11-digit run anywhere in the text. Otherwise the whole text must be
            // a 7–8 digit number, optionally with a 3–4 digit area code before it and a 1–4 digit
            // extension after it, as in "0755-12345678-123".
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

            if (entity.sale_way == "F")
            {
                // For sale_way "F" the discount must be above 0 and no more than 1.
                if (entity.discount > 1 || entity.discount <= 0)
                {
                    err = "联营扣率必须大于0且小于1";
                    return false;
                }
            }

            // Duplicates are checked only among supplier rows, so the same code on a row with
            // another flag does not block the save.
            if (Repository.t_bd_supcust_info.Any(p => p.supcust_no == entity.supcust_no && p.supcust_flag == "S"))
            {
                err = "已存在相同编码的供应商";
                return false;
            }


            // Business-licence uniqueness applies only when wm_shop_card is "1" and a licence is
            // given.
            if (GetSystemValByVarId("wm_shop_card", "0") == "1" && !string.IsNullOrWhiteSpace(entity.shopcard))
            {
                if (Repository.t_bd_supcust_info.Any(p => p.shopcard == entity.shopcard && p.supcust_flag == "S"))
                {
                    err = "已存在相同的营业执照号";
                    return false;
                }
            }
            // Name uniqueness applies only when bi_sup_repeat_set is "1".
            if (GetSystemValByVarId("bi_sup_repeat_set", "0") == "1" && !string.IsNullOrWhiteSpace(entity.sup_name))
            {
                if (Repository.t_bd_supcust_info.Any(p => p.sup_name == entity.sup_name && p.supcust_flag == "S"))
                {
                    err = "已存在相同的名称";
                    return false;
                }
            }
            if (!string.IsNullOrWhiteSpace(entity.oper_id))
            {

                // The salesperson must exist with oper_status "正常".
                if (!Repository.t_sys_operator.Any(p => p.oper_id == entity.oper_id && p.oper_status == "正常"))
                {
                    err = "业务员不存在";
                    return false;
                }
            }
            if (!string.IsNullOrWhiteSpace(entity.supcust_clsno))
            {
                // TrimEnd with an empty array strips trailing whitespace from the stored class
                // code, so padded values still match the trimmed input.
                if (!Repository.t_bd_supcust_cls.Any(p => p.supcust_clsno.TrimEnd(new char[] { }) == entity.supcust_clsno && p.supcust_flag == "S"))
                {
                    err = "区域不存在";
                    return false;
                }
            }
            // The remaining DTO fields, such as backup_amt and po_cycle, are copied as given
            // without checks.
            var model = new t_bd_supcust_info()
            {
                branch_grant = entity.branch_grant,
                supcust_no = entity.supcust_no,
                sup_name = entity.sup_name,
                sup_man = entity.sup_man,
                mobile = entity.mobile,
                sup_tel = entity.sup_tel,
                sale_way = entity.sale_way,
                discount = entity.discount,
                backup_amt = entity.backup_amt,
                check_out_flag = entity.check_out_flag,
                acc_level = entity.acc_level,
                oper_id = entity.oper_id,
                supcust_clsno = entity.supcust_clsno,
                po_cycle = entity.po_cycle,
                sup_acct_back = entity.sup_acct_back,
                sup_acct_no = entity.sup_acct_no,
                shopcard = entity.shopcard,
                sup_type = entity.sup_type,
                sup_tax_no = entity.sup_tax_no,
                sup_acct_name = entity.sup_acct_name,
                order_flag = entity.order_flag,
                check_out_date = entity.check_out_date,
                check_out_day = entity.check_out_day,
                supcust_flag = entity.supcust_flag,
                trans_flag = entity.trans_flag,
                sub_no = entity.sub_no,
            };
            Repository.t_bd_supcust_info.Add(model);
            // A return of less than one from Save means no row was written.
            if (Repository.Save() < 1)
            {
                err = "保存失败";
                return false;
            }
            // Returns true only after every check has passed and the row has been stored.
            return true;
        }
        #endregion
    }
}
