/*
 * Extends the host's ErrorCodes and SuccessCodes with a Speech() group, reached as
 * ErrorCodes.Get().Speech(). The receiver is never read, and every call builds a fresh set, so a
 * set's public code fields are not shared with any other set.
 */
using Dorravel.Workspace.Abstractions.Core;

namespace Dorravel.Workspace.Provider.Speech.Extensions
{

    public class SpeechErrorCodes
    {
        public ResultCode INVALID_REQUEST = new ResultCode(false, "SPEECH_INVALID_REQUEST");
        public ResultCode TEXT_IS_EMPTY = new ResultCode(false, "SPEECH_TEXT_IS_EMPTY");
        /// <summary>
        /// Its text is SPEECH_PLUGIN_NOT_FOUND, which differs from the host's PLUGIN_NOT_FOUND that
        /// the tests expect when no plugin is loaded at all.
        /// </summary>
        public ResultCode PLUGIN_NOT_FOUND = new ResultCode(false, "SPEECH_PLUGIN_NOT_FOUND");
        public ResultCode VOICE_NOT_FOUND = new ResultCode(false, "SPEECH_VOICE_NOT_FOUND");
        public ResultCode CAPABILITY_NOT_SUPPORTED = new ResultCode(false, "SPEECH_CAPABILITY_NOT_SUPPORTED");
        public ResultCode REQUEST_FAILED = new ResultCode(false, "SPEECH_REQUEST_FAILED");
    }

    public class SpeechSuccessCodes
    {
        public ResultCode VOICES_LOADED = new ResultCode(true, "SPEECH_VOICES_LOADED");
    }

    public static class SpeechProviderResultCodesExtension
    {
        public static SpeechErrorCodes Speech(this ErrorCodes _)
        {
            return new SpeechErrorCodes();
        }

        public static SpeechSuccessCodes Speech(this SuccessCodes _)
        {
            return new SpeechSuccessCodes();
        }
    }
}
