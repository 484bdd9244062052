using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ISHOP4.BLL;
using System.Web;
using Evmetor.Payments;
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ISHOP4.MODEL;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application
{
}
