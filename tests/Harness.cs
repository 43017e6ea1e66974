/*
 * Builds the capture component the way the host does, and gives tests small helpers to feed it
 * engine events and data. The model handles engine reports through the UI dispatcher, so every
 * reporting helper pumps the dispatcher before it returns and the assertions see the handled
 * result. A test makes one Started per case, reports items or stream events through its kernel's
 * engine, then reads the model's items and sub-models.
 */
using System;
using System.Windows.Threading;
using Capture;
using CaptureCore;
using MetaWebEx;
using TormeraItems;

/// <summary>The component as the host starts it, with the host's kernel; the UI dispatcher is
/// pumped so that queued work runs.</summary>
class Started
{
    public readonly HostKernel Kernel = new HostKernel();
    public readonly CaptureTormeraComponent Component = new CaptureTormeraComponent();
    public readonly CaptureDataModel Model;

    public Started()
    {
        // Init must run before the data model is read, and the cast assumes the model is a
        // CaptureDataModel.
        Component.Init(Kernel);
        Model = (CaptureDataModel)Component.getDataModel();
    }

    public CaptureAudioDataModel Audio { get { return (CaptureAudioDataModel)Model.AudioDataModel; } }
    public CaptureVideoDataModel Video { get { return (CaptureVideoDataModel)Model.VideoDataModel; } }

    public static void Pump()
    {
        // Each round posts a Normal-priority callback that ends its nested frame, so work already
        // queued at Normal or higher runs first. Three rounds also let work queued by that work
        // run, up to two levels deep.
        for (int i = 0; i < 3; i++)
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }

    /// <summary>Pumps the dispatcher for the given time, so that its timers tick.</summary>
    public static void PumpFor(TimeSpan time)
    {
        var frame = new DispatcherFrame();
        var timer = new DispatcherTimer { Interval = time };
        // The timer stops itself on its first tick, so the frame ends after one interval, and
        // other timers due sooner tick in the meantime.
        timer.Tick += (sender, e) => { timer.Stop(); frame.Continue = false; };
        timer.Start();
        Dispatcher.PushFrame(frame);
    }

    public static CaptureCoreItem Item(int id, CaptureSessionMethod method, string title = null, string artist = null, string domain = null)
    {
        // IsVideo is false only for the three sound methods. CreationTime grows by one second per
        // id, so id 3 is one second later than id 2.
        return new CaptureCoreItem
        {
            MetaWebId = id, CaptureMethod = method, Domain = domain,
            IsVideo = method != CaptureSessionMethod.cap_sessm_RecordInternetAudio && method != CaptureSessionMethod.cap_sessm_SoundRecordingWithTagging
                && method != CaptureSessionMethod.cap_sessm_SoundRecordingContinuosly,
            Tags = new CaptureCoreItemTags { Title = title, Artist = artist },
            CreationTime = new DateTime(2026, 1, 1).AddSeconds(id)
        };
    }

    /// <summary>The engine reports a new item; returns its state.</summary>
    public CaptureCoreTormeraItemBase Report(CaptureCoreItem item)
    {
        // The state's name is "t" followed by the id, e.g. "t5" for id 5.
        var state = new CaptureCoreTormeraItemBase("t" + item.MetaWebId);
        Kernel.Engine.ReportNewItem(item, state);
        Pump();
        return state;
    }

    public CapturedItem Captured(int id) { return Model.FindItem(id); }

    public void Stream(Action<ICaptureCoreStreamListener> streamEvent)
    {
        Kernel.Engine.ReportStream(streamEvent);
        Pump();
    }

    public static void Download(ManagedTormeraItemState state)
    {
        // Puts the state into the started, downloading phase, as the engine would for a download
        // in progress.
        state.ActivityState = ActivityStateType.ActivityStateStarted;
        state.ProcessingState = ProcessingStateType.ProcessingStateDownloading;
    }

    public static SiteHint Hint(string name, string url, string sourceKey, MetaWebEx.CaptureMethod method)
    {
        return new SiteHint { Name = name, Url = url, SourceKey = sourceKey, Method = method };
    }

    public static SiteHints Hints(params SiteHint[] sites)
    {
        var hints = new SiteHints();
        hints.Sites.AddRange(sites);
        return hints;
    }
}
