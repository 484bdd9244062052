/*
 * Serves the admin operator area: login display data, notice tips, reading configuration values,
 * and making a QR code image of the mobile site address that is saved under the PhoneWeb image
 * folder. The constructor creates the domain services the other methods use. GetQrCode reads and
 * writes the "sys_mobile2_name" setting, so each call removes the image named by the previous call
 * before writing a new one. The rest of the file holds plain data carriers and two grid column
 * specs for the audit centre.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Data.SqlClient;
using JALVINO.Mall.Service;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public partial class OperAppService:BaseAppService
    {
        private Infrastructure.Repositories.EvmetorRepository _rep = new Infrastructure.Repositories.EvmetorRepository();
        /// <summary>
        /// Each instance builds its own repository and services; nothing here is shared between
        /// instances.
        /// </summary>
        public OperAppService()
        {
            this._operGrant = new Domain.Admin.Implement.OperGrantService();
            this._sysSet = new Domain.Admin.Implement.SysSettingService();
            this._tipMsg = new Domain.Admin.Implement.TipMessageService();
            this._homeSheet = new Domain.Admin.Implement.TipMessageService();
            this._logOut = new Domain.Admin.Implement.LoginService();
            this._operSrv = new Domain.Admin.Implement.OperService();
            // Must run after _sysSet is assigned, because the show-online service receives the
            // same settings service and repository instance.
            this._onlineShowWebService = new ShowOnlineWebThirdPartControlService(_rep, this._sysSet);
        }  

        /// <summary>
        /// Fills only custLogoImgPath, from the "SysMainPageLogo" database setting, and
        /// openEvmetorWeb; every other LoginInfoDOT property keeps its default here.
        /// </summary>
        public LoginInfoDOT GetLoginInfo()
        {
            LoginInfoDOT loginInfo = new LoginInfoDOT();

            loginInfo.custLogoImgPath = this.GetSystemValByVarId("SysMainPageLogo");
           loginInfo.openEvmetorWeb = _onlineShowWebService.CanShow();
            return loginInfo;
        } 

        /// <summary>
        /// Returns the first tip for the operator, or the first for menu_id when one is given, so
        /// list order decides which tip wins.
        /// </summary>
        public Domain.Admin.Contract.TipModData GetNoticeTip(string operId, string menu_id, string param)
        {
            Domain.Admin.Contract.TipModData result = new Domain.Admin.Contract.TipModData();
            List<Domain.Admin.Contract.TipModData> tips = _tipMsg.GetNoticeTip(operId);
            if (!string.IsNullOrEmpty(menu_id)) {
                tips = tips.Where(x => x.MenuID == menu_id).ToList();
            }
            if (tips != null && tips.Count > 0)
            {
                result = tips[0];
            }
            else
            {
                result.MenuID = menu_id;
                result.IsShow = false;
            }
            return result;
        }


        #region 个人中心

         private readonly static object _lock = new object();

        /// <summary>
        /// Reads the whole setting row through ConfigManager, whereas GetSystemValByVarId below
        /// returns only its value as a string.
        /// </summary>
        private t_sys_system GetSystemSettingByVarId(string varId)
        {
            var system = ConfigManager.GetConfig(varId, false);
            return system;
        }
      
        //获取配置参数

        public string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            // When the setting has no value, defaultVal is returned; with no argument that default
            // is null.
            return ConfigManager.GetDBConfig<string>(varId, defaultVal);
        }

      
        /// <summary>
        ///  生成手机端二维码图片并保存文件名
        /// </summary>
        /// <returns></returns>
        public string GetQrCode(String operId) 
        {
            // A configured mobile address takes priority; the request address is used only when
            // this setting is empty.
            string url = GetSystemValByVarId("sys_mobile2_rul");
            if (string.IsNullOrEmpty(url))
            {
                string noWwwurl = HttpContext.Current.Request.Url.AbsoluteUri;
                // Keeps everything before the first "api" in the current request address,
                // lowercased, so an admin API call on a host maps to that host's
                // "phoneweb2/Index.html" page.
                string b = noWwwurl.Substring(0, noWwwurl.IndexOf("api")).Trim().ToLower();

                int nLeng = noWwwurl.IndexOf("api");
                if (nLeng > 0)
                {
                    url = b.Substring(0, nLeng).Trim().ToLower() + "phoneweb2/Index.html";
                }
                else
                {
                    // An empty string tells the caller that no address could be built and that no
                    // image or setting was written.
                    return ""; //没有解析出地址
                }
            }


            // This key holds the file name written by the previous call, which makes the delete
            // below remove the old image.
            string memberQR = GetSystemValByVarId("sys_mobile2_name");
            // An empty stored name falls back to the default image name.
            string wechatPayName = memberQR == "" ? "PhoneWeb2.png" : memberQR;

            // Relative to the current request's mapped path, so where the file lands depends on
            // where the request was served from.
            string filePath = "../../PhoneWeb/image/";

            FileInfo fi = new FileInfo(HttpContext.Current.Server.MapPath(filePath + wechatPayName));
            if (fi.Exists)
            {
                File.Delete(HttpContext.Current.Server.MapPath(filePath + wechatPayName));
            }

            // The operator id plus a 17-digit timestamp to the millisecond keeps names distinct;
            // for operId "1001" the name is "1001", then the timestamp digits, then
            // "PhoneWeb2.png".
            string newFileName = operId + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "PhoneWeb2.png";
            string newFilePath = HttpContext.Current.Server.MapPath(filePath + newFileName);

            try
            {
                // Error correction level L gives the densest code for the URL length but the least
                // tolerance to damage.
                Gma.QrCodeNet.Encoding.QrEncoder qrEncoder = new Gma.QrCodeNet.Encoding.QrEncoder(Gma.QrCodeNet.Encoding.ErrorCorrectionLevel.L);
                Gma.QrCodeNet.Encoding.QrCode qrCode = new Gma.QrCodeNet.Encoding.QrCode();
                qrEncoder.TryEncode(url, out qrCode);

                // Each QR module is drawn 5 pixels square in black on white, with a two-module
                // quiet zone around the symbol.
                Gma.QrCodeNet.Encoding.Windows.Render.GraphicsRenderer renderer = new Gma.QrCodeNet.Encoding.Windows.Render.GraphicsRenderer(new Gma.QrCodeNet.Encoding.Windows.Render.FixedModuleSize(5, Gma.QrCodeNet.Encoding.Windows.Render.QuietZoneModules.Two), System.Drawing.Brushes.Black, System.Drawing.Brushes.White);
                using (FileStream stream = new FileStream(newFilePath, FileMode.Create))
                {
                    renderer.WriteToStream(qrCode.Matrix, System.Drawing.Imaging.ImageFormat.Png, stream);
                }
            }
            catch (System.Exception ex)
            {
                newFileName = "";
                throw ex;
            }

            // Records the new file name under the same key read above, so the next call will
            // delete this image.
            var entity = new t_sys_system();
            entity.sys_var_id = "sys_mobile2_name";
            entity.sys_var_value = newFileName;
            entity.is_changed = "否";
            entity.sys_ver_flag = "1";
            _sysSet.UpdateOrAddSystemValByVarId(entity);

            return newFileName;
        }

        #endregion
    }   

    /// <summary>
    /// Carries what the admin login page shows: logo, version, operator, branch and lock details.
    /// </summary>
    public class LoginInfoDOT
    {
        public string logoImgPath { get; set; }

        public string softwareVersion { get; set; }

        public string custLogoImgPath { get; set; }
        public string operName { get; set; }

        public string operId { get; set; }

        public string branchName { get; set; }

        public string lockKey { get; set; }

        public bool openEvmetorWeb { get; set; }

        /// <summary>
        /// 是否demo版
        /// </summary>
        public bool isDemo { get; set; }

        /// <summary>
        /// 锁定的用户ID
        /// </summary>
        public string lockCustomer { get; set; }
    }

    /// <summary>
    /// Menu tree node: a new node opens with type "S", has an empty child list rather than null,
    /// and counts as granted until set otherwise.
    /// </summary>
    public class ModuMenuDTO
    {
        private string _menu_id;

        public string menu_id
        {
            get { return _menu_id; }
            set { _menu_id = value; }
        }
        private string _menu_name;

        public string menu_name
        {
            get { return _menu_name; }
            set { _menu_name = value; }
        }
        private string _menu_code;

        public string menu_code
        {
            get { return _menu_code; }
            set { _menu_code = value; }
        }
        private string _menu_type;

        public string menu_type
        {
            get { return _menu_type; }
            set { _menu_type = value; }
        }
        private string _open_type = "S";

        public string open_type
        {
            get { return _open_type; }
            set { _open_type = value; }
        }
        private string _open_parameter;

        public string open_parameter
        {
            get { return _open_parameter; }
            set { _open_parameter = value; }
        }
        /// <summary>
        /// Initialised so code can add children without a null check.
        /// </summary>
        private List<ModuMenuDTO> _sub_menus = new List<ModuMenuDTO>();
        public List<ModuMenuDTO> sub_menus
        {
            get { return _sub_menus; }
            set { _sub_menus = value; }
        }
        /// <summary>
        /// Defaults to granted, so a node is visible unless the grant check turns it off.
        /// </summary>
        private bool _is_grant = true;
        public bool is_grant
        {
            get { return _is_grant; }
            set { _is_grant = value; }
        }
    }

    public class HomeDisplayBranchDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string trade_type { get; set; }
    
    }

    public class MenuDTO
    {
        public string menu_id { get; set; }
        public string menu_name { get; set; }
        public string menu_code { get; set; }
        public string menu_type { get; set; }
        public string open_type { get; set; }
        
      
    }

    /// <summary>
    /// One row of counts grouped by day and hour.
    /// </summary>
    public class ChartTimeSaleRptDTO
    {
        public int aDay { get; set; }
        public int aHour { get; set; }
        public int aCount { get; set; }
    }

    /// <summary>
    /// Today's and yesterday's counts per hour for a sales chart.
    /// </summary>
    public class ChartTimeSaleDTO
    {
        public int[] TodaySale { get; set; }
    
        public int[] YesterdaySale { get; set; }

        public ChartTimeSaleDTO()
        {
            // 25 slots, so any hour value from 0 to 24 can be used directly as an index.
            TodaySale = new int[25];
            YesterdaySale = new int[25];
        }
    }

    /// <summary>
    /// Supplies the audit centre grid columns for customer documents: amount, with the "amount"
    /// formatter, then customer number and name, in orderIndex 1 to 3.
    /// </summary>
    public class AuditCenterCustomerInfoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            // An empty operId appears to make these the shared defaults rather than one operator's
            // layout.
            t_sys_grid_column_setting col1=new t_sys_grid_column_setting{
                flag="AuditCenter", field= "sheet_amt", title= "单据金额", width=110, align= "center", halign="center", formatter="amount", editor="", sortable="0", hidden="0", checkbox="", isPrint="1", styler="", orderIndex= 1, operId="" 
            };
             t_sys_grid_column_setting col2=new t_sys_grid_column_setting{
                flag="AuditCenter", field= "supcust_no", title= "客户编号", width=100, align= "left", halign="center", formatter="", editor="", sortable="0", hidden="0", checkbox="", isPrint="1", styler="", orderIndex= 2, operId="" 
            };
             t_sys_grid_column_setting col3=new t_sys_grid_column_setting{
                flag="AuditCenter", field= "supcust_name", title= "客户名称", width=120, align= "left", halign="center", formatter="", editor="", sortable="0", hidden="0", checkbox="", isPrint="1", styler="", orderIndex= 3, operId="" 
            };
            cols.Add(col1);
            cols.Add(col2);
            cols.Add(col3);
        }
    }

    /// <summary>
    /// Same three columns as the customer spec under the same "AuditCenter" flag; only the titles
    /// differ, naming supplier number and supplier name.
    /// </summary>
    public class AuditCenterSupplyInfoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting
            {
                flag = "AuditCenter",
                field = "sheet_amt",
                title = "单据金额",
                width = 110,
                align = "center",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 1,
                operId = ""
            };
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting
            {
                flag = "AuditCenter",
                field = "supcust_no",
                title = "供应商编号",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 2,
                operId = ""
            };
            t_sys_grid_column_setting col3 = new t_sys_grid_column_setting
            {
                flag = "AuditCenter",
                field = "supcust_name",
                title = "供应商名称",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            cols.Add(col1);
            cols.Add(col2);
            cols.Add(col3);
        }
    }

    /// <summary>
    /// One audit step of a flow: whether it is audited, whether it passed, and a note.
    /// </summary>
    public class AuditFlowDTO : BaseEntityDTO
    {
        public decimal flow_id { get; set; }
        public string is_audited { get; set; }
        public string is_pass { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// Audit node set for a document type, keyed by sheet_id and au_id.
    /// </summary>
    public class AuditNodeSetDTO : BaseEntityDTO
    {
        public string sheet_id { get; set; }
        public string sheet_name { get; set; }
        public int au_id { get; set; }
        public string is_pointed { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// Operator assigned to an audit node; check_amt is nullable, so a node may carry no amount
    /// limit.
    /// </summary>
    public class AuditOperSetDTO : BaseEntityDTO
    {
        public string sheet_id { get; set; }
        public int au_id { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public decimal? check_amt { get; set; }
    }

    /// <summary>
    /// Menu id and name pair.
    /// </summary>
    public class ShootMenuDTO
    {
        public string menuId { get; set; }
        public string menuName { get; set; }
    }

    /// <summary>
    /// Logo file location and name.
    /// </summary>
    public class DCLogoDTO
    {
        public string LogoPath { get; set; }

        public string LogoName { get; set; }
    }

}
