using System.Windows.Data;

namespace Plugin.App.Wpf.Helpers
{
    public partial class UserEqualsCheck : IValueConverter
    {
        /// <summary>
        /// Shared instance so the converter can be used from XAML without declaring a resource.
        /// </summary>
        public static readonly IValueConverter Instance = new UserEqualsCheck();
    }
}
