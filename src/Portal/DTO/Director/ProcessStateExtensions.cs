/*
 * Treats Stopped as unresponsive, Debugging as responsive only when allowDebug is true, and every
 * other state as responsive.
 */
namespace SelvaVex.Portal.DTO.Director;

public static class ProcessStateExtensions
{
    public static bool IsResponsive(this ProcessState state, bool allowDebug = true) => state switch
    {
        ProcessState.Debugging => allowDebug,
        ProcessState.Stopped => false,
        _ => true
    };
}
