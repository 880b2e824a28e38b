/*
 * Builds a ComponentContext that holds only the espeak-ng plugin and passes the same context to
 * the SpeechProvider and to the Install and UnInstall calls. Status is printed once, after Load
 * has run and before any input is read. The loop ends only when standard input does.
 */
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Plugin.Espeak;
using Dorravel.Workspace.Provider.Speech;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dorravel.Workspace.Example
{
    /// <summary>
    /// Does the host's part: loads the provider with the espeak-ng plugin, then runs one
    /// "ACTION JSON" line of standard input at a time and prints its APIResult as JSON.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            ComponentContext context = new ComponentContext("OBROVIK_PROVIDER_SPEECH", new IDorravelWorkspacePlugin[] { new EspeakSpeechPlugin() });
            SpeechProvider provider = new SpeechProvider(context, new HttpContextAccessor());
            provider.Load();
            Console.WriteLine(JsonSerializer.Serialize(provider.Status));

            string line;

            while ((line = Console.ReadLine()) != null)
            {
                // Splits at the first space only, so in 'synthesize {"Text":"hi there"}' the whole
                // object stays together. A bare "uninstall" leaves json null, and an empty line
                // gives the action "", which the default branch reports as unknown.
                string[] parts = line.Trim().Split(' ', 2);
                string json = parts.Length > 1 ? parts[1] : null;
                // install and configure receive a parsed dictionary, while voices and synthesize
                // receive the raw JSON text.
                APIResult result = parts[0] switch
                {
                    "install" => await provider.Install(OBROVIKInstallationPhase.Install, context, ActionHelper.DeserializeSingleValue<Dictionary<string, object>>(json)),
                    "uninstall" => await provider.UnInstall(OBROVIKUnInstallationPhase.UnInstall, context),
                    "configure" => provider.SaveConfiguration(ActionHelper.DeserializeSingleValue<Dictionary<string, object>>(json)),
                    "voices" => await provider.ListVoices(json),
                    "synthesize" => await provider.Synthesize(json),
                    _ => ErrorCodes.Get().Generic().GENERIC.GetAPIResult("Unknown action: " + parts[0])
                };
                // Data is typed object, so System.Text.Json writes its runtime type, and byte
                // arrays such as audio come out as Base64 strings.
                Console.WriteLine(JsonSerializer.Serialize(result));
            }
        }
    }
}
