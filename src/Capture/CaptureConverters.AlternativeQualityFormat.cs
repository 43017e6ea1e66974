/*
 * Converts the component's alternative quality format to MetaWebEx's by member name, through
 * Module1.ByName.
 */
namespace Capture
{
    partial class CaptureConverters
    {
        public static MetaWebEx.AlternativeQualityFormatType AlternativeQualityFormatType_ManagedToMME(TormeraComponents.AlternativeQualityFormatType type)
        {
            return Module1.ByName<MetaWebEx.AlternativeQualityFormatType>(type);
        }
    }
}
