/*
 * Drives SpeechProvider against in-memory fake plugins and checks the codes and data it returns,
 * which pins down its routing rules. A voice "prefix:id" goes to the plugin owning that prefix,
 * and a bare voice goes to the saved default or to the first plugin that can synthesize. Listed
 * voices come back qualified with their plugin's prefix and code. Every test builds a fresh
 * provider, and the order of plugins in the context matters.
 */
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Abstractions.Providers.Speech;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Dorravel.Workspace.Provider.Speech.Tests
{
    public class SpeechProviderTests
    {
        private const string ProviderCode = "OBROVIK_PROVIDER_SPEECH";
        private const string DefaultPluginKey = "OBROVIK_PROVIDER_SPEECH_DEFAULT_PLUGIN";

        /// <summary>
        /// Records the last synthesis request and returns canned results. Fails makes ListVoices
        /// report Success false while still attaching its voices, and Throws makes either method
        /// throw.
        /// </summary>
        private class FakePlugin : ISpeechProviderPlugin
        {
            private readonly string _code;
            private readonly string _prefix;
            private readonly bool _canSynthesize;

            public FakePlugin(string code, string prefix, bool canSynthesize = true)
            {
                _code = code;
                _prefix = prefix;
                _canSynthesize = canSynthesize;
            }

            public List<SpeechVoiceModel> Voices { get; set; } = new List<SpeechVoiceModel>();
            public bool Fails { get; set; }
            public Exception Throws { get; set; }
            public SpeechSynthesizeRequestModel Request { get; private set; }

            public string GetCode()
            {
                return _code;
            }

            public string GetVoicePrefix()
            {
                return _prefix;
            }

            public IEnumerable<SpeechCapability> GetCapabilities()
            {
                return _canSynthesize ? new[] { SpeechCapability.SpeechSynthesis } : new SpeechCapability[0];
            }

            public Task<APIResult> Synthesize(SpeechSynthesizeRequestModel request)
            {
                Request = request;
                // The throw inside the conditional runs before Task.FromResult, so the exception
                // leaves the call itself instead of a faulted task. Request is assigned first, so
                // it is recorded even then.
                return Task.FromResult(Throws != null ? throw Throws : new APIResult { Success = true, Data = new SpeechSynthesisResultModel { Voice = request.Voice } });
            }

            public Task<APIResult> ListVoices(SpeechVoicesRequestModel request)
            {
                return Task.FromResult(Throws != null ? throw Throws : new APIResult { Success = !Fails, Data = Voices });
            }
        }

        private static SpeechProvider Provider(params IDorravelWorkspacePlugin[] plugins)
        {
            return new SpeechProvider(new ComponentContext(ProviderCode, plugins), new HttpContextAccessor());
        }

        /// <summary>
        /// Flattens a voice list to "Plugin/Id" pairs in order. It casts Data, so a result whose
        /// Data is not a voice list throws here rather than failing the comparison.
        /// </summary>
        private static string Voices(APIResult result)
        {
            return string.Join(",", ((List<SpeechVoiceModel>)result.Data).Select(v => v.Plugin + "/" + v.Id));
        }

        [Fact]
        public void LoadReportsWhetherAnyPluginIsThere()
        {
            SpeechProvider loaded = Provider(new FakePlugin("A", "ab"));
            SpeechProvider empty = Provider();
            loaded.Load();
            empty.Load();
            Assert.Equal("COMPONENT_LOADED", loaded.Status.Code);
            Assert.Equal("COMPONENT_NOT_LOADED", empty.Status.Code);
        }

        [Fact]
        public async Task InstallAndUnInstallSucceed()
        {
            ComponentContext context = new ComponentContext(ProviderCode, new IDorravelWorkspacePlugin[0]);
            SpeechProvider provider = new SpeechProvider(context, new HttpContextAccessor());
            Assert.Equal("COMPONENT_INSTALLED", (await provider.Install(OBROVIKInstallationPhase.Install, context, new Dictionary<string, object>())).Code);
            Assert.Equal("COMPONENT_UNINSTALLED", (await provider.UnInstall(OBROVIKUnInstallationPhase.UnInstall, context)).Code);
        }

        [Fact]
        public async Task SavedDefaultPluginTakesBareVoices()
        {
            FakePlugin a = new FakePlugin("A", "ab");
            FakePlugin b = new FakePlugin("B", "cd");
            SpeechProvider provider = Provider(a, b);
            provider.SaveConfiguration(new Dictionary<string, object> { [DefaultPluginKey] = "B" });
            // "v1" has no prefix, so it must reach the saved default B even though A comes first.
            // A's Request stays null to prove A was never called.
            await provider.Synthesize("{\"Text\":\"hi\",\"Voice\":\"v1\"}");
            Assert.Null(a.Request);
            Assert.Equal("v1", b.Request.Voice);
        }

        [Fact]
        public async Task SynthesizeGoesToThePluginOfTheVoicePrefix()
        {
            FakePlugin b = new FakePlugin("B", "ab");
            // The plugin is matched by prefix, not by code: "ab" belongs to B here. B receives
            // "v1" with the prefix stripped, and the result comes back re-qualified as "ab:v1" and
            // stamped with code "B", which the fake itself never sets.
            APIResult result = await Provider(new FakePlugin("A", "xy"), b).Synthesize("{\"Text\":\"hi\",\"Voice\":\"ab:v1\"}");
            SpeechSynthesisResultModel synthesis = (SpeechSynthesisResultModel)result.Data;
            Assert.Equal("v1", b.Request.Voice);
            Assert.Equal("ab:v1", synthesis.Voice);
            Assert.Equal("B", synthesis.Plugin);
        }

        [Fact]
        public async Task ListVoicesQualifiesTheVoicesOfEveryPlugin()
        {
            FakePlugin a = new FakePlugin("A", "ab") { Voices = { new SpeechVoiceModel { Id = "v1" }, new SpeechVoiceModel { Id = "c:d" } } };
            FakePlugin b = new FakePlugin("B", "cd") { Voices = { new SpeechVoiceModel { Id = "w1" } } };
            SpeechProvider provider = Provider(a, b);
            // Ids are prefixed with "prefix:" and tagged with the plugin code, in plugin order and
            // then voice order. An id that contains a colon survives: "ab:c:d" splits only at its
            // first colon, so A receives "c:d".
            Assert.Equal("A/ab:v1,A/ab:c:d,B/cd:w1", Voices(await provider.ListVoices("{}")));
            Assert.Equal("ab:c:d", ((SpeechSynthesisResultModel)(await provider.Synthesize("{\"Text\":\"hi\",\"Voice\":\"ab:c:d\"}")).Data).Voice);
            Assert.Equal("c:d", a.Request.Voice);
        }

        /// <summary>
        /// The rows cover, in order: no request, whitespace text, no plugin at all (the host's
        /// PLUGIN_NOT_FOUND), an unknown plugin code, a prefix not owned by the named plugin, and a
        /// prefix no plugin owns.
        /// </summary>
        [Theory]
        [InlineData(null, "SPEECH_INVALID_REQUEST")]
        [InlineData("{\"Text\":\" \"}", "SPEECH_TEXT_IS_EMPTY")]
        [InlineData("{\"Text\":\"hi\"}", "PLUGIN_NOT_FOUND", false)]
        [InlineData("{\"Text\":\"hi\",\"Plugin\":\"X\"}", "SPEECH_PLUGIN_NOT_FOUND")]
        [InlineData("{\"Text\":\"hi\",\"Plugin\":\"A\",\"Voice\":\"cd:v1\"}", "SPEECH_VOICE_NOT_FOUND")]
        [InlineData("{\"Text\":\"hi\",\"Voice\":\"cd:v1\"}", "SPEECH_VOICE_NOT_FOUND")]
        public async Task SynthesizeRefusesWhatItCannotServe(string request, string code, bool withPlugin = true)
        {
            SpeechProvider provider = withPlugin ? Provider(new FakePlugin("A", "ab")) : Provider();
            Assert.Equal(code, (await provider.Synthesize(request)).Code);
        }

        [Fact]
        public async Task SynthesizeChoosesAPluginThatCanSpeak()
        {
            // N cannot synthesize and T throws. Plugin "b" matches B regardless of case. A bare
            // voice with no saved default skips N and lands on A. N's own prefix is refused as
            // unsupported, and T's exception becomes SPEECH_REQUEST_FAILED with its message in
            // Data.
            SpeechProvider provider = Provider(new FakePlugin("N", "nn", false), new FakePlugin("A", "ab"), new FakePlugin("B", "cd"),
                new FakePlugin("T", "tt") { Throws = new Exception("boom") });
            Assert.Equal("B", ((SpeechSynthesisResultModel)(await provider.Synthesize("{\"Text\":\"hi\",\"Plugin\":\"b\",\"Voice\":\"v1\"}")).Data).Plugin);
            Assert.Equal("A", ((SpeechSynthesisResultModel)(await provider.Synthesize("{\"Text\":\"hi\",\"Voice\":\"v1\"}")).Data).Plugin);
            Assert.Equal("SPEECH_CAPABILITY_NOT_SUPPORTED", (await provider.Synthesize("{\"Text\":\"hi\",\"Voice\":\"nn:v1\"}")).Code);
            APIResult failed = await provider.Synthesize("{\"Text\":\"hi\",\"Voice\":\"tt:v1\"}");
            Assert.Equal("SPEECH_REQUEST_FAILED", failed.Code);
            Assert.Contains("boom", (string)failed.Data);
        }

        [Fact]
        public async Task ListVoicesFiltersAndSkipsBrokenPlugins()
        {
            FakePlugin a = new FakePlugin("A", "ab")
            {
                Voices =
                {
                    new SpeechVoiceModel { Id = "v1", Language = "en-US" },
                    new SpeechVoiceModel { Id = "v2", Language = "fr" },
                    new SpeechVoiceModel { Id = "v3" },
                    new SpeechVoiceModel { Id = " ", Language = "en" },
                    new SpeechVoiceModel { Id = "v4", Language = "en", Plugin = "OTHER" }
                }
            };
            FakePlugin b = new FakePlugin("B", "cd") { Voices = { new SpeechVoiceModel { Id = "w1", Language = "en" } } };
            FakePlugin fails = new FakePlugin("F", "ff") { Fails = true, Voices = { new SpeechVoiceModel { Id = "x1" } } };
            SpeechProvider provider = Provider(new FakePlugin("T", "tt") { Throws = new Exception("boom") }, a, fails, b);
            // With Language "en", "en-US" and a voice with no language pass, while "fr" and the
            // blank id are dropped. A voice that already carries a Plugin ("OTHER") keeps it, but
            // its id still gets A's prefix. The throwing T and the failing F contribute nothing,
            // and the call still succeeds.
            Assert.Equal("A/ab:v1,A/ab:v3,OTHER/ab:v4,B/cd:w1", Voices(await provider.ListVoices("{\"Language\":\"en\"}")));
            // The plugin filter ignores case, and an unknown code gives the speech-specific
            // not-found code.
            Assert.Equal("B/cd:w1", Voices(await provider.ListVoices("{\"Plugin\":\"b\"}")));
            Assert.Equal("SPEECH_PLUGIN_NOT_FOUND", (await provider.ListVoices("{\"Plugin\":\"x\"}")).Code);
        }

        [Fact]
        public void SaveConfigurationStoresTheFirstPluginWhenNoneIsChosen()
        {
            ComponentContext context = new ComponentContext(ProviderCode, new[] { new FakePlugin("A", "ab"), new FakePlugin("B", "cd") });
            SpeechProvider provider = new SpeechProvider(context, new HttpContextAccessor());
            // A null configuration stores the first plugin's code as the default. A later blank
            // value counts as no choice, so the stored default goes back to "A" instead of keeping
            // "B" or " ".
            provider.SaveConfiguration(null);
            Assert.Equal("A", context.Config.GetConfig(ProviderCode, DefaultPluginKey));
            provider.SaveConfiguration(new Dictionary<string, object> { [DefaultPluginKey] = "B" });
            provider.SaveConfiguration(new Dictionary<string, object> { [DefaultPluginKey] = " " });
            Assert.Equal("A", context.Config.GetConfig(ProviderCode, DefaultPluginKey));
        }
    }
}
