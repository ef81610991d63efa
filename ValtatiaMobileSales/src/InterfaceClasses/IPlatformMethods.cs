/*
 * Platform hook that lets shared code ask the native app to exit.
 */
namespace Valtatia.MobileSales.InterfaceClasses
{
    public interface IPlatformMethods
    {
        void ExitApp();
    }
}
