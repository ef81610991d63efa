/*
 * Platform hook that reports the device culture clsTranslations uses to pick strings.
 */
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valtatia.MobileSales.InterfaceClasses
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
