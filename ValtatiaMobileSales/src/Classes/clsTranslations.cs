using System;
using System.Reflection;
using System.Resources;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valtatia.MobileSales;
using Valtatia.MobileSales.InterfaceClasses;

namespace Valtatia.MobileSales.Classes
{
	// ********** Begin code for creating localized strings

	// How to use localized strings in XAML
	// https://developer.xamarin.com/guides/cross-platform/xamarin-forms/localization/using-resx-based-localization/

	// How to use localized strings in C#
	// https://developer.xamarin.com/guides/cross-platform/xamarin-forms/localization/using-os-based-localization/

	[ContentProperty("Text")]
	internal class clsTranslateExtension : IMarkupExtension
	{
		public string Text { get; set; }

		public clsTranslateExtension()
		{}

		/// <summary>
		/// Used from XAML through the markup extension. A null Text gives an empty string, and an
		/// unknown key shows the key itself.
		/// </summary>
		public object ProvideValue(IServiceProvider serviceProvider)
		{
			string strReturn;

			strReturn = clsTranslations.Get(Text);

			// Return the translated string
			return strReturn;
		}
	}


	// ********** Begin code for retrieving localized strings

	// How to use localized strings in Xamarin.Forms
	// https://developer.xamarin.com/guides/cross-platform/xamarin-forms/localization/using-resx-based-localization/

	internal class clsTranslations
	{
        const bool forceLocale = false;
        const string forcedLocale = "zh-Hans";

        /// <summary>
        /// The culture is read once, when the class is first used. A change of device language
        /// therefore applies only after the app restarts.
        /// </summary>
        static readonly CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        /// <summary>
        /// Base name of the embedded resource file. If it does not match, every lookup falls back
        /// to showing the key.
        /// </summary>
        const string ResourceId = "Valtatia.MobileSales.Resources.Localization";

        public static string Get(string strResourceName)
        {
            string strReturn;

            try
            {
                if (strResourceName == null)
                {
                    return "";
                }
                else
                {
                    var temp = new ResourceManager(ResourceId, typeof(clsTranslateExtension).GetTypeInfo().Assembly);
                    strReturn = temp.GetString(strResourceName, ci);

                    if (strReturn == null)
                    {
                        strReturn = strResourceName;
                    }
                }
            }
            catch (Exception)
            {
                // Any lookup failure shows the key rather than stopping the page.
                strReturn = strResourceName;
            }

            return strReturn;
        }
	}


	// ********** End code for retrieving localized strings
}
