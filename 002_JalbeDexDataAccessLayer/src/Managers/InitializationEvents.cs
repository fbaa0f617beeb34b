/*
 * Delegate type for callbacks that receive an initialization step to report progress.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Initialization;

namespace JalbeDex.DataAccessLayer.Managers;

public delegate void InitializationProgressed(InitializationStep initializationStep);
