/*
 * Optional load and save hooks with empty default bodies, so an implementer overrides only the
 * ones it needs.
 */
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;

namespace JalbeDex.Presentation.ViewModels.Base;

public interface ISavableViewModel
{
    void Load() { }

    void Load(ApplicationStateSaveModel applicationStateSaveModel, Guid guid) { }
    void Save() {}
}
