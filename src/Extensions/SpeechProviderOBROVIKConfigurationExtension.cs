/*
 * Adds a Speech() extension to ProviderOBROVIKConfiguration that returns a new object holding the
 * config key name under which the default speech plugin is stored.
 */
using Dorravel.Workspace.Abstractions.Core;

namespace Dorravel.Workspace.Provider.Speech.Extensions
{

    public class SpeechProviderOBROVIKConfiguration
    {
        public string SpeechProviderDefaultPlugin = "OBROVIK_PROVIDER_SPEECH_DEFAULT_PLUGIN";
    }

    public static class SpeechProviderOBROVIKConfigurationExtension
    {
        /// <summary>
        /// The receiver is ignored; each call builds a fresh instance.
        /// </summary>
        public static SpeechProviderOBROVIKConfiguration Speech(this ProviderOBROVIKConfiguration _)
        {
            return new SpeechProviderOBROVIKConfiguration();
        }
    }
}
