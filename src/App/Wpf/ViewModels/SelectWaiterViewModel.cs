/*
 * Drives the waiter-selection dialog. On construction it loads the users with an open session,
 * puts the logged-in user first and preselects them, and builds the select and continue commands.
 * Selecting a user only changes SelectUser, which updates the status text. Continue assigns
 * SelectUser as the waiter of the order item through IOperationService and closes the hosting
 * window. Commands and subscriptions are owned by one CompositeDisposable that is released in
 * Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Threading;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Splat;

namespace Plugin.App.Wpf.ViewModels
{
    public partial class SelectWaiterViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger, IDisposable
    {
        /// <summary>
        /// Filled with the selected user's Name by string.Format in the status subscription in
        /// Load.
        /// </summary>
        private const string _statusTextTemplate = "Выбран официант: {0}";

        /// <summary>
        /// Owns every command and subscription made here, so Dispose tears them all down at once.
        /// </summary>
        private readonly CompositeDisposable _disposable;

        private readonly Serilog.ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IUserService _userService;
        private readonly ICredentials _credentials;

        /// <summary>
        /// The order and item whose waiter Continue changes; they are fixed for the dialog's life.
        /// </summary>
        private IOrder _order;
        private IOrderRootItem _item;

        /// <summary>
        /// order, item and operationService come from ViewService as named parameters; the rest from
        /// the container.
        /// </summary>
        public SelectWaiterViewModel(IOrder order, IOrderRootItem item, IOperationService operationService,
            IUserService userService, ICredentials credentials, Serilog.ILogger logger)
        {
            _order = order;
            _item = item;
            _operationService = operationService;
            _userService = userService;
            _credentials = credentials;
            _logger = logger;
            _disposable = new CompositeDisposable();

            // Load runs here, so the users and the commands exist when the view binds.
            _loadCommand = ReactiveCommand.CreateFromObservable(Load).DisposeWith(_disposable);
            // Errors thrown inside Load are logged instead of ending the command's stream.
            _disposable.Add(_loadCommand.ThrownExceptions.Subscribe(ExceptionLogging));
            // Runs the load command once, immediately.
            Observable.Return(Unit.Default).InvokeCommand(_loadCommand).DisposeWith(_disposable);
        }

        [Reactive]
        public ObservableCollection<IUser> Users { get; set; }

        /// <summary>
        /// Starts as the logged-in user and is replaced by SelectWaiterCommand; Continue applies
        /// whatever it holds.
        /// </summary>
        [Reactive]
        public IUser SelectUser { get; set; }

        [Reactive]
        public string StatusText { get; set; }

        /// <summary>
        /// Текущее состояние статус-строки
        /// </summary>
        [Reactive]
        public StatusPanelState StatusState { get; set; }

        /// <summary>
        /// Команда выбора официанта
        /// </summary>
        public ReactiveCommand<IUser, Unit> SelectWaiterCommand { get; set; }

        /// <summary>
        /// Команда продолжения
        /// </summary>
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; set; }

        /// <summary>
        /// Kept only to run Load once from the constructor.
        /// </summary>
        private ReactiveCommand<Unit, Unit> _loadCommand { get; set; }

        private IObservable<Unit> Load()
        {
            return Observable.StartAsync(async () =>
            {
                // Users is reassigned rather than filled, so a view bound to it sees a new
                // collection.
                Users =
                    new ObservableCollection<IUser>(_userService.GetAllUsers(true));
                SelectUser = _userService.GetCurrentUser();
                // The logged-in employee, found by Id, is moved to the top when present; if they
                // have no open session IndexOf returns -1 and the order is kept.
                var currentIndex = Users.IndexOf(Users.FirstOrDefault(q => q.Id == SelectUser?.Id));
                if (currentIndex >= 0)
                    Users.Move(currentIndex, 0);
         
                // The commands exist only after Load has run, so anything that reads them earlier
                // gets null.
                SelectWaiterCommand = ReactiveCommand.CreateFromObservable((IUser user) =>
                        SelectWaiter(user))
                    .DisposeWith(_disposable);
                
                ContinueCommand = ReactiveCommand.CreateFromObservable(() =>
                        Continue())
                    .DisposeWith(_disposable);

                _disposable.Add(ContinueCommand.ThrownExceptions.Subscribe(ExceptionLogging));
                _disposable.Add(SelectWaiterCommand.ThrownExceptions.Subscribe(ExceptionLogging));

                // WhenAnyValue also emits the current value, so the status shows the preselected
                // user at once; a null user leaves the status unchanged.
                this.WhenAnyValue(vm => vm.SelectUser)
                    .Subscribe((user) =>
                    {
                        if (user != null)
                        {
                            StatusState = StatusPanelState.Success;
                            StatusText = string.Format(_statusTextTemplate, user.Name);
                        }
                    })
                    .DisposeWith(_disposable);
            });
        }

        private void ExceptionLogging(Exception ex)
        {
            _logger.Warning(ex, "{e}", ex.Message);
        }

        private IObservable<Unit> Continue()
        {
            // ApplyWaiter runs through the hosting view's Dispatcher; any exception it throws
            // reaches ContinueCommand.ThrownExceptions and is logged.
            return Observable.StartAsync(async () =>
            {
                _dispatcher.Invoke(ApplyWaiter);
            }, RxApp.MainThreadScheduler);
        }
        
        /// <summary>
        /// Assigns the selected waiter to the item and closes the dialog.
        /// </summary>
        private void ApplyWaiter()
        {
            // The change is made with the injected credentials before the window closes, so a
            // failing change leaves the dialog open.
            _operationService.ChangeOrderItemWaiter(_order, _item, SelectUser, _credentials);
            (HostScreen as AppRouterScreen)?.View?.Close();
        }

        private IObservable<Unit> SelectCurrentWaiter()
        {
            return Observable.StartAsync(async () =>
            {
                SelectUser = _userService.GetCurrentUser();
            }, RxApp.MainThreadScheduler);
        }
        /// <summary>
        /// Only sets SelectUser; the status subscription from Load does the rest.
        /// </summary>
        private IObservable<Unit> SelectWaiter(IUser user)
        {
            return Observable.StartAsync(async () =>
            {
                SelectUser = user;
            }, RxApp.MainThreadScheduler);
        }


        /// <inheritdoc />
        public string UrlPathSegment { get; set; }

        /// <inheritdoc />
        public IScreen HostScreen { get; set; }

        /// <summary>
        /// Resolved anew on each read from the hosting AppRouterScreen's view.
        /// </summary>
        private Dispatcher _dispatcher => ((HostScreen as AppRouterScreen)?.View)?.Dispatcher;

        /// <inheritdoc />
        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
