/*
 * Colors a button by comparing two users bound to it. The button gets the ColorMain brush when
 * CurrentUser and SelectUser share an Id, otherwise ColorTertiary. The color is recomputed when
 * the button loads and whenever any dependency property of the behavior changes.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Wpf.Helpers
{
    public class ButtonStatusBehavior : Behavior<Button> 
    {
        public IUser CurrentUser
        {
            get => (IUser)GetValue(CurrentUserProperty);
            set => SetValue(CurrentUserProperty, value);
        }
        public static readonly DependencyProperty CurrentUserProperty =
            DependencyProperty.Register("CurrentUser", 
                         typeof(IUser), 
                         typeof(ButtonStatusBehavior), 
                         new PropertyMetadata(null)); 
        public IUser SelectUser
        {
            get => (IUser)GetValue(SelectUserProperty);
            set => SetValue(SelectUserProperty, value);
        }
        public static readonly DependencyProperty SelectUserProperty =
            DependencyProperty.Register("SelectUser",
                         typeof(IUser),
                         typeof(ButtonStatusBehavior),
                         new PropertyMetadata(null));

        protected override void OnAttached()
        {
            base.OnAttached();

            // Loaded recomputes the color once the button is shown, in case both users were
            // already set before that.
            AssociatedObject.Loaded += (_, _) =>
            {
                  Update();
            };
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            this.Update();
        }

        /// <summary>
        /// Обновляет цвет кнопки в зависимости от того, выбран ли пользователь
        /// </summary>
        private void Update()
        {
            // Until both users are set the background is left as it is and no brush is applied.
            if (CurrentUser == null || SelectUser == null) return;
            
            // Users match by Id, not by reference; a resource key that isn't found, or isn't a
            // Brush, yields null and clears the background.
            if (CurrentUser.Id == SelectUser.Id)
                AssociatedObject.Background = AssociatedObject.TryFindResource("ColorMain") as System.Windows.Media.Brush;
            else
                AssociatedObject.Background = AssociatedObject.TryFindResource("ColorTertiary") as System.Windows.Media.Brush;
        
        }
    }
}
