/*
 * Base for view models that gives subclasses a shared logger and an application state field, plus
 * empty virtual Dispose and Clear methods to override.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.Presentation.ViewModels.Base;

public abstract class ViewModelBase : NotifyPropertyChangedBase, IDisposable
{
    protected ILogger _logger;
    protected ApplicationStateSaveModel ApplicationStateSaveModel;

    public virtual void Dispose()
    {
    }

    public virtual void Clear()
    {
    }
}
