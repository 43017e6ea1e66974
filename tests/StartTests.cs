/*
 * Builds a started host and checks how startup wires the kernel, the data model and the audio and
 * video models together. It covers the shared validator, mediator and update objects, the
 * registered kernel actions, and item reports reaching the audio list. It also checks that one
 * MetaWebEx start fans its site hints out to both models, the domain recognizer and the browser
 * URL monitor.
 */
using Capture;
using ManagedInterfaces;
using Xunit;

public class StartTests
{
    [Fact]
    public unsafe void StartCreatesConnectsAndStartsTheDataModel()
    {
        var host = new Started();

        Assert.Same(host.Kernel.FeaturesValidator, host.Model.FeaturesValidator);
        // Copying the action keys into a SortedSet makes the comparison independent of
        // registration order, so the expected array is written in sorted order.
        Assert.Equal(new[] { "CaptureActiveAudio", "CapturePassiveAudio", "CapturePassiveVideo" }, new System.Collections.Generic.SortedSet<string>(host.Kernel.Actions.Keys));
        host.Report(Started.Item(1, CaptureSessionMethod.cap_sessm_RecordInternetAudio, "Song"));
        Assert.Same(host.Model.FindItem(1), Assert.Single(host.Audio.FilteredItems));
        var screenSession = (CRecordScreenVideoSession)host.Video.GetCaptureSession(CaptureSessionMethod.RecordScreenAuto);
        // Shifting the native sticker pointer by 8 bytes gives the root that Module1 maps back to
        // a managed sticker, and that must be the very object the session holds.
        unsafe { Assert.Same(screenSession.Sticker, Module1.GetRecordScreenVideoSticker((RecordScreenVideoStickerRoot*)((byte*)screenSession.Sticker.NativeSticker + 8))); }
    }

    [Fact]
    public void UpdateGivesBothModelsOneUpdateThatRestartsTheHost()
    {
        var host = new Started();

        host.Component.OnUpdateDownloaded("any", "2.1");

        // One downloaded update is shared by both models, and applying it through either one
        // restarts the kernel exactly once.
        Assert.Same(host.Audio.CbUpdate, host.Video.CbUpdate);
        Assert.Equal("2.1", host.Audio.CbUpdate.Version);
        host.Audio.CbUpdate.Apply();
        Assert.Equal(1, host.Kernel.Restarts);
    }

    [Fact]
    public void MediatorIsTheKernels()
    {
        var host = new Started();

        Assert.Same(host.Kernel.Mediator, host.Model.GetMediatorManaged());
    }

    [Fact]
    public void MetaWebExStartReachesBothModelsAndTheWrappers()
    {
        var host = new Started();

        host.Kernel.MetaWebEx.Start(Started.Hints(Started.Hint("Radio", "https://radio.example.com", "radio", MetaWebEx.CaptureMethod.cap_sessm_RecordInternetAudio)), new MetaWebEx.SiteHints());

        Assert.True(host.Audio.IsFeatureEnabled);
        Assert.Equal("radio", Assert.Single(host.Audio.CaptureSiteHints.Server_Sites).SourceKey);
        Assert.Equal("radio", Assert.Single(host.Video.CaptureSiteHints.Server_Sites).SourceKey);
        Assert.Empty(host.Video.CustomSiteHints.Server_Sites);
        // The recognizer also matches a www subdomain with a path against the hint's host and
        // yields the hint's source key.
        Assert.Equal("radio", host.Model.DomainRecognizer.GetSiteHintSourceKey("https://www.radio.example.com/live"));
        host.Video.BrowserUrlMonitor.Start();
        Assert.True(host.Kernel.MetaWebEx.BrowsersUrlsMonitor.IsStarted);
    }
}
