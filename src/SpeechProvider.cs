using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Abstractions.Providers.Speech;
using Dorravel.Workspace.Provider.Speech.Extensions;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dorravel.Workspace.Provider.Speech
{
    /// <summary>
    /// The Speech provider. It does not talk to any speech engine itself: an application
    /// extended speech plugin implements a concrete engine. The provider discovers those
    /// plugins and forwards voice listing and speech synthesis requests to them.
    /// </summary>
    public class SpeechProvider : DorravelWorkspaceProviderBase, ISpeechProvider
    {
        private readonly IComponentContext _componentContext;

        public SpeechProvider(IComponentContext componentContext, IHttpContextAccessor httpContextAccessor)
        {
            _componentContext = componentContext ?? throw new InvalidOperationException("ComponentContext must be provided via factory in SpeechProvider");
        }

        public override bool IsRequired => false;

        public override string GetCode()
        {
            return "OBROVIK_PROVIDER_SPEECH";
        }

        public override void Load()
        {
            bool isLoaded = true;

            // Any provider plugin counts as loaded here, not only speech plugins.
            if (!_componentContext.GetProviderPlugins().Any())
            {
                isLoaded = false;
            }

            this.Status = isLoaded ? SuccessCodes.Get().DorravelWorkspace().COMPONENT_LOADED.GetAPIResult() : ErrorCodes.Get().DorravelWorkspace().COMPONENT_NOT_LOADED.GetAPIResult();
        }

        public override APIResult SaveConfiguration(Dictionary<string, object> configs)
        {
            if (configs == null)
            {
                configs = new Dictionary<string, object>();
            }

            string speechProviderDefaultConfigKey = OBROVIKConfiguration.Get().Provider().Speech().SpeechProviderDefaultPlugin;
            string selectedPluginCode = configs.GetValueOrDefault(speechProviderDefaultConfigKey)?.ToString();

            // A missing or blank choice, or null configs, stores the first provider plugin's code.
            // With no plugin installed, First throws.
            _componentContext.Config.SetConfig(this.GetCode(), speechProviderDefaultConfigKey, string.IsNullOrWhiteSpace(selectedPluginCode) ? _componentContext.GetProviderPlugins().First().GetCode() : selectedPluginCode);

            return SuccessCodes.Get().Core().CONFIGURATION_SET_SUCCESSFULLY.GetAPIResult();
        }

        public override async Task<APIResult> Install(OBROVIKInstallationPhase phase, IComponentContext componentContext, Dictionary<string, object> user)
        {
            try
            {
                return SuccessCodes.Get().DorravelWorkspace().COMPONENT_INSTALLED.GetAPIResult();
            }
            catch (Exception ex)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
            }
        }

        public override async Task<APIResult> UnInstall(OBROVIKUnInstallationPhase phase, IComponentContext componentContext)
        {
            try
            {
                return SuccessCodes.Get().DorravelWorkspace().COMPONENT_UNINSTALLED.GetAPIResult();
            }
            catch (Exception ex)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
            }
        }

        /// <summary>
        /// Delegates speech synthesis to one of the installed speech plugins.
        /// The request <c>Voice</c> may be a bare voice id (selects the default
        /// plugin) or one qualified with the plugin voice prefix followed by a
        /// colon (selects that plugin).
        /// </summary>
        public async Task<APIResult> Synthesize(object obj)
        {
            SpeechSynthesizeRequestModel requestData = ActionHelper.DeserializeSingleValue<SpeechSynthesizeRequestModel>(obj);

            if (requestData == null)
            {
                return ErrorCodes.Get().Speech().INVALID_REQUEST.GetAPIResult();
            }

            if (string.IsNullOrWhiteSpace(requestData.Text))
            {
                return ErrorCodes.Get().Speech().TEXT_IS_EMPTY.GetAPIResult();
            }

            try
            {
                // Only plugins implementing ISpeechProviderPlugin can be picked.
                List<ISpeechProviderPlugin> plugins = _componentContext.GetProviderPlugins().OfType<ISpeechProviderPlugin>().ToList();

                if (!plugins.Any())
                {
                    return ErrorCodes.Get().DorravelWorkspace().PLUGIN_NOT_FOUND.GetAPIResult();
                }

                (string prefix, string bareVoice) = SplitVoice(requestData.Voice);

                // 1. Choose the plugin.
                ISpeechProviderPlugin plugin;

                if (!string.IsNullOrWhiteSpace(requestData.Plugin))
                {
                    plugin = plugins.FirstOrDefault(p => string.Equals(p.GetCode(), requestData.Plugin, StringComparison.OrdinalIgnoreCase));

                    if (plugin == null)
                    {
                        return ErrorCodes.Get().Speech().PLUGIN_NOT_FOUND.GetAPIResult("Speech plugin not found: " + requestData.Plugin);
                    }

                    // An explicit plugin wins over the voice prefix, but a qualified voice must
                    // still carry that plugin's prefix. A bare voice is accepted as it is.
                    if (prefix != null && !string.Equals(prefix, plugin.GetVoicePrefix(), StringComparison.OrdinalIgnoreCase))
                    {
                        return ErrorCodes.Get().Speech().VOICE_NOT_FOUND.GetAPIResult(requestData.Voice + " is not a voice of " + requestData.Plugin);
                    }
                }
                else if (prefix != null)
                {
                    // When several plugins share a prefix, the first one listed wins.
                    plugin = plugins.FirstOrDefault(p => string.Equals(p.GetVoicePrefix(), prefix, StringComparison.OrdinalIgnoreCase));

                    if (plugin == null)
                    {
                        return ErrorCodes.Get().Speech().VOICE_NOT_FOUND.GetAPIResult("No installed speech plugin has the voice " + requestData.Voice);
                    }
                }
                else
                {
                    // The configured default may not be a speech plugin. In that case the cast
                    // yields null and the fallback below applies.
                    plugin = _componentContext.GetProviderDefaultPlugin() as ISpeechProviderPlugin;

                    if (plugin == null || !plugin.GetCapabilities().Contains(SpeechCapability.SpeechSynthesis))
                    {
                        // Fall back to any installed plugin that can synthesize.
                        plugin = plugins.FirstOrDefault(p => p.GetCapabilities().Contains(SpeechCapability.SpeechSynthesis)) ?? plugin;
                    }
                }

                // This is null only when no default resolved and no plugin can synthesize. A
                // default that cannot synthesize survives the fallback, so the next check reports
                // the missing capability rather than a missing plugin.
                if (plugin == null)
                {
                    return ErrorCodes.Get().DorravelWorkspace().PLUGIN_NOT_FOUND.GetAPIResult();
                }

                if (!plugin.GetCapabilities().Contains(SpeechCapability.SpeechSynthesis))
                {
                    return ErrorCodes.Get().Speech().CAPABILITY_NOT_SUPPORTED.GetAPIResult($"Capability {SpeechCapability.SpeechSynthesis} is not supported by the selected speech plugin");
                }

                // 2. Hand the request over with the voice stripped of its prefix.
                requestData.Voice = bareVoice;

                // The plugin sees only its own id, for example "v1" for "ab:v1". A blank Voice
                // reaches it as null.
                APIResult apiResult = await plugin.Synthesize(requestData);

                if (apiResult.Success && apiResult.Data is SpeechSynthesisResultModel synthesisResult)
                {
                    synthesisResult.Plugin ??= plugin.GetCode();
                    // The caller gets back the qualified form: bare "v1" from a plugin with prefix
                    // "ab" becomes "ab:v1". A Plugin code set by the plugin itself is kept.
                    synthesisResult.Voice = Qualify(plugin, synthesisResult.Voice ?? bareVoice);
                }

                return apiResult;
            }
            catch (Exception ex)
            {
                // Exceptions from selection or from the plugin call come back as REQUEST_FAILED
                // with the exception message.
                return ErrorCodes.Get().Speech().REQUEST_FAILED.GetAPIResult("Plugin call failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Aggregates the voices of every installed speech plugin. When a specific
        /// plugin code is passed in the request, only that plugin contributes. Each
        /// returned voice carries its plugin code and a qualified id.
        /// </summary>
        public async Task<APIResult> ListVoices(object obj)
        {
            SpeechVoicesRequestModel requestData = ActionHelper.DeserializeSingleValue<SpeechVoicesRequestModel>(obj) ?? new SpeechVoicesRequestModel();

            // Code matching ignores case. A blank Plugin keeps every speech plugin.
            List<IDorravelWorkspacePlugin> plugins = _componentContext.GetProviderPlugins()
                .Where(p => p is ISpeechProviderPlugin)
                .Where(p => string.IsNullOrWhiteSpace(requestData.Plugin) || string.Equals(p.GetCode(), requestData.Plugin, StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (!plugins.Any())
            {
                // A failure with no code means no speech plugin is installed. A failure with a
                // code means that plugin was not found.
                return string.IsNullOrWhiteSpace(requestData.Plugin)
                    ? ErrorCodes.Get().DorravelWorkspace().PLUGIN_NOT_FOUND.GetAPIResult()
                    : ErrorCodes.Get().Speech().PLUGIN_NOT_FOUND.GetAPIResult("Speech plugin not found: " + requestData.Plugin);
            }

            List<SpeechVoiceModel> voices = new List<SpeechVoiceModel>();

            foreach (IDorravelWorkspacePlugin component in plugins)
            {
                ISpeechProviderPlugin plugin = (ISpeechProviderPlugin)component;

                try
                {
                    APIResult apiResult = await plugin.ListVoices(requestData);

                    // This deserializes before the Success check. If it throws on a failed result,
                    // the catch below skips only this plugin.
                    List<SpeechVoiceModel> pluginVoices = ActionHelper.DeserializeListValue<SpeechVoiceModel>(apiResult.Data);

                    if (!apiResult.Success || pluginVoices == null)
                    {
                        continue;
                    }

                    foreach (SpeechVoiceModel voice in pluginVoices)
                    {
                        // Voices without an id are dropped, since they could be neither qualified
                        // nor selected.
                        if (voice == null || string.IsNullOrWhiteSpace(voice.Id))
                        {
                            continue;
                        }

                        // Voices with no language survive any filter. Matching is by prefix, so
                        // "en" keeps "en-US".
                        if (string.IsNullOrWhiteSpace(requestData.Language) || string.IsNullOrWhiteSpace(voice.Language) || voice.Language.StartsWith(requestData.Language, StringComparison.OrdinalIgnoreCase))
                        {
                            // A plugin code the plugin set itself is kept. Only blanks take the
                            // listing plugin's code.
                            voice.Plugin = string.IsNullOrWhiteSpace(voice.Plugin) ? component.GetCode() : voice.Plugin;
                            voice.Id = Qualify(plugin, voice.Id);
                            voices.Add(voice);
                        }
                    }
                }
                catch (Exception)
                {
                    // A failing plugin must not break the voice listing of the others.
                    continue;
                }
            }

            return SuccessCodes.Get().Speech().VOICES_LOADED.GetAPIResult(voices);
        }

        /// <summary>
        /// Splits a (possibly) qualified voice id into its plugin voice prefix and the
        /// plugin's own voice id. The first colon in the value marks the prefix.
        /// Returns a null prefix for a bare voice id.
        /// </summary>
        private static (string prefix, string voice) SplitVoice(string voice)
        {
            if (string.IsNullOrWhiteSpace(voice))
            {
                return (null, null);
            }

            voice = voice.Trim();
            int separatorIndex = voice.IndexOf(':');

            // Both a missing colon (-1) and a leading colon (0) mean a bare id, so ":x" stays
            // ":x". Only the first colon splits, so "ab:cd:ef" gives prefix "ab" and voice
            // "cd:ef".
            if (separatorIndex <= 0)
            {
                return (null, voice);
            }

            return (voice.Substring(0, separatorIndex), voice.Substring(separatorIndex + 1));
        }

        /// <summary>
        /// Qualifies a bare voice id with the plugin voice prefix, unless the value
        /// already is qualified.
        /// </summary>
        private static string Qualify(ISpeechProviderPlugin plugin, string voice)
        {
            // Only this plugin's own prefix counts as already qualified, so the plugin's id "cd:ef"
            // becomes "ab:cd:ef", which SplitVoice turns back into "cd:ef".
            if (string.IsNullOrWhiteSpace(voice) || voice.StartsWith(plugin.GetVoicePrefix() + ":", StringComparison.OrdinalIgnoreCase))
            {
                return voice;
            }

            return plugin.GetVoicePrefix() + ":" + voice;
        }
    }
}
