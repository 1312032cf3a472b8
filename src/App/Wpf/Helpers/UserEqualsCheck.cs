using System;
using System.Globalization;
using System.Windows.Data;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Wpf.Helpers
{
    public partial class UserEqualsCheck : IValueConverter
    {
        /// <summary>
        /// Shared instance so the converter can be used from XAML without declaring a resource.
        /// </summary>
        public static readonly IValueConverter Instance = new UserEqualsCheck();

        /// <summary>
        /// Tells whether value and parameter are the same user; users are compared by Id, as
        /// ButtonStatusBehavior compares them.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IUser user && parameter is IUser other && user.Id == other.Id;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
