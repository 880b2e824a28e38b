// A stand-in for an application's speech plugin: it hands the work to Debian's espeak-ng program.
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Abstractions.Providers.Speech;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Dorravel.Workspace.Plugin.Espeak
{
    public class EspeakSpeechPlugin : ISpeechProviderPlugin
    {
        public string GetCode()
        {
            return "ESPEAK";
        }

        public string GetVoicePrefix()
        {
            return "espeak";
        }

        public IEnumerable<SpeechCapability> GetCapabilities()
        {
            return new[] { SpeechCapability.SpeechSynthesis };
        }

        /// <summary>
        /// One voice a row of "espeak-ng --voices": the id is its voice file, which -v takes.
        /// </summary>
        public async Task<APIResult> ListVoices(SpeechVoicesRequestModel request)
        {
            (int exitCode, byte[] output, string error) = await Run("--voices");

            if (exitCode != 0)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(error);
            }

            List<SpeechVoiceModel> voices = Encoding.UTF8.GetString(output)
                .Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Skip(1)
                .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Select(columns => new SpeechVoiceModel { Id = columns[4], Language = columns[1] })
                .ToList();

            return new APIResult { Success = true, Data = voices };
        }

        public async Task<APIResult> Synthesize(SpeechSynthesizeRequestModel request)
        {
            List<string> arguments = new List<string> { "--stdout" };

            if (!string.IsNullOrWhiteSpace(request.Voice))
            {
                arguments.Add("-v");
                arguments.Add(request.Voice);
            }

            arguments.Add(request.Text);
            (int exitCode, byte[] output, string error) = await Run(arguments.ToArray());

            if (exitCode != 0)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(error);
            }

            return new APIResult { Success = true, Data = new SpeechSynthesisResultModel { Voice = request.Voice, Audio = output } };
        }

        private static async Task<(int, byte[], string)> Run(params string[] arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("espeak-ng", arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using Process process = Process.Start(startInfo);
            MemoryStream output = new MemoryStream();
            Task<string> error = process.StandardError.ReadToEndAsync();
            await process.StandardOutput.BaseStream.CopyToAsync(output);
            await process.WaitForExitAsync();
            return (process.ExitCode, output.ToArray(), (await error).Trim());
        }
    }
}
