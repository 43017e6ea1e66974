/*
 * Declares two parameterless, void callback delegate types for stream creation and joining events.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using ManagedInterfaces;

namespace Capture
{
    #region Delegates
    delegate void OnStreamPreCreatedDelegate();
    delegate void OnStreamJoiningEndedDelegate();
    #endregion
}
