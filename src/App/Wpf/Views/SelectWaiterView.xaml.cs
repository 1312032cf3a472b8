/*
 * Hosts the waiter list, status panel and continue button for SelectWaiterViewModel, wiring them
 * with ReactiveUI bindings made on activation and dropped on deactivation.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Plugin.App.Wpf.ViewModels;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for SelectWaiterView.xaml
    /// </summary>
    public partial class SelectWaiterView : UserControl, IViewFor<SelectWaiterViewModel>
    {
        /// <summary>
        /// Storing ViewModel as a dependency property lets WPF bind and set it; IViewFor.ViewModel
        /// casts through to it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(SelectWaiterViewModel), typeof(SelectWaiterView));

        public SelectWaiterView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // The view model also becomes DataContext, so plain XAML bindings can reach
                // members that aren't bound in this code.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(d);
                // Users is bound one way, so replacing the collection in the view model refreshes
                // the list.
                this.OneWayBind(ViewModel, vm => vm.Users, v => v.WaiterList.ItemsSource)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.StatusText, v => v.StatusPanel.Text)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.StatusState, v => v.StatusPanel.State)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.ContinueCommand, v => v.ContinueButton)
                    .DisposeWith(d);
            });
        }

        /// <inheritdoc />
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SelectWaiterViewModel) value;
        }

        /// <inheritdoc />
        public SelectWaiterViewModel ViewModel
        {
            get => (SelectWaiterViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
