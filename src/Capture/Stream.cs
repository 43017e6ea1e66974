using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using MediaManager.Controller.Metadata;
using MediaManager.Model;
using MediaManager.Utilities;
using ManagedInterfaces;
using MediaManager.Instrumentation;
using Utils;
using Errors;
using MediaManager.Controller.MediaSession;

namespace Capture
{
    #region Delegates
    /// <summary>
    /// Callback with no arguments, raised before a stream is created.
    /// </summary>
    delegate void OnStreamPreCreatedDelegate();
    /// <summary>
    /// Callback with no arguments, raised when stream joining has ended.
    /// </summary>
    delegate void OnStreamJoiningEndedDelegate();
    #endregion
}
