/*
 * Kinds of service menu buttons; an unset value reads as AinetMenu.
 */
namespace MusicStudio.Interfaces
{
    public enum ServiceMenuPageButtonTypeEnum
    {
        AinetMenu = 0,
        InAppMessage = 1
    }
}
