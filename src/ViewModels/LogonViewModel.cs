/*
 * Drives a login screen. When the logon command runs, it discovers service addresses, obtains a
 * login result from the login client, begins a session and logs it on, runs each preload task in
 * order, and then calls the completion callback. Progress text and a progress counter report each
 * step. On failure it ends the session, clears the password and shows the error until a ten-second
 * timer clears it; repeated security failures add a growing delay. The finally block restores the
 * busy, enabled and progress state after both success and failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Constants;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Models;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.Views;
using Ixdalin.MapView.Core.Policies;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
  public class LogonViewModel : BindableBase
  {
    private static readonly ILogger _logger = Log.ForContext<LogonViewModel>();

    /// <summary>
    /// A private copy of the preload tasks, run in list order only after the session has logged on.
    /// </summary>
    private readonly List<IPreloadTask> _tasks;
    private readonly Func<Task> _onLogonCompleted;
    private readonly IExceptionPolicy _exceptionPolicy;
    private readonly IAuthorizationPolicy[] _authorizationPolicies;

    private string _username;
    private string _password;
    private string _currentProgressText;
    private string _currentProgressToolTipText;

    private bool _isBusy;
    private bool _isEnabled;
    private int _progressValue;
    private int _progressRange;
    /// <summary>
    /// Counts security failures, capped at 10 and reset to 0 after a full success; it sets the
    /// length of the retry delay.
    /// </summary>
    private int _numLogonErrors;

    /// <summary>
    /// A Windows Forms timer, so Tick is raised on the UI thread. It is started only after a failed
    /// logon.
    /// </summary>
    private readonly Timer _timerClearError;
    private readonly IAmsLoginClient _loginClient;
    private readonly IModuleOptionsProvider _options;
    /// <summary>
    /// Used only by discovery, to create a client that is disposed as soon as the discovery
    /// document is read.
    /// </summary>
    private readonly Client.IMapViewClientFactory _factory = new Client.MapViewClientFactory();

    public LogonViewModel(
        IReadOnlyList<IPreloadTask> preLoadTasks,
        Func<Task> onLogonCompleted,
        IMapViewPolicy policies,
        IAmsLoginClient loginClient,
        IModuleOptionsProvider optionsProvider)
    {
      // An empty list or a null element is rejected with the same ArgumentNullException as a null
      // list.
      if (preLoadTasks == null || preLoadTasks.Count == 0 || preLoadTasks.Any(e => e == null))
      {
        throw new ArgumentNullException(nameof(preLoadTasks));
      }

      _tasks = preLoadTasks.ToList();
      _onLogonCompleted = onLogonCompleted ?? throw new ArgumentNullException(nameof(onLogonCompleted));
      _loginClient = loginClient;
      _options = optionsProvider;

      IExceptionPolicy exceptionPolicy = policies?.ExceptionPolicy;
      if (exceptionPolicy == null)
      {
        throw new ArgumentNullException(nameof(policies));
      }

      _exceptionPolicy = exceptionPolicy;

      // The authorization policies are copied to an array once, and that array is handed to every
      // session this model begins.
      IAuthorizationPolicy[] authorizationPolicy = policies?.AuthorizationPolicies.ToArray();
      if (authorizationPolicy == null)
      {
        throw new ArgumentNullException(nameof(policies));
      }

      _authorizationPolicies = authorizationPolicy;

      LogonCommand = new RelayAsyncCommand(DoLogon, CanLogon);
      ExitCommand = new RelayCommand(DoExit, () => true);
      // One step each for the start, discovery, session creation and logon, plus one per preload
      // task. For example, with three tasks the counter starts at 1, reaches 4 after logon and 7
      // after the last task, which equals the range.
      ProgressRange = _tasks.Count + 4;

      bool inDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
      if (inDesignMode)
      {
        IsBusy = true;
      }

      IsEnabled = true;

      // 10 000 ms, converted from a TimeSpan because Interval takes whole milliseconds.
      _timerClearError = new Timer() { Interval = (int)TimeSpan.FromSeconds(10).TotalMilliseconds };
      _timerClearError.Tick += TimerClearErrorTick;
    }

    public RelayAsyncCommand LogonCommand { get; }

    public RelayCommand ExitCommand { get; }

    public string Username
    {
      get => _username;
      set
      {
        SetProperty(ref _username, value);
        // Editing either credential re-checks CanLogon and clears any error that is still shown.
        LogonCommand.RaiseCanExecuteChanged();
        ClearProgressText();
      }
    }

    public string Password
    {
      get => _password;
      set
      {
        SetProperty(ref _password, value);
        LogonCommand.RaiseCanExecuteChanged();
        ClearProgressText();
      }
    }

    public bool IsBusy
    {
      get => _isBusy;
      set
      {
        SetProperty(ref _isBusy, value);
      }
    }

    public bool IsEnabled
    {
      get => _isEnabled;
      set
      {
        SetProperty(ref _isEnabled, value);
        // The text brush depends on IsEnabled, so bindings are told to re-read it.
        OnPropertyChanged(nameof(ProgressTextColorBrush));
      }
    }

    public int ProgressValue
    {
      get => _progressValue;
      set
      {
        SetProperty(ref _progressValue, value);
      }
    }

    public int ProgressRange
    {
      get => _progressRange;
      set
      {
        SetProperty(ref _progressRange, value);
      }
    }

    public string CurrentProgressText
    {
      get => _currentProgressText;
      set
      {
        SetProperty(ref _currentProgressText, value);
      }
    }

    public string CurrentProgressToolTipText
    {
      get => _currentProgressToolTipText;
      set
      {
        SetProperty(ref _currentProgressToolTipText, value);
      }
    }

    /// <summary>
    /// Orange-red while idle, when any shown text is an error message, and black while a logon is
    /// running.
    /// </summary>
    public Brush ProgressTextColorBrush => IsEnabled ? Brushes.OrangeRed : Brushes.Black;

    private static void DoExit()
    {
      System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// A user name made only of whitespace blocks logon, but a password of spaces is accepted.
    /// </summary>
    private bool CanLogon()
    {
      return !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrEmpty(Password);
    }

    private async Task DoLogon()
    {
      ProgressValue = 1;
      IsBusy = true;
      IsEnabled = false;

      try
      {
        _logger.Verbose("Checking logon...");

        Stopwatch sw = Stopwatch.StartNew();

        IModuleOptionsProvider options = DefaultOptionsProvider.Instance;
        // Discovery writes into this shared default provider, and the same instance is passed to
        // Session.Begin; the authority address, however, is read from the injected provider.
        options.SetOptionValue("UserName", Username);

        // Stopping the timer prevents a pending clear from an earlier failure from wiping this
        // attempt's progress text.
        _timerClearError.Stop();
        ClearProgressText();

        SetProgressText(Resources.LogonDoDiscovery);
        await DoDiscovery(options);

        ++ProgressValue;
        SetProgressText(Resources.LogonCreateSession);

        // Any current session is ended before a new one begins.
        if (Session.Current != null)
        {
          Session.End();
        }

        string authorityUriAddress = _options.GetOptionValue("AuthorityUriAddress");
        AmsLoginResult loginResult = await _loginClient.ResourceOwnerLoginAsync(authorityUriAddress,
          "MapViewDesktopApp",
          null,
          Username,
          Password,
          MapViewConstants.RequiredScopes);

        // A login error becomes an exception so it takes the common failure path below.
        if (loginResult.IsError)
        {
          throw new InvalidOperationException(loginResult.Error);
        }

        ISession session = Session.Begin(DefaultOptionsProvider.Instance, _authorizationPolicies, loginResult);
        // Each one-millisecond delay yields to the dispatcher, so the progress text and counter
        // can repaint before the next step.
        await Task.Delay(1);

        ++ProgressValue;
        SetProgressText(Resources.LogonDoLogonText);
        await session.LogonAsync();
        SetProgressText(Resources.LogonSuccessfulLogon);
        ++ProgressValue;
        await Task.Delay(1);

        _logger.Verbose("Logon successful, executing preload tasks...");
        Stopwatch swPreload = Stopwatch.StartNew();

        foreach (IPreloadTask preloadTask in _tasks)
        {
          SetProgressText(preloadTask.ProgressText);
          await Task.Delay(1);

          _logger.Verbose("Executing preload task: " + preloadTask.ProgressText);

          Stopwatch swTask = Stopwatch.StartNew();
          await preloadTask.ExecuteAsync();
          swTask.Stop();

          _logger.Verbose($"Executed preload task: {preloadTask.ProgressText} ({swTask.ElapsedMilliseconds}ms)");

          ++ProgressValue;
          await Task.Delay(1);
        }

        swPreload.Stop();
        _logger.Verbose($"Preload tasks executed ({swPreload.ElapsedMilliseconds}ms)");

        // Credentials are cleared only after every preload task has succeeded. Each setter also
        // re-checks CanLogon and clears the progress text.
        Username = null;

        Password = null;

        _numLogonErrors = 0;

        sw.Stop();
        _logger.Verbose($"Logon execution time: {sw.ElapsedMilliseconds}ms");

        ClearProgressText();

        _logger.Verbose("Moving to next page");
        await _onLogonCompleted();
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Logon failed");
        string userFriendlyMessage = Resources.LogonFailedLogon;

        if (ex is SecurityException)
        {
          // This is a bad password. Avoid brute force attacks by adding increasing delays.

          if (_numLogonErrors < 10)
            _numLogonErrors++;

          // The delay is (n - 3) squared seconds once n exceeds 3. The 4th failure waits 1 s, the
          // 5th waits 4 s, and from the 10th failure on, every failure waits 49 s.
          if (_numLogonErrors > 3)
          {
            await Task.Delay((int)(Math.Pow(_numLogonErrors - 3, 2) * 1000));
          }
        }
        else if (_exceptionPolicy.IsTransientError(ex))
        {
          // The exception policy decides which errors count as transient; those show the
          // backend-offline message instead of the generic one.
          userFriendlyMessage = Resources.MsgErrorBackendOffline;
        }

        // This runs for every failure, including failures that occur after Session.Begin has
        // succeeded.
        Password = null;
        Session.End();
        // The tooltip carries the inner exception's message when there is one, and the exception's
        // own message otherwise.
        SetProgressText(userFriendlyMessage, ex.InnerException != null ? ex.InnerException.Message : ex.Message);
        _timerClearError.Start();
      }
      finally
      {
        // This also runs after success, once the completion callback has returned.
        IsBusy = false;
        IsEnabled = true;
        ProgressValue = 0;
      }
    }

    /// <summary>
    /// Reads the discovery document from the configured address. It stores the authority and alarms
    /// addresses in the given options, and stores the discovery address itself as the API address.
    /// ConfigureAwait(false) lets these lines continue off the UI thread, while the caller's await
    /// resumes on its own context; an invalid address makes the Uri constructor throw, and DoLogon
    /// catches that.
    /// </summary>
    private async Task DoDiscovery(IModuleOptionsProvider options)
    {
      var discoveryAddress = options.GetOptionValue("DiscoveryServiceAddress");
      using (Client.IMapViewClient client = await _factory.CreateAsync(new Uri(discoveryAddress)).ConfigureAwait(false))
      {
        var discoveryDocument = await client.Discovery.GetAsync().ConfigureAwait(false);
        options.SetOptionValue("AuthorityUriAddress", discoveryDocument.AuthorityUrl);
        options.SetOptionValue("AlarmsApiAddress", discoveryDocument.AlarmsApiUrl);
        options.SetOptionValue("MapViewApiUrAddress", discoveryAddress);
      }
    }

    /// <summary>
    /// The tooltip defaults to empty, so each normal progress step also clears any earlier error
    /// detail.
    /// </summary>
    private void SetProgressText(string progressText, string toolTipText = "")
    {
      CurrentProgressText = progressText;
      CurrentProgressToolTipText = toolTipText;
    }

    private void ClearProgressText()
    {
      CurrentProgressText = string.Empty;
      CurrentProgressToolTipText = string.Empty;
    }

    private void TimerClearErrorTick(object sender, EventArgs e)
    {
      // The timer stops itself on its first tick, so each failure clears the text only once.
      _timerClearError.Stop();
      ClearProgressText();
    }
  }
}
