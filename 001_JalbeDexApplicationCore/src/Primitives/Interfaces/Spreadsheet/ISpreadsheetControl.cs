/*
 * Disposable spreadsheet-style control that must offer Initialize and Reset.
 */
using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;

public interface ISpreadsheetControl : IDisposable
{
    void Initialize();
    void Reset();
}
