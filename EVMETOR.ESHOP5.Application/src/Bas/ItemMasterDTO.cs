/*
 * Declares ItemMasterDTO, deriving from Core.BaseBusinessMasterDTO and adding no members.
 */
namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemMasterDTO : Core.BaseBusinessMasterDTO
    {
    }
}
