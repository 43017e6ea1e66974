// Stand-in for the TormeraComponents library. Usage events are telemetry sent to a server; here
// each event (name and values) is kept in a list, and nothing goes over the network.
using System.Collections.Generic;
using System.Linq;

namespace TormeraComponents
{
    public static class UserDataEvents
    {
        public enum SaveAudioCaptureMethod { Unknown, InternetRecording, SoundRecordingWithTagging, SoundRecordingContinuosly }
        public enum SaveAudioResult { Succeeded, Failed, Stopped }
        public enum SaveVideoResult { Succeeded, Failed, Stopped }
        public enum SaveVideoCaptureMethod { Passive, Active }

        public class SaveVideoItemTags
        {
            public string Artist { get; set; }
            public string Title { get; set; }
            public string Album { get; set; }
            public string Genre { get; set; }
            public int Year { get; set; }
            public int TrackNumber { get; set; }
            public string MovieType { get; set; }
            public string Series { get; set; }
            public string Episode { get; set; }
            public int SeasonNr { get; set; }
            public int EpisodeNr { get; set; }

            public override string ToString()
            {
                return string.Join(" - ", new[] { Artist, Series, Title }.Where(text => !string.IsNullOrEmpty(text)));
            }
        }

        public class UsageEvent
        {
            public string Name { get; set; }
            public object[] Values { get; set; }

            public override string ToString()
            {
                return Name + "(" + string.Join(", ", Values.Select(value => value is Dictionary<string, string>
                    ? "{" + string.Join(", ", ((Dictionary<string, string>)value).Select(stat => stat.Key + "=" + stat.Value)) + "}" : value)) + ")";
            }
        }

        public static List<UsageEvent> Events { get; } = new List<UsageEvent>();

        public static bool isRecordVideoEnabledInTVPrograms { get; set; }

        static void Save(string name, params object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                var stats = values[i] as Dictionary<string, string>;
                if (stats != null) values[i] = new Dictionary<string, string>(stats);
            }
            Events.Add(new UsageEvent { Name = name, Values = values });
        }

        public static void SaveAudio_ItemNew(int metaWebId, string sessionId, SaveAudioCaptureMethod captureMethod, SaveVideoItemTags tags, Dictionary<string, string> stats)
        {
            Save("SaveAudio_ItemNew", metaWebId, sessionId, captureMethod, tags, stats);
        }

        public static void SaveAudio_ItemRecord(int metaWebId, string sessionId, Dictionary<string, string> stats)
        {
            Save("SaveAudio_ItemRecord", metaWebId, sessionId, stats);
        }

        public static void SaveAudio_ItemStop(int metaWebId, string sessionId, string siteHintSourceKey, SaveAudioResult result, SaveVideoItemTags tags, Dictionary<string, string> stats)
        {
            Save("SaveAudio_ItemStop", metaWebId, sessionId, siteHintSourceKey, result, tags, stats);
        }

        public static void SaveVideo_ItemRecord(int metaWebId, string sessionId, Dictionary<string, string> stats)
        {
            Save("SaveVideo_ItemRecord", metaWebId, sessionId, stats);
        }

        public static void SaveVideo_ItemStop(int metaWebId, string sessionId, string siteHintSourceKey, SaveVideoResult result, SaveVideoItemTags tags, Dictionary<string, string> stats)
        {
            Save("SaveVideo_ItemStop", metaWebId, sessionId, siteHintSourceKey, result, tags, stats);
        }
    }

    public enum AlternativeQualityFormatType { Video, Audio, VideoOnly }

    public class AlternativeQualityFormatJson
    {
        public string ext { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class PrimaryAlternativeQualityFormat
    {
        public int FormatNumber { get; set; }
        public AlternativeQualityFormatType Type { get; set; }
        public AlternativeQualityFormatJson JsonObj { get; set; }
    }

    /// <summary>Edition facts. This copy is the restricted edition that captures video only from YouTube.</summary>
    public class TormeraInfo
    {
        public static TormeraInfo Instance { get; } = new TormeraInfo();

        public bool CaptureVideoHasOnlyYoutube { get; set; } = true;
    }
}
