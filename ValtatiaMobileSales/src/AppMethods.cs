/*
 * Holds the shared dialog-result and order-mode enums, two date helpers, and thin subclasses of
 * Xamarin.Forms controls. GetNextWeekDay moves forward one day at a time until it reaches a
 * weekday. GetDateByWeek finds the Sunday that starts the current week and goes back a given
 * number of whole weeks. The control subclasses add nothing except MyEntry's Font bindable
 * property.
 */
using System;
using Valtatia.MobileSales.Databases;
using Xamarin.Forms;

namespace Valtatia.MobileSales
{
    public static class AppMethods
    {
        public enum DialogResult
        {
            Yes,
            No,
            Ok,
            Cancel,
            Abort
        }

        public enum OrderOpenMode
        {
            NewOrder,
            EditOrder,
            ViewOrder
        }

        /// <summary>
        /// The result is always at least one day later and keeps the time of day; for example,
        /// Friday steps past Saturday and Sunday to Monday.
        /// </summary>
        public static DateTime GetNextWeekDay(this DateTime dFromDate)
        {
            DateTime dNextDay = dFromDate;
            do
            {
                dNextDay = dNextDay.AddDays(1);
            } while (dNextDay.DayOfWeek == DayOfWeek.Saturday || dNextDay.DayOfWeek == DayOfWeek.Sunday);
            return dNextDay;
        }

        public static DateTime GetDateByWeek(int intNumWeeks)
        {
            DateTime dFirstDayOfWeek;
            DateTime dFirstDayOfPrevWeek;

            DateTime dSelectedDate;           
            dSelectedDate = DateTime.Now;
            int intDayOfWeek = (int)dSelectedDate.DayOfWeek;
            // Sunday is DayOfWeek 0, so this lands on this week's Sunday at the current time; for
            // example, Wednesday (3) goes back 3 days.
            dFirstDayOfWeek = dSelectedDate.AddDays(-intDayOfWeek);

            int intNumDateToGo = (7*intNumWeeks);
            // With intNumWeeks 2 the result is 14 days before that Sunday; 0 returns this week's
            // Sunday and a negative count moves forward.
            dFirstDayOfPrevWeek = dFirstDayOfWeek.AddDays(-intNumDateToGo);
            return dFirstDayOfPrevWeek;
        }
    }

    public class MyPicker : Xamarin.Forms.Picker
    {
        public MyPicker()
        {
           
        }
    }

    public class MyLabel : Xamarin.Forms.Label
    {
        public MyLabel()
        {
            
        }
    }

    public class MyButton : Xamarin.Forms.Button
    {
        public MyButton()
        {
            
        }
    }

    public class MyEntry : Xamarin.Forms.Entry
    {
        /// <summary>
        /// The Font value is stored through the bindable property system, so it can be set from
        /// XAML or bindings; it starts as default(Font).
        /// </summary>
        public static readonly BindableProperty FontProperty =
            BindableProperty.Create("Font", typeof(Font), typeof(MyEntry), default(Font));

        public Font Font
        {
            get { return (Font)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }
        public MyEntry()
        {
            
        }
    }

    public class MyEditor : Xamarin.Forms.Editor
    {
        public MyEditor()
        {
          
        }
    }

    public class MyDatePicker : Xamarin.Forms.DatePicker
    {
        public MyDatePicker()
        {
           
        }
    }

    public class MyListView : Xamarin.Forms.ListView
    {
        public MyListView()
        {

        }
    }
}
