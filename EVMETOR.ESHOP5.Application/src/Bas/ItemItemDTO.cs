/*
 * Declares ItemItemDTO, deriving from Core.BaseItemDTO and adding no members.
 */
namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemItemDTO : Core.BaseItemDTO
    {
    }
}
