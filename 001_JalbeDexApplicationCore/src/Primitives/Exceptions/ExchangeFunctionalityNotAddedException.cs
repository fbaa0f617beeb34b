using System;

namespace JalbeDex.ApplicationCore.Primitives.Exceptions;

/// <summary>
/// Thrown where an exchange has no implementation of a function yet.
/// </summary>
public class ExchangeFunctionalityNotAddedException(string message) : Exception(message);
