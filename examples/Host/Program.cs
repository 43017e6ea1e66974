/*
 * Runs the capture component against HostKernel on one thread. Main sets the encoding profiles,
 * initialises the component, starts MetaWebEx and a video session, then reports an audio item and
 * a video item through the engine. Pump drains the dispatcher between steps, so handlers the
 * component queued have run before the next step and before the results are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Capture;
using CaptureCore;
using MetaWebEx;
using TormeraComponents;
using TormeraItems;

/// <summary>
/// Does the host program's part: loads the capture component with a kernel of its own, starts
/// MetaWebEx with two site hints, lets the engine report one audio and one video item with their
/// stream events, and prints what the component computed.
/// </summary>
static class Program
{
    /// <summary>
    /// Each pass queues a Normal-priority callback that ends its frame, so the frame first runs the
    /// work queued before it at that priority or higher. Three passes also give work queued by that
    /// work a chance to run.
    /// </summary>
    static void Pump()
    {
        for (int i = 0; i < 3; i++)
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }

    static SiteHint Hint(string name, string url, string sourceKey, MetaWebEx.CaptureMethod method)
    {
        return new SiteHint { Name = name, Url = url, SourceKey = sourceKey, Method = method };
    }

    /// <summary>
    /// The stream events carry only the MetaWebId, so the item and its state are reported first.
    /// The pump between stream created and stream started lets the created handlers run before the
    /// state moves to started and downloading.
    /// </summary>
    static void Report(HostKernel kernel, CaptureCoreItem item, string tormeraId)
    {
        var state = new CaptureCoreTormeraItemBase(tormeraId);
        kernel.Engine.ReportNewItem(item, state);
        kernel.Engine.ReportStream(l => l.OnStreamCreated(item.MetaWebId));
        Pump();
        state.ActivityState = ActivityStateType.ActivityStateStarted;
        state.ProcessingState = ProcessingStateType.ProcessingStateDownloading;
        kernel.Engine.ReportStream(l => l.OnStreamStarted(item.MetaWebId));
    }

    static void Main()
    {
        var kernel = new HostKernel();
        ManagedConfig.EncodingProfilesConfig.Instance.AudioProfile = "MP3 256 kbps";
        ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile = "MP4 1080p";
        var component = new CaptureTormeraComponent();
        // The component is initialised with the kernel before MetaWebEx is started further down,
        // so whatever it subscribes to MetaWebEx's Started event hears that start.
        component.Init(kernel);
        IntPtr audioCore = AudioCoreHost.Create();
        component.setAudioCore(audioCore);
        var model = (CaptureDataModel)component.getDataModel();

        var siteHints = new SiteHints();
        siteHints.Sites.Add(Hint("Music Radio", "https://radio.example.com", "radio", MetaWebEx.CaptureMethod.cap_sessm_RecordInternetAudio));
        siteHints.Sites.Add(Hint("TV Shows", "https://tv.example.com", "tv.link", MetaWebEx.CaptureMethod.AdaptiveStreamingOnTVTab));
        kernel.MetaWebEx.Start(siteHints, new SiteHints());

        model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        // With the audio feature set to idle, the TV-tab video session is started, which moves the
        // video feature to idle if it had not started.
        model.VideoDataModel.OnSessionStarted(CaptureSessionMethod.AdaptiveStreamingOnTVTab);
        Pump();

        Report(kernel, new CaptureCoreItem
        {
            MetaWebId = 1, CaptureMethod = CaptureSessionMethod.cap_sessm_RecordInternetAudio, Domain = "radio.example.com",
            Tags = new CaptureCoreItemTags { Artist = "The Band", Title = "A Song" }
        }, "audio-1");
        Report(kernel, new CaptureCoreItem
        {
            MetaWebId = 2, IsVideo = true, CaptureMethod = CaptureSessionMethod.AdaptiveStreamingOnTVTab, Domain = "tv.example.com",
            Tags = new CaptureCoreItemTags { Title = "An Episode", Series = "A Show" }
        }, "video-1");
        Pump();
        AudioCoreHost.SetVolume(audioCore, 40);

        // Prints the site hints the audio model received when MetaWebEx started, each with its
        // capture method.
        Console.WriteLine("Capture site hints: " + string.Join(", ", model.AudioDataModel.CaptureSiteHints.Server_Sites.Select(s => s.Source + " (" + s.CaptureMethod + ")")));
        Console.WriteLine("Audio list: " + string.Join(", ", model.AudioDataModel.FilteredItems.Select(i => i.CoreItem.Tags.Artist + " - " + i.CoreItem.Tags.Title)));
        Console.WriteLine("Video list: " + string.Join(", ", model.VideoDataModel.FilteredItems.Select(i => i.CoreItem.Tags.Series + " - " + i.CoreItem.Tags.Title)));
        Console.WriteLine("Audio feature: " + model.AudioDataModel.FeatureState + ", video feature: " + model.VideoDataModel.FeatureState);
        Console.WriteLine("Volume: " + model.VideoDataModel.Volume);
        Console.WriteLine("Usage events:");
        foreach (var usageEvent in UserDataEvents.Events)
            Console.WriteLine("  " + usageEvent);
    }
}
