/*
 * An empty internal class with only a parameterless constructor, holding no state.
 */
using Xamarin.Forms;

namespace Valtatia.MobileSales.UserControls
{
    class DropDownList
    {
        public DropDownList()
        {

        }
    }
}
