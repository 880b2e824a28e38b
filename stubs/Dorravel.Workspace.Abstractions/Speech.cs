// A stand-in for the Dorravel Workspace host's SDK: the speech provider's and plugins' contracts.
using Dorravel.Workspace.Abstractions.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorravel.Workspace.Abstractions.Providers.Speech
{
    public enum SpeechCapability
    {
        SpeechSynthesis
    }

    public interface ISpeechProvider
    {
        Task<APIResult> Synthesize(object obj);

        Task<APIResult> ListVoices(object obj);
    }

    public interface ISpeechProviderPlugin : IDorravelWorkspacePlugin
    {
        string GetVoicePrefix();

        IEnumerable<SpeechCapability> GetCapabilities();

        Task<APIResult> Synthesize(SpeechSynthesizeRequestModel request);

        Task<APIResult> ListVoices(SpeechVoicesRequestModel request);
    }

    public class SpeechSynthesizeRequestModel
    {
        public string Text { get; set; }
        public string Voice { get; set; }
        public string Plugin { get; set; }
    }

    public class SpeechVoicesRequestModel
    {
        public string Plugin { get; set; }
        public string Language { get; set; }
    }

    public class SpeechVoiceModel
    {
        public string Id { get; set; }
        public string Language { get; set; }
        public string Plugin { get; set; }
    }

    public class SpeechSynthesisResultModel
    {
        public string Plugin { get; set; }
        public string Voice { get; set; }
        public byte[] Audio { get; set; }
    }
}
