/*
 * Checks two date rules from the app: GetNextWeekDay moves a Friday or Saturday to the next Monday
 * and a Monday to the Tuesday, keeping the time of day, and GetDateByWeek(0) lands on a Sunday
 * within the last seven days.
 */
using System;
using Valtatia.MobileSales;
using Xunit;

namespace ValtatiaMobileSales.Tests
{
    public class DateRuleTests
    {
        [Fact]
        public void GetNextWeekDay_SkipsTheWeekend()
        {
            var dtFriday = new DateTime(2026, 12, 11, 9, 30, 0);

            Assert.Equal(new DateTime(2026, 12, 14, 9, 30, 0), dtFriday.GetNextWeekDay());
            Assert.Equal(new DateTime(2026, 12, 14, 9, 30, 0), dtFriday.AddDays(1).GetNextWeekDay());
            Assert.Equal(new DateTime(2026, 12, 15, 9, 30, 0), dtFriday.AddDays(3).GetNextWeekDay());
        }

        [Fact]
        public void GetDateByWeek_StartsOnTheSundayWeeksBack()
        {
            DateTime dtSunday = AppMethods.GetDateByWeek(0);

            Assert.Equal(DayOfWeek.Sunday, dtSunday.DayOfWeek);
            Assert.True(dtSunday <= DateTime.Now && dtSunday > DateTime.Now.AddDays(-7));
            // Only the Date parts are compared, so the time of day each call returns does not
            // matter.
            Assert.Equal(dtSunday.Date.AddDays(-14), AppMethods.GetDateByWeek(2).Date);
        }
    }
}
