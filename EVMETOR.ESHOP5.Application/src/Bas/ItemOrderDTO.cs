/*
 * Declares ItemOrderDTO, a class with no members and no base type.
 */
namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemOrderDTO
    {
    }
}
