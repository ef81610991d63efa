/*
 * Starts the app on the sign-in page and provides small XAML helpers: a per-platform font size, a
 * markup extension that loads embedded images, and two one-way display converters. On Android the
 * sign-in page is wrapped in a NavigationPage; on other platforms it becomes the main page
 * directly. Both converters throw if asked to convert back.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valtatia.MobileSales.Screens;
using Valtatia.MobileSales.Classes;


namespace Valtatia.MobileSales
{
	public partial class App : Application
	{
        /// <summary>
        /// OnPlatform takes the iOS, Android and WinPhone values in that order, so iOS gets a fixed
        /// 24 and the others get the Medium size of a Label.
        /// </summary>
        public static readonly double ConditionalFontSize = Device.OnPlatform<double>(24.00, Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Device.GetNamedSize(NamedSize.Medium, typeof(Label)));

        public App ()
		{
			InitializeComponent();

            if (Device.OS == TargetPlatform.Android)
            {
                MainPage = new NavigationPage(new frmSignIn());
            }
            else             
            {
                MainPage = new frmSignIn();
            }            
		}
	}

    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing Source gives no image instead of passing null to FromResource.
            if (Source == null)
            {
                return null;
            }
            return ImageSource.FromResource(Source);
        }
    }

    class NullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null values show as "-" and any other value passes through unchanged.
            if (value == null)
                return "-";
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws if the bound value is null or not a bool.
            if ((bool)value == true)
                return "Yes";
            else
                return "No";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
