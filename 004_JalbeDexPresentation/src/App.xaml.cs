/*
 * Runs the WPF application as a single instance that must be started through the updater, with its
 * services held in a generic host. The constructor exits early if another copy is running or the
 * updater was bypassed, and otherwise builds the host. OnStartup sets the interface language,
 * starts the host and opens the authentication window through the container's WindowManager.
 * OnExit stops and disposes the host.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Entities;
using JalbeDex.Presentation.Controls.Chart.ChartRender;
using JalbeDex.Presentation.HostBuilders;
using JalbeDex.Presentation.SystemLocalization;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace JalbeDex.Presentation {
  public partial class App : Application {
    private readonly IHost _host;

    public App() {
      // If a copy is already running, it gets focus and this process ends, so only one instance
      // stays open.
      Process? existProcess = CheckerService.GetRunningProcess();
      if (existProcess is not null) {
        WindowsOperationsHelper.MakeProcessFocused(existProcess);
        Environment.Exit(0);
      }

      // If the updater did not launch this process, the updater executable in the current
      // directory is started and this process exits.
      if (!CheckerService.IsLaunchedByUpdater()) {
        Process.Start(Path.Join(Environment.CurrentDirectory, Dictionaries.MainUpdater));
        Environment.Exit(0);
      }

      RenderOptions.ProcessRenderMode = RenderMode.Default;
      _host = CreateHostBuilder().Build();
    }

    /// <summary>
    /// Cоздает объекты и выстраивает связь между ними на основе конфигурации
    /// </summary>
    private static IHostBuilder CreateHostBuilder(string[]? args = null) =>
        Host.CreateDefaultBuilder(args)
        .ConfigureLogging(x => x.ClearProviders())
        .ConfigureServices((context, services) => {
          // These are registered as singletons, so every service that resolves the user or the
          // drawn figures gets the same object.
          services.AddSingleton<User>();
          services.AddSingleton<DrawnFiguresSingleton>();
        })
        .AddSerilog()
        .AddConfiguration()
        .AddServices()
        .AddHttpUtilities()
        .AddStates()
        .AddUtils()
        .AddViewModels()
        .AddViews()
        .AddValidators();

    protected override void OnStartup(StartupEventArgs e) {
      // Установить установленный язык интерфейса
      AuthL10N.Instance.UseSystemLanguage();

      // Запуск сервисов
      _host.Start();

      // Первое окно
      WindowManager windowManager = _host.Services.GetRequiredService<WindowManager>();
      Current.Dispatcher.Invoke(() => {
        windowManager.SwitchToAuthenticationWindow();
      });

      base.OnStartup(e);
    }

    /// <summary>
    /// Because the stop is awaited, base.OnExit runs only after the hosted services have stopped.
    /// </summary>
    protected override async void OnExit(ExitEventArgs e) {
      // Остановка сервисов
      await _host.StopAsync();
      _host.Dispose();

      base.OnExit(e);
    }
  }
}
