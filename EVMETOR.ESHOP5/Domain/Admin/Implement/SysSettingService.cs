using System;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// 系统参数服务：参数存放在 t_sys_system(sys_var_id, sys_var_value)
    /// </summary>
    public class SysSettingService : ISysSettingService
    {
        public string GetSystemValByVarId(string varId, string defVal = null, bool fromCache = true)
        {
            t_sys_system sys = ConfigManager.GetConfig(varId, fromCache);
            if (sys == null || string.IsNullOrEmpty(sys.sys_var_value))
            {
                return defVal;
            }
            return sys.sys_var_value.Trim();
        }

        public string GetWxSystemValByVarId(string branchNo, string varId, string defaultVal = null)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                string val = rep.Database.SqlQuery<string>(
                    "select var_value from t_sys_branch_option where branch_no=@branch_no and var_id=@var_id",
                    new SqlParameter("@branch_no", branchNo ?? string.Empty),
                    new SqlParameter("@var_id", varId ?? string.Empty)).FirstOrDefault();
                return string.IsNullOrEmpty(val) ? defaultVal : val.Trim();
            }
        }

        public bool ShowSysVarId(string varId)
        {
            return GetSystemValByVarId(varId, "0") == "1";
        }

        public void SetSystemValByVarId(string varId, string varValue)
        {
            UpdateOrAddSystemValByVarId(new t_sys_system { sys_var_id = varId, sys_var_value = varValue });
        }

        public void UpdateSystemValByVarId(string varId, string varValue)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                t_sys_system sys = rep.t_sys_system.FirstOrDefault(t => t.sys_var_id == varId);
                if (sys == null)
                {
                    return;
                }
                sys.sys_var_value = varValue;
                rep.SaveChanges();
            }
        }

        public void UpdateOrAddSystemValByVarId(t_sys_system sys)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                t_sys_system old = rep.t_sys_system.FirstOrDefault(t => t.sys_var_id == sys.sys_var_id);
                if (old == null)
                {
                    // 新参数的名称缺省为参数号，版本标志为 "1"
                    rep.t_sys_system.Add(new t_sys_system
                    {
                        sys_var_id = sys.sys_var_id,
                        sys_var_name = string.IsNullOrEmpty(sys.sys_var_name) ? sys.sys_var_id : sys.sys_var_name,
                        sys_var_value = sys.sys_var_value,
                        sys_ver_flag = string.IsNullOrEmpty(sys.sys_ver_flag) ? "1" : sys.sys_ver_flag
                    });
                }
                else
                {
                    old.sys_var_value = sys.sys_var_value;
                    if (!string.IsNullOrEmpty(sys.sys_var_name))
                    {
                        old.sys_var_name = sys.sys_var_name;
                    }
                }
                rep.SaveChanges();
            }
        }

        public bool UsePriceDataAuthorization()
        {
            return ShowSysVarId("price_data_grant");
        }

        public bool IsProCodeOpen()
        {
            for (int i = 1; i <= 6; i++)
            {
                string name = GetSystemValByVarId("item_pro_code" + i, "0");
                if (name != "0")
                {
                    return true;
                }
            }
            return false;
        }

        public bool ItemBatch()
        {
            return ShowSysVarId("item_batch");
        }

        public bool IsCheckOverOrderIn()
        {
            return ShowSysVarId("check_over_order_in");
        }

        public int PopPageSizeSet()
        {
            return GetInt("pop_pagesize_set", 200);
        }

        public int ReportQueryDayRange()
        {
            return GetInt("rpt_query_day_range", 31);
        }

        public int SheetQueryDayRange()
        {
            return GetInt("sheet_query_day_range", 31);
        }

        public int PrintDetailFontSize()
        {
            return GetInt("print_detail_font_size", 12);
        }

        public string GetDateFormat()
        {
            return GetSystemValByVarId("date_format", "yyyy-MM-dd");
        }

        public string GetQtyFormat()
        {
            return DecimalFormat("qty_decimal");
        }

        public string GetPriceFormat()
        {
            return DecimalFormat("price_decimal");
        }

        public string GetAmountFormat()
        {
            return DecimalFormat("amt_decimal");
        }

        public string GetRateFormat()
        {
            return DecimalFormat("rate_decimal");
        }

        public int ItemNoSetting()
        {
            return GetInt("item_no_setting", 1);
        }

        public int ItemNameSetting()
        {
            return GetInt("item_name_setting", 1);
        }

        public int ItemSizeSetting()
        {
            return GetInt("item_size_setting", 1);
        }

        public int ItemSubnoSetting()
        {
            return GetInt("item_subno_setting", 1);
        }

        public GlobalSetting GetGlobalSetting()
        {
            return new GlobalSetting { use_price_data_authorization = UsePriceDataAuthorization() };
        }

        private int GetInt(string varId, int defaultVal)
        {
            int val;
            return int.TryParse(GetSystemValByVarId(varId), out val) ? val : defaultVal;
        }

        /// <summary>
        /// 按小数位数参数生成数字格式，如 2 位为 "0.00"，0 位为 "0"；未设置时保留 2 位
        /// </summary>
        private string DecimalFormat(string varId)
        {
            int digits = Math.Max(0, Math.Min(GetInt(varId, 2), 10));
            return digits == 0 ? "0" : "0." + new string('0', digits);
        }
    }
}
