/*
 * Converts enum values between the MetaWebEx, Capture and UserDataEvents types by member name
 * through ByName. The numeric values need not line up, but every source name must exist in the
 * target type. The capture-method conversion works differently: it gives Active for the two
 * screen-recording methods and Passive for every other method.
 */
using System;
using Capture;
using TormeraComponents;

internal partial class Module1
{
    /// <summary>The value of the enum type T with the same name.</summary>
    internal static T ByName<T>(Enum value)
    {
        // ToString gives the member name. For example, MetaWebEx.CaptureMethod.RecordScreenAuto
        // gives RecordScreenAuto, which parses to CaptureSessionMethod.RecordScreenAuto. A name
        // missing from T makes Enum.Parse throw ArgumentException.
        return (T)Enum.Parse(typeof(T), value.ToString());
    }

    internal static CaptureSessionMethod CaptureMethod_MWE2Capture(MetaWebEx.CaptureMethod method) { return ByName<CaptureSessionMethod>(method); }

    internal static MovieNameQuality MovieNameQuality_MWE2Capture(MetaWebEx.MovieNameQuality quality) { return ByName<MovieNameQuality>(quality); }

    internal static PlayerType PlayerType_MWE2Capture(MetaWebEx.PlayerType playerType) { return ByName<PlayerType>(playerType); }

    internal static UserDataEvents.SaveAudioResult AudioDownloadResult_CaptureToUDE(DownloadResult result) { return ByName<UserDataEvents.SaveAudioResult>(result); }

    internal static UserDataEvents.SaveVideoResult DownloadResult_CaptureToUDE(DownloadResult result) { return ByName<UserDataEvents.SaveVideoResult>(result); }

    /// <summary>Screen recordings are active captures; streams taken as they play are passive.</summary>
    internal static UserDataEvents.SaveVideoCaptureMethod CaptureMethod_CaptureToUDE(CapturedItem item)
    {
        CaptureSessionMethod method = item.CoreItem.CaptureMethod;
        return method == CaptureSessionMethod.RecordScreenAuto || method == CaptureSessionMethod.RecordScreenManual
            ? UserDataEvents.SaveVideoCaptureMethod.Active : UserDataEvents.SaveVideoCaptureMethod.Passive;
    }
}
