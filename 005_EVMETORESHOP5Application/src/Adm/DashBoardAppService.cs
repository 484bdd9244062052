using Evmetor.Payments.MobileValue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.IO;
using EVMETOR.ESHOP5.PublicComponent.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using EVMETOR.ISHOP.BLL;
using System.Data.SqlClient;
using JALVINO.Mall.Service;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public partial class OperAppService:BaseAppService
    {
        private Infrastructure.Repositories.EvmetorRepository _rep = new Infrastructure.Repositories.EvmetorRepository();
        private Domain.Admin.Contract.IOperGrantService _operGrant;
        private Domain.Admin.Contract.ISysSettingService _sysSet;
        private Domain.Admin.Contract.ITipMessageService _tipMsg;
        private Domain.Admin.Contract.IHomeSheetService _homeSheet;
        private Domain.Admin.Contract.ILogOutService _logOut;
        private Domain.Admin.Contract.IOperService _operSrv;
        private ShowOnlineWebThirdPartControlService _onlineShowWebService;
        public OperAppService()
        {
            this._operGrant = new Domain.Admin.Implement.OperGrantService();
            this._sysSet = new Domain.Admin.Implement.SysSettingService();
            this._tipMsg = new Domain.Admin.Implement.TipMessageService();
            // The home-sheet service uses the same implementation class as the tip-message
            // service, as a separate instance.
            this._homeSheet = new Domain.Admin.Implement.TipMessageService();
            this._logOut = new Domain.Admin.Implement.LoginService();
            this._operSrv = new Domain.Admin.Implement.OperService();
            // Decides whether the online web entry is shown. It shares the repository and
            // system-setting service with this class.
            this._onlineShowWebService = new ShowOnlineWebThirdPartControlService(_rep, this._sysSet);
        }  

        public List<Domain.Admin.Contract.OperationRights> GetMenuById(string operId, string tradeType)
        {
            //取操作员对应的权限
            return _operGrant.GetOperationRights(operId, tradeType);
        }

        public List<Domain.Admin.Contract.OperationRights> GetMenuByMenuIds(List<string> menuIds, string operId, string tradeType)
        {
            //取操作员对应的权限
            return _operGrant.GetOperationRights(menuIds, operId, tradeType);
        }

        public LoginInfoDOT GetLoginInfo()
        {
            LoginInfoDOT loginInfo = new LoginInfoDOT();

            // The custom logo path comes from setting SysMainPageLogo.
            loginInfo.custLogoImgPath = this.GetSystemValByVarId("SysMainPageLogo");
           loginInfo.openEvmetorWeb = _onlineShowWebService.CanShow();
            return loginInfo;
        } 

        public Domain.Admin.Contract.MailMsgData GetMailMsg(string operId, string tradeType, string branch, bool isArea, string branchArea)
        {
            return _tipMsg.GetMailMsgs(operId, tradeType, branch,  isArea, branchArea);
        }

        public List<Domain.Admin.Contract.TipModData> GetNoticeTip(string operId, string branch,string tradeType,string  dataGrant,  string dataItemClsv,string  dataItemBrandv,bool isArea, string branchAreav)
        {
            var tip= _tipMsg.GetNoticeTip(operId,  branch,tradeType,dataGrant,dataItemClsv,dataItemBrandv,isArea, branchAreav);
            return tip;
        }

        public List<Domain.Admin.Contract.TipModData> GetNoticeTip(string operId)
        {
            var tip = _tipMsg.GetNoticeTip(operId);
            return tip;
        }
        /// <summary>
        /// Returns the first tip for the operator, narrowed to menu_id when one is given. If
        /// nothing matches, it returns a placeholder with IsShow=false so callers always get an
        /// object.
        /// </summary>
        public Domain.Admin.Contract.TipModData GetNoticeTip(string operId, string menu_id, string param)
        {
            Domain.Admin.Contract.TipModData result = new Domain.Admin.Contract.TipModData();
            List<Domain.Admin.Contract.TipModData> tips = _tipMsg.GetNoticeTip(operId);
            // An empty menu_id skips the filter, so the first tip of any menu is returned.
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

        public List<Domain.Admin.Contract.TipModData> GetUnApproveSheetTip(string operId, string branch, string tradeType, string dataGrant, string dataItemClsv, string dataItemBrandv, bool isArea, string branchAreav)
        {
            var tip = _tipMsg.GetUnApproveSheetTip(operId, branch,tradeType,dataGrant,dataItemClsv,dataItemBrandv,isArea, branchAreav);
            return tip;
        }

        public List<Domain.Admin.Contract.TipModData> GetUnApproveSheetTip(string operId)
        {
            var tip = _tipMsg.GetUnApproveSheetTip(operId);
            return tip;
        }

        public Domain.Admin.Contract.SaleStatistic GetHomeSaleSheet(DateTime beginDate, DateTime endDate,string branchNo)
        {
            var sheetSale = _homeSheet.SaleStatistics(beginDate, endDate,branchNo);

            return sheetSale;
        }

        /// <summary>
        /// Returns home-page sales figures for the operator and date flag, with fields cleared
        /// according to the operator's price rights.
        /// </summary>
        public Domain.Admin.Contract.SaleStatistic GetHomeSaleSheet(string operId, string dateFlag, string branchNo)
        {
            if (string.IsNullOrEmpty(operId) || string.IsNullOrEmpty(dateFlag))
            {
                return new Domain.Admin.Contract.SaleStatistic() { };
            }

            // GetOperator is assumed to return a record; a null result would throw on the next
            // line.
            var oper = _operSrv.GetOperator(operId);
            // An operator whose home_data_flag is "0" gets an empty statistic. Empty operId or
            // dateFlag also return one before any lookup is made.
            if (oper.home_data_flag == "0")
            {
                return new Domain.Admin.Contract.SaleStatistic() { };
            }

            var sheetSale = _homeSheet.SaleStatistics(operId, dateFlag, branchNo);


            var grantService = new Domain.Admin.Implement.OperGrantService();
            var grantPriceDatas = grantService.GetPriceRights(operId);
            // Price rights are checked per operator. The profit figure is zeroed unless the rights
            // contain NoWholesale or NoRetail. The amount is zeroed unless they contain
            // NoWholesale or NoCostPrice. Math.Round(0m, 2) simply yields 0.00.
            if (!grantPriceDatas.Contains(Domain.Admin.Contract.PriceGrantType.NoWholesale)
               && !grantPriceDatas.Contains(Domain.Admin.Contract.PriceGrantType.NoRetail))
            {
                sheetSale.SaleSaleProfitAmt = Math.Round(0m, 2);
            }

            if (!grantPriceDatas.Contains(Domain.Admin.Contract.PriceGrantType.NoWholesale)
               && !grantPriceDatas.Contains(Domain.Admin.Contract.PriceGrantType.NoCostPrice))
            {
                sheetSale.SaleAmt = Math.Round(0m, 2);
            }

            return sheetSale;
        }

        public Domain.Admin.Contract.GrantBranch GetGrantBranch(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            var grantBranch = _operGrant.GetGrantBranch(operId, loginBranchNo,isAreaOper, branchAreaNo);

            return grantBranch;
        }

        public Domain.Admin.Contract.GrantBranch GetGrantBranch1(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo, string type="-1")
        {
            var grantBranch = _operGrant.GetGrantBranch1(operId, loginBranchNo, isAreaOper, branchAreaNo,type);

            return grantBranch;
        }
        public void RecordLastOperTime(string operId)
        {
            _logOut.RecordLastTime(operId);
        }

        public t_sys_customer GetRegisterCustomer()
        {
           // Returns the first customer row, or null when the table is empty.
           return Repository.t_sys_customer.FirstOrDefault();
        }

        /// <summary>
        /// Builds per-hour counts of distinct sale flows for yesterday and today, limited to
        /// sell_way A, B and C and to the branches the operator may see.
        /// </summary>
        public ChartTimeSaleDTO GetTimeSaleForChart(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            ChartTimeSaleDTO rt = new ChartTimeSaleDTO();
            // Each query groups by hour and shifts it by one, so aHour runs 1..24 and index 0 of
            // the result arrays stays unused. aDay tags the row: -1 is yesterday, 1 is today. The
            // {0} slot takes the same branch filter in both halves, so both days are always
            // filtered alike.
            string strsql = @"select aDay=-1, aHour = DATEPART(hh,oper_date)+1,aCount = count(distinct flow_no)
                        from   t_rm_saleflow
                        where  
                        sell_way in ('A','B','C') 
                        and (oper_date BETWEEN @ytbeginDate and @ytendDate ) 
                        {0}
                        group by DATEPART(hh,oper_date)
                        union all
                        select aDay=1, aHour = DATEPART(hh,oper_date)+1,count = count(distinct flow_no) 
                        from   t_rm_saleflow
                        where  
                        sell_way in ('A','B','C') 
                        and (oper_date BETWEEN @tdbeginDate and @tdendDate ) 
                        {0}
                        group by DATEPART(hh,oper_date)";
            
           // Yesterday's window is 00:00:00 to 23:59:59 of the day before the local server date.
           // BETWEEN is inclusive at both ends, so a sale stamped in the last fraction of a second
           // after 23:59:59 falls outside both days.
           DateTime ytbeginDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00"));
           DateTime ytendDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59"));
           DateTime tdbeginDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
           DateTime tdendDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));

           Domain.Admin.Contract.GrantBranch grantBranch = GetGrantBranch2(operId, loginBranchNo,isAreaOper, branchAreaNo, "0");
           string branchNo = null;

           if (!grantBranch.IsAllBranch)
           {
               if (grantBranch.GrantBranchList.Count > 1)
               {
                   // Branch numbers are compared on their first four characters, so "0001A" and
                   // "0001B" both match a grant for "0001". The list form puts the grant condition
                   // text into the SQL directly, and only the single-branch form goes through a
                   // parameter.
                   strsql = string.Format(strsql, " and left(branch_no,4) in (" + grantBranch.GrantBranchConditionStr("", "branch_no") + ")");
               }
               else
               {
                   // With exactly one granted branch, @branchNo is bound further down. This
                   // assumes GrantBranchList is not empty when IsAllBranch is false, because index
                   // 0 is read without a check.
                   branchNo = grantBranch.GrantBranchNoList()[0] ?? "";
                   strsql = string.Format(strsql, " and left(branch_no,4)=@branchNo");
               }
               
           }
           else
           {
               // A neutral filter keeps the placeholder filled, so the statement has the same
               // shape for all-branch operators.
               strsql = string.Format(strsql, " and 1=1 ");
           }

           
           List<SqlParameter> paraList = new List<SqlParameter> { new SqlParameter("@ytbeginDate", ytbeginDate),
                                                                  new SqlParameter("@ytendDate", ytendDate),
                                                                  new SqlParameter("@tdbeginDate", tdbeginDate),
                                                                  new SqlParameter("@tdendDate", tdendDate)
                                                                 };
           // @branchNo is added only when the single-branch form was chosen. Adding it in the
           // other cases would pass an unused parameter.
           if (branchNo != null)
           {
               paraList.Add(new SqlParameter("@branchNo", branchNo));
           }

           // The transaction only sets read-uncommitted isolation for the chart query. It is never
           // committed, and it is rolled back when disposed, which is harmless because nothing is
           // written. Counts may include rows from uncommitted sales.
           using (var tx = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
            try
            {
                var qresult = Repository.Database.SqlQuery<ChartTimeSaleRptDTO>(strsql, paraList.ToArray());
                var qList = qresult.ToList();
                var qYtList = qList.Where(t => t.aDay == -1).ToList();
                var qTdList = qList.Where(t => t.aDay == 1).ToList();
               
                //昨日
                if (qYtList.Count > 0)
                {
                    // The loop starts at 1 to match the 1-based aHour. For example, sales between
                    // 09:00 and 09:59 arrive as aHour=10 and land in slot 10. Hours with no rows
                    // keep the zero set when the array was created.
                    for (int i = 1; i < rt.YesterdaySale.Length;i++ )
                    {
                        var ytrpt = qYtList.Where(t => t.aHour == i).FirstOrDefault();
                        if (ytrpt != null)
                        {
                            rt.YesterdaySale[i] = ytrpt.aCount;
                        }
                    }
                }

                //本日
               
                if (qTdList.Count > 0)
                {
                    for (int i = 1; i < rt.TodaySale.Length; i++)
                    {
                        var tdrpt = qTdList.Where(t => t.aHour == i).FirstOrDefault();
                        if (tdrpt != null)
                        {
                            rt.TodaySale[i] = tdrpt.aCount;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }

            }
            return rt;
        }
       

        #region 个人中心

         private readonly static object _lock = new object();

        /// <summary>
        /// Reads the setting record through ConfigManager. The false flag is passed through
        /// unchanged.
        /// </summary>
        private t_sys_system GetSystemSettingByVarId(string varId)
        {
            var system = ConfigManager.GetConfig(varId, false);
            return system;
        }
      
        //获取配置参数

        public string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            return ConfigManager.GetDBConfig<string>(varId, defaultVal);
        }

        /// <summary>
        ///  获取手机端二维码
        /// </summary>
        /// <returns></returns>
        public string GetQcodeUrl(string operId, string tradeType, string branch, bool isArea, string branchArea)
        {
            return this.SetQcodeCreate(operId);
        }

      
        /// <summary>
        ///  只生成一次,用户请求第二次的时候返回最后保存的地址。
        /// </summary>
        /// <returns></returns>
        public string SetQcodeCreate(String operId)  //生成二维码后缀对应的URL地址路径
        {
            string filePath = "../../PhoneWeb/image/";
            string memberQR = GetSystemValByVarId("sys_mobile2_name");
            string wechatPayName = memberQR == "" ? "PhoneWeb2.png" : memberQR;
            string qccodeUrl = "";

            // MapPath resolves two levels up, while the returned URL is one level up. The two
            // paths are meant for different bases: the server disk and the caller's page.
            FileInfo fi = new FileInfo(HttpContext.Current.Server.MapPath(filePath + wechatPayName));
            if (fi.Exists)
            {
                qccodeUrl = "../PhoneWeb/image/" + wechatPayName;// 移动APP
            }
            else {
                qccodeUrl = "../PhoneWeb/image/" + GetQrCode(operId);// 移动APP
            }

            return qccodeUrl;
        }

        /// <summary>
        ///  生成手机端二维码图片并保存文件名
        /// </summary>
        /// <returns></returns>
        public string GetQrCode(String operId) 
        {
            string url = GetSystemValByVarId("sys_mobile2_rul");
            if (string.IsNullOrEmpty(url))
            {
                string noWwwurl = HttpContext.Current.Request.Url.AbsoluteUri;
                // This Substring runs before the position check below. A request URL without "api"
                // makes IndexOf return -1, which throws here instead of reaching the "" return.
                string b = noWwwurl.Substring(0, noWwwurl.IndexOf("api")).Trim().ToLower();

                int nLeng = noWwwurl.IndexOf("api");
                if (nLeng > 0)
                {
                    url = b.Substring(0, nLeng).Trim().ToLower() + "phoneweb2/Index.html";
                }
                else
                {
                    return ""; //没有解析出地址
                }
            }


            string memberQR = GetSystemValByVarId("sys_mobile2_name");
            string wechatPayName = memberQR == "" ? "PhoneWeb2.png" : memberQR;

            string filePath = "../../PhoneWeb/image/";

            // Any previous image named in the setting is deleted before the new file is written,
            // so only the latest file is kept.
            FileInfo fi = new FileInfo(HttpContext.Current.Server.MapPath(filePath + wechatPayName));
            if (fi.Exists)
            {
                File.Delete(HttpContext.Current.Server.MapPath(filePath + wechatPayName));
            }

            // The operator id plus a millisecond timestamp keeps file names distinct between
            // operators and calls.
            string newFileName = operId + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "PhoneWeb2.png";
            string newFilePath = HttpContext.Current.Server.MapPath(filePath + newFileName);

            try
            {
                // Error-correction level L gives the smallest symbol. The result of TryEncode is
                // not checked.
                Gma.QrCodeNet.Encoding.QrEncoder qrEncoder = new Gma.QrCodeNet.Encoding.QrEncoder(Gma.QrCodeNet.Encoding.ErrorCorrectionLevel.L);
                Gma.QrCodeNet.Encoding.QrCode qrCode = new Gma.QrCodeNet.Encoding.QrCode();
                qrEncoder.TryEncode(url, out qrCode);

                // Each module is 5 pixels, with a quiet zone two modules wide, drawn black on
                // white.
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

            // The setting is written only after the image is saved, because a failure rethrows
            // before reaching it.
            var entity = new t_sys_system();
            entity.sys_var_id = "sys_mobile2_name";
            entity.sys_var_value = newFileName;
            entity.is_changed = "否";
            entity.sys_ver_flag = "1";
            _sysSet.UpdateOrAddSystemValByVarId(entity);

            return newFileName;
        }

        /// <summary>
        /// Downloads an image from reqUrl and saves it as JPEG at fileUrl. Any failure returns
        /// false, and the response stream is always closed.
        /// </summary>
        private bool ReqPicUrl(string reqUrl, string fileUrl)
        {
            System.IO.Stream responseStream = null;
            try
            {
                var req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(reqUrl);
                responseStream = req.GetResponse().GetResponseStream();
                var image = System.Drawing.Image.FromStream(responseStream);
                image.Save(fileUrl, System.Drawing.Imaging.ImageFormat.Jpeg);
                image.Dispose();
                return true;
            }
            catch
            {
                return false;
            }  
            finally
            {
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseStream.Dispose();
                }
            }
          
        }

        #endregion
    }   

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
        /// <summary>
        /// Menus open with "S" unless set otherwise.
        /// </summary>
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
        private List<ModuMenuDTO> _sub_menus = new List<ModuMenuDTO>();
        public List<ModuMenuDTO> sub_menus
        {
            get { return _sub_menus; }
            set { _sub_menus = value; }
        }
        /// <summary>
        /// Menus count as granted by default, and sub_menus is never null unless it is assigned
        /// one.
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

    public class ChartTimeSaleRptDTO
    {
        public int aDay { get; set; }
        public int aHour { get; set; }
        public int aCount { get; set; }
    }

    public class ChartTimeSaleDTO
    {
        public int[] TodaySale { get; set; }
    
        public int[] YesterdaySale { get; set; }

        public ChartTimeSaleDTO()
        {
            // 25 slots so index 1..24 can hold hours directly. Index 0 is left at 0.
            TodaySale = new int[25];
            YesterdaySale = new int[25];
        }
    }

    public class AuditCenterCustomerInfoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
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

    public class AuditFlowDTO : BaseEntityDTO
    {
        public decimal flow_id { get; set; }
        public string is_audited { get; set; }
        public string is_pass { get; set; }
        public string memo { get; set; }
    }

    public class AuditNodeSetDTO : BaseEntityDTO
    {
        public string sheet_id { get; set; }
        public string sheet_name { get; set; }
        public int au_id { get; set; }
        public string is_pointed { get; set; }
        public string memo { get; set; }
    }

    public class AuditOperSetDTO : BaseEntityDTO
    {
        public string sheet_id { get; set; }
        public int au_id { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public decimal? check_amt { get; set; }
    }

    public class ShootMenuDTO
    {
        public string menuId { get; set; }
        public string menuName { get; set; }
    }

    public class DCLogoDTO
    {
        public string LogoPath { get; set; }

        public string LogoName { get; set; }
    }

}
