/*
 * An asynchronous command that only asks the injected renavigator to switch views and then logs;
 * it finishes synchronously by returning Task.CompletedTask.
 */
using JalbeDex.ApplicationCore.Services.State;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace JalbeDex.Presentation.Commands;

public class RenavigateCommand : AsyncCommandBase
{
    private readonly IRenavigator _renavigator;
    /// <summary>
    /// Kept alongside the base class logger; both receive the same injected instance.
    /// </summary>
    private ILogger _logger;

    public RenavigateCommand(IRenavigator renavigator, ILogger<RenavigateCommand> logger) : base(logger)
    {
        _renavigator = renavigator;
        _logger = logger;

        _logger.LogInformation("Initialized RenavigateCommand");
    }

    protected override Task ExecuteAsync(object parameter)
    {
        _renavigator.Renavigate();

        _logger.LogInformation("Location: RenavigateCommand - Call Execute");
               
        return Task.CompletedTask;
    }
}
