/*
 * Read-only endpoints for an operations dashboard. Each data action calls one method of the
 * OperationTVAppService created in the constructor. On any exception it returns a fallback instead
 * of an error response: 0, an empty string, an empty list, a fresh DTO or null. Totals shown as
 * text are rounded and formatted here with group separators. CheckRegistry decides the
 * registration-dependent parts: GetDaymap chooses between the stored and the fixed logo and title,
 * and GetGeoInfo returns store data only when the check passes. LogInAppService is used only for
 * that logo lookup.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.TS
{
    public class OperationTVController : ApiController
    {
        /// <summary>
        /// Assigned once in the constructor and read through opeInAppSRV by every action.
        /// </summary>
        OperationTVAppService _opeInAppSRV;
        /// <summary>
        /// 登录服务
        /// </summary>
        private LogInAppService _logInAppService;
        public OperationTVController()
        {
            _opeInAppSRV = new OperationTVAppService();
            _logInAppService = new LogInAppService();
        }

        /// <summary>
        /// 运营指挥中心服务
        /// </summary>
        private OperationTVAppService opeInAppSRV
        {
            get
            {
                return _opeInAppSRV;
            }
        }

        /// <summary>
        /// 获取新增会员数
        /// </summary>
        /// <returns></returns>
        public int GetNewAddVip()
        {
            int result = 0;
            try
            {
                // Yields 0 both when the service returns 0 and when it throws.
                result = opeInAppSRV.GetNewAddVip();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取日期地图数据
        /// </summary>
        /// <returns></returns>
        public DayDataDTO GetDaymap()
        {
            try
            {
                // The map data is fetched first; registration only affects IsAuthorize and the two
                // logo fields. An exception anywhere, including inside CheckRegistry, makes the
                // method return null.
                DayDataDTO result = opeInAppSRV.GetDaymap();

                if (CheckRegistry())
                {
                    result.IsAuthorize = true;
                    //获取门店最后一次修改的LOGO图片和名称
                    var logoInfo = _logInAppService.GetOperationTVLogo();
                    // A registered store gets its stored logo path and name, and each falls back
                    // separately to the default image or title when empty.
                    result.LogoImgPath = string.IsNullOrEmpty(logoInfo.LogoPath) ? ("img/logo01.png") : (logoInfo.LogoPath);
                    result.LogoName = string.IsNullOrEmpty(logoInfo.LogoName) ? ("运营指挥中心") : (logoInfo.LogoName);
                }
                else
                {
                    // An unregistered caller always gets the default image and title, and
                    // IsAuthorize keeps its default value.
                    result.LogoImgPath = "img/logo01.png";
                    result.LogoName = "运营指挥中心";
                }
                return result;

            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// 获取日期地图数据
        /// </summary>
        /// <returns></returns>
        public DayData1DTO GetDaymap1()
        {
            try
            {
                // Passes the service result through unchanged and returns null if the service
                // throws. GetDaymap2 and GetDaymap3 follow the same pattern.
                DayData1DTO result = opeInAppSRV.GetDaymap1();
                return result;

            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// 获取日期地图数据
        /// </summary>
        /// <returns></returns>
        public DayData2DTO GetDaymap2()
        {
            try
            {
                DayData2DTO result = opeInAppSRV.GetDaymap2();
                return result;

            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// 获取日期地图数据
        /// </summary>
        /// <returns></returns>
        public DayData3DTO GetDaymap3()
        {
            try
            {
                DayData3DTO result = opeInAppSRV.GetDaymap3();
                return result;

            }
            catch (Exception)
            {

            }
            return null;
        }



        /// <summary>
        /// 获取当月的销售额
        /// </summary>
        /// <returns></returns>
        public string GetSaleAmountCount()
        {
            string result = string.Empty;
            try
            {
                // Math.Round uses its default midpoint-to-even rule before the int cast. N0 then
                // adds group separators from the server's current culture. For example, 1234567.5
                // becomes 1234568, shown as "1,234,568" under en-US.
                result = ((int)Math.Round(opeInAppSRV.GetSaleAmountCount())).ToString("N0");
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取当月的销售笔数
        /// </summary>
        /// <returns></returns>
        public string GetSaleCount()
        {
            string result = string.Empty;
            try
            {
                // N0 gives group separators and no decimals, so 15320 becomes "15,320".
                result = opeInAppSRV.GetSaleCount().ToString("N0");
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取当月客单价
        /// </summary>
        /// <returns></returns>
        public string GetCustomerPrice()
        {
            string result = string.Empty;
            try
            {
                // N2 keeps exactly two decimals, so 86.5 becomes "86.50".
                result = opeInAppSRV.GetCustomerPrice().ToString("N2");
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取门店销售达成情况
        /// </summary>
        /// <returns></returns>
        public string GetMonthDaySaleAmount()
        {
            string result = string.Empty;
            try
            {
                // The service supplies the text already built; this action only maps failure to
                // the empty string.
                result = opeInAppSRV.GetMonthDaySaleAmount();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取门店销售排行
        /// </summary>
        /// <returns></returns>
        public List<StoreSaleDTO> GetStoreSaleList()
        {
            // Starts as an empty list, so a failure returns [] rather than null. A null from the
            // service is passed through as it is.
            List<StoreSaleDTO> result = new List<StoreSaleDTO>();
            try
            {
                result = opeInAppSRV.GetStoreSaleList();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 注册验证
        /// </summary>
        /// <returns></returns>
        public bool CheckRegistry()
        {
            // A request whose host contains the fixed demo host name counts as registered, without
            // any code being read.
            if (System.Web.HttpContext.Current.Request.Url.Host.Contains("demo.shop.example"))
            {
                //demo 直接放行
                return true;
            }

            string code = opeInAppSRV.GetCode();
            //1.空
            if (string.IsNullOrEmpty(code.Trim()))
            {
                return false;
            }


            //2.解密codestr 与ConnStr数据比较
            string strConnStr = Encoding.ASCII.GetString(Convert.FromBase64String(ConfigurationManager.ConnectionStrings["issESHOP5"].ConnectionString));
            SqlConnection connCurrent = new SqlConnection(strConnStr);
            string dataBaseName = connCurrent.Database; //获取数据库名称
            //codestr 解密字符串
            string strCode = SIString.DESDecrypt(code, "");
            // A code that decrypts to an empty result fails the check.
            if (string.IsNullOrEmpty(strCode))
            {
                return false;
            }
            // The decrypted text must split on '|' into at least three parts, and the second part
            // must equal the database name ignoring case. For example, "a|SHOPDB|b" passes for
            // database shopdb, while "a|SHOPDB" or "a|other|b" fail. The other parts are not
            // examined here.
            string[] arrCode = strCode.Split('|');
            if (arrCode.Length < 3)
            {
                return false;
            }
            else
            {
                if (!dataBaseName.ToLower().Equals(arrCode[1].ToLower()))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取门店相关信息
        /// </summary>
        /// <returns></returns>
        public GeoInfoDTO GetGeoInfo()
        {
            GeoInfoDTO dto = new GeoInfoDTO();
            try
            {
                // Unregistered callers get an empty GeoInfoDTO. If the service returns null,
                // setting IsAuthorize throws and the catch returns that null.
                if (CheckRegistry())
                {
                    dto = opeInAppSRV.GetGeoInfo();
                    dto.IsAuthorize = true;
                }
                return dto;
            }
            catch (Exception)
            {
                return dto;
            }
        }

        /// <summary>
        /// 获取门店考核达成情况
        /// </summary>
        /// <returns></returns>
        public string GetStoreAssessmentCompletion()
        {
            string result = string.Empty;
            try
            {
                // Returns the service's ready-made string, or an empty string on failure.
                result = opeInAppSRV.GetStoreAssessmentCompletion();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取门店考核列表
        /// </summary>
        /// <returns></returns>
        public List<StoreAssessmentDTO> GetStoreAssessmentList()
        {
            List<StoreAssessmentDTO> result = new List<StoreAssessmentDTO>();
            try
            {
                // An empty list on failure, so the client always receives an array unless the
                // service itself returns null.
                result = opeInAppSRV.GetStoreAssessmentList();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取导购指数列表
        /// </summary>
        /// <returns></returns>
        public List<SalemanAssessmentDTO> GetSalemanAssessmentList()
        {
            List<SalemanAssessmentDTO> result = new List<SalemanAssessmentDTO>();
            try
            {
                // Same fallback as the other list actions: an empty list when the service throws.
                result = opeInAppSRV.GetSalemanAssessmentList();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取导购达标完成数
        /// </summary>
        /// <returns></returns>
        public string GetSalemanAssessmentCompletion()
        {
            string result = string.Empty;
            try
            {
                // The completion figure arrives preformatted from the service, and this action
                // adds no formatting.
                result = opeInAppSRV.GetSalemanAssessmentCompletion();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取店员达成完成数
        /// </summary>
        /// <returns></returns>
        public string GetSalesClerkAssessmentCompletion()
        {
            string result = string.Empty;
            try
            {
                // Passed through as text, with an empty string on failure.
                result = opeInAppSRV.GetSalesClerkAssessmentCompletion();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取店员指数列表
        /// </summary>
        /// <returns></returns>
        public List<SalesClerkAssessmentDTO> GetSalesClerkAssessmentList()
        {
            List<SalesClerkAssessmentDTO> result = new List<SalesClerkAssessmentDTO>();
            try
            {
                // Fallback is an empty list, matching GetSalemanAssessmentList.
                result = opeInAppSRV.GetSalesClerkAssessmentList();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取当日销售
        /// </summary>
        /// <returns></returns>
        public List<DaySaleDTO> GetDaySale()
        {
            List<DaySaleDTO> result = new List<DaySaleDTO>();
            try
            {
                // The service result is returned as is; only exceptions are replaced by the empty
                // list.
                result = opeInAppSRV.GetDaySale();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取月度日统计
        /// </summary>
        /// <returns></returns>
        public List<MonthDaySaleDTO> GetMonthDaySale()
        {
            List<MonthDaySaleDTO> result = new List<MonthDaySaleDTO>();
            try
            {
                // Each element is one day of the month as produced by the service; an empty list
                // on failure.
                result = opeInAppSRV.GetMonthDaySale();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取商品销售排行
        /// </summary>
        /// <returns></returns>
        public List<SaleGoodsDTO> GetSaleGoodsList()
        {
            List<SaleGoodsDTO> result = new List<SaleGoodsDTO>();
            try
            {
                // The ranking order is whatever the service returns; no sorting is done here.
                result = opeInAppSRV.GetSaleGoodsList();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取品牌销售排行
        /// </summary>
        /// <returns></returns>
        public List<SaleBrandDTO> GetSaleBrandList()
        {
            List<SaleBrandDTO> result = new List<SaleBrandDTO>();
            try
            {
                // Same pass-through with an empty-list fallback as GetSaleGoodsList.
                result = opeInAppSRV.GetSaleBrandList();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取日支付方式性占比
        /// </summary>
        /// <returns></returns>
        public List<DayPayWayDTO> GetDayPayWay()
        {
            List<DayPayWayDTO> result = new List<DayPayWayDTO>();
            try
            {
                // Shares are computed by the service; this action only supplies the empty-list
                // fallback.
                result = opeInAppSRV.GetDayPayWay();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取当日客户销售
        /// </summary>
        /// <returns></returns>
        public List<DayCustomerSaleDTO> GetDayCustomerSale()
        {
            List<DayCustomerSaleDTO> result = new List<DayCustomerSaleDTO>();
            try
            {
                // Returns the service list, or an empty list when it throws.
                result = opeInAppSRV.GetDayCustomerSale();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取当月的销售额-------------------------------------------
        /// </summary>
        /// <returns></returns>
        public decimal GetMonthSaleAmountCount()
        {
            decimal result = 0;
            try
            {
                // Returns the raw decimal without the rounding and N0 formatting of
                // GetSaleAmountCount; 0 on failure.
                result = opeInAppSRV.GetMonthSaleAmountCount();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 获取当日的销售额-------------------------------------------
        /// </summary>
        /// <returns></returns>
        public decimal GetDaySaleAmountCount()
        {
            decimal result = 0;
            try
            {
                // Raw decimal as well, so any rounding or formatting is left to the client. 0 is
                // returned on failure.
                result = opeInAppSRV.GetDaySaleAmountCount();
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }
    }
}
