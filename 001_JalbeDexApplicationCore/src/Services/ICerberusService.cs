/*
 * Starts and stops Cerberus levels, stops all levels for one pair, lists levels, connects accounts
 * and reads status. The level list and the status come back as a tuple of a nullable result and a
 * nullable ErrorMessage.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Cerberus;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Services;

public interface ICerberusService
{
    Task<CerberusCreatedLevel?> StartCerberus(CerberusLevel cerberusLevel);
    Task<string?> StopCerberus(CerberusDeleteLevel cerberusLevel);
    Task<string?> StopAllCerberusForPair(CerberusDeleteAllLevels cerberusLevels);
    Task<(List<CerberusCreatedLevel>? createdLevels, string? ErrorMessage)> GetLevels();
    Task<string?> ConnectAccounts(CerberusConnect connect);
    Task<(CerberusStatus? statuses, string? ErrorMessage)> GetStatus();
}
