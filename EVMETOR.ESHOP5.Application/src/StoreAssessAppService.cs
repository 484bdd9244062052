using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application
{
}
