// Stand-in for the calendar of the Syncfusion.SfCalendar.XForms package, which no registry
// serves: a view with the bindable limits and selected date that the app uses. A date picked
// on it stays within MinDate and MaxDate.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    /// <summary>
    /// This stub only holds MinDate, MaxDate and SelectedDate; unlike the Syncfusion calendar, it
    /// draws no month view and raises no selection events.
    /// </summary>
    public class SfCalendar : View
    {
        public static readonly BindableProperty MinDateProperty =
            BindableProperty.Create(nameof(MinDate), typeof(DateTime), typeof(SfCalendar), DateTime.MinValue, propertyChanged: OnLimitChanged);

        public static readonly BindableProperty MaxDateProperty =
            BindableProperty.Create(nameof(MaxDate), typeof(DateTime), typeof(SfCalendar), DateTime.MaxValue, propertyChanged: OnLimitChanged);

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime), typeof(SfCalendar), default(DateTime), BindingMode.TwoWay, coerceValue: CoerceSelectedDate);

        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        static void OnLimitChanged(BindableObject bindable, object oldValue, object newValue)
        {
            bindable.CoerceValue(SelectedDateProperty);
        }

        static object CoerceSelectedDate(BindableObject bindable, object value)
        {
            var calendar = (SfCalendar)bindable;
            var date = (DateTime)value;
            if (date < calendar.MinDate) return calendar.MinDate;
            if (date > calendar.MaxDate) return calendar.MaxDate;
            return date;
        }
    }
}
