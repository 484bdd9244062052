/*
 * Looks up reference data for the shop application: deduct types by number fragment, phone
 * pictures by position, supcust class rows by flag, and a single code computed by a database
 * function. It also reads a configuration switch for wap registration. The deduct-type lookup and
 * both area lookups collect filter expressions in a list and pass them, with a sort key, to
 * Repository.Query. They then project the rows to DTOs and materialize them with ToList. The two
 * area lookups differ only in the flag value, and they pass paging arguments and an out total
 * straight through to the repository.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : Core.BaseAppService
    {
        /// <summary>
        /// 据扣手,例如'dk'
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<DeductTypeDTO> QueryDeductTypesById(string id, string tradeVersions)
        {
            // An empty or whitespace-only id returns null rather than an empty list, so callers
            // must check for null.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            else
            {
                var lambdas = new List<Expression<Func<t_vip_saleman_deduct_type, bool>>>();
                // The trimmed id is tested as a substring, so "dk" matches any deduct_no that
                // contains "dk" anywhere.
                lambdas.Add((e) => e.deduct_no.Contains(id.Trim()));
                // Deduct number "0002" is excluded unless tradeVersions is exactly "2"; with "2"
                // it can appear in the results.
                if (tradeVersions != "2")//入库扣手不是礼券
                {
                    lambdas.Add((e) => e.deduct_no != "0002");
                }
                var deducts = Repository.Query<t_vip_saleman_deduct_type, string>(lambdas, e => e.deduct_no, true);
                var dtos = deducts.Select(o => new DeductTypeDTO()
                {
                    id = o.deduct_no,
                    name = o.deduct_name
                });
                return dtos.ToList();

            }
        }

        public List<PhonePicture> QueryPhonePicture(Dictionary<string,object> queryParams)
        {
            // The position value is read through a dynamic ToObject<string> call, so the stored
            // object must expose that method at runtime; a missing key leaves position empty and
            // skips the filter.
            string position = queryParams.ContainsKey("position") ? ((dynamic)queryParams["position"]).ToObject<string>() : "";
            var phonepictures = Repository.t_bd_phone_pitures.AsQueryable();
            if (!string.IsNullOrEmpty(position))
            {
                phonepictures = phonepictures.Where(e => e.position == position);
            }
            // Ordering is applied after the optional position filter and before projection, so the
            // whole query is built before ToList runs it.
            var orderedphonepictures = phonepictures.OrderBy(c => c.sort);
            var pics = orderedphonepictures.Select(c => new PhonePicture()
            {
                Id = c.Id,
                Name = c.name,
                Sort = c.sort,
                Position = c.position,
                PituresPath = c.pitures_path,
                OperDate = c.oper_date,
                OperId = c.oper_id
            });
            return pics.ToList();
        }

        /// <summary>
        /// wap销售端注册配置开关
        /// </summary>
        /// <returns></returns>
        public bool WapRegisterService()
        {
            var flag = false;
            //读取系统配置
            var sysConfig = ConfigManager.GetConfig("vafunc_26", false);
            // The flag is set only when config vafunc_26 exists and holds a non-blank value.
            if (sysConfig != null && !string.IsNullOrWhiteSpace(sysConfig.sys_var_value))
            {
                flag = true;
            }
            // The method returns false only outside demo mode with no configured value; demo mode
            // alone, or a configured value alone, gives true.
            if (!GlobalContext.Gvar.IsDemo && !flag)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 区域(供应商)查询
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="strQuery"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<SupplyAreaDTO> QuerySupplyAreas(string pid, string strQuery, int? pageIndex, int? pageSize, out int total)
        {
            var lambdas = new List<Expression<Func<t_bd_supcust_cls, bool>>>();
            // Only rows with flag "S" are returned; QueryCustomerAreas is the same query with "C".
            lambdas.Add(p => p.supcust_flag == "S");
            // A non-blank search term is matched against both the class number and the class name.
            if (!string.IsNullOrEmpty(strQuery.Trim()))
                lambdas.Add(p => p.supcust_clsno.Contains(strQuery.Trim())
                              || p.supcust_clsname.Contains(strQuery.Trim()));

            if (!string.IsNullOrEmpty(pid.Trim()))
            {
                // Emptiness is tested on the trimmed pid, but the comparison uses pid as passed.
                lambdas.Add(p => p.supcust_cls_parent == pid);
            }
            var items = Repository.Query<t_bd_supcust_cls, string>(lambdas, e => e.supcust_clsno, true, pageIndex, pageSize, out total);
            // The id is trimmed only at the end and the name on both sides, so "01  " becomes
            // "01".
            var dtos = items.Select(t => new SupplyAreaDTO()
            {
                id = t.supcust_clsno.TrimEnd(),
                name = t.supcust_clsname.Trim()
            });

            return dtos.ToList();
        }

        /// <summary>
        /// 区域(客户)查询
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="strQuery"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<SupplyAreaDTO> QueryCustomerAreas(string pid, string strQuery, int? pageIndex, int? pageSize, out int total)
        {
            var lambdas = new List<Expression<Func<t_bd_supcust_cls, bool>>>();
            // This is the same query as the supplier lookup, but it keeps only rows with flag "C".
            lambdas.Add(p => p.supcust_flag == "C");
            if (!string.IsNullOrEmpty(strQuery.Trim()))
                lambdas.Add(p => p.supcust_clsno.Contains(strQuery.Trim())
                              || p.supcust_clsname.Contains(strQuery.Trim()));

            if (!string.IsNullOrEmpty(pid.Trim()))
            {
                lambdas.Add(p => p.supcust_cls_parent == pid);
            }
            var items = Repository.Query<t_bd_supcust_cls, string>(lambdas, e => e.supcust_clsno, true, pageIndex, pageSize, out total);
            var dtos = items.Select(t => new SupplyAreaDTO()
            {
                id = t.supcust_clsno.TrimEnd(),
                name = t.supcust_clsname.Trim()
            });

            return dtos.ToList();
        }

        public List<string> GetChineseCap(string strchar)
        {
            List<string> strReturn = new List<string>();
            try
            {
                string sqlchinese = string.Empty;
                // The text after the function call is a column alias, and with no FROM clause the
                // query yields a single row.
                sqlchinese = "select top 1 dbo.f_get_zjm(@strchar)sysobjects";

                string strchinese = "";
                System.Data.SqlClient.SqlCommand commandchinese = new System.Data.SqlClient.SqlCommand(sqlchinese, new System.Data.SqlClient.SqlConnection(this.Repository.Database.Connection.ConnectionString));
                // The command may run up to 360 seconds before it times out.
                commandchinese.CommandTimeout = 360;
                commandchinese.Parameters.Add(new System.Data.SqlClient.SqlParameter("@strchar", strchar));
                DataSet dsetchinese = new DataSet();
                System.Data.SqlClient.SqlDataAdapter dadaptchinese = new System.Data.SqlClient.SqlDataAdapter(commandchinese);
                dadaptchinese.Fill(dsetchinese);

                if (dsetchinese != null && dsetchinese.Tables.Count > 0 && dsetchinese.Tables[0] != null && dsetchinese.Tables[0].Rows.Count > 0)
                {
                    strchinese = dsetchinese.Tables[0].Rows[0][0].ToString().Trim();
                    // Results longer than 10 characters are cut to their first 10; for example, a
                    // 14-character code keeps characters 0 to 9.
                    if (strchinese.Length > 10)
                    {
                        strchinese = strchinese.Substring(0, 10);
                    }

                }
                // A string is added even when no row came back, so success always yields exactly
                // one item, possibly empty.
                strReturn.Add(strchinese);
            }
            catch (Exception)
            {
            }


            // Any exception leaves the list with zero items, which lets callers tell failure apart
            // from an empty result.
            return strReturn;
        }

    }
}
