// A stand-in for the Dorravel Workspace host's SDK: only the members that the speech provider calls.
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dorravel.Workspace.Abstractions.Core
{
    public class APIResult
    {
        public bool Success { get; set; }
        public string Code { get; set; }
        public object Data { get; set; }
    }

    public class ResultCode
    {
        public ResultCode(bool success, string code)
        {
            Success = success;
            Code = code;
        }

        public bool Success { get; }
        public string Code { get; }

        public APIResult GetAPIResult(object data = null)
        {
            return new APIResult { Success = Success, Code = Code, Data = data };
        }
    }

    public class DorravelWorkspaceSuccessCodes
    {
        public ResultCode COMPONENT_LOADED = new ResultCode(true, "COMPONENT_LOADED");
        public ResultCode COMPONENT_INSTALLED = new ResultCode(true, "COMPONENT_INSTALLED");
        public ResultCode COMPONENT_UNINSTALLED = new ResultCode(true, "COMPONENT_UNINSTALLED");
    }

    public class CoreSuccessCodes
    {
        public ResultCode CONFIGURATION_SET_SUCCESSFULLY = new ResultCode(true, "CONFIGURATION_SET_SUCCESSFULLY");
    }

    public class SuccessCodes
    {
        public static SuccessCodes Get()
        {
            return new SuccessCodes();
        }

        public DorravelWorkspaceSuccessCodes DorravelWorkspace()
        {
            return new DorravelWorkspaceSuccessCodes();
        }

        public CoreSuccessCodes Core()
        {
            return new CoreSuccessCodes();
        }
    }

    public class DorravelWorkspaceErrorCodes
    {
        public ResultCode COMPONENT_NOT_LOADED = new ResultCode(false, "COMPONENT_NOT_LOADED");
        public ResultCode PLUGIN_NOT_FOUND = new ResultCode(false, "PLUGIN_NOT_FOUND");
    }

    public class GenericErrorCodes
    {
        public ResultCode GENERIC = new ResultCode(false, "GENERIC");
    }

    public class ErrorCodes
    {
        public static ErrorCodes Get()
        {
            return new ErrorCodes();
        }

        public DorravelWorkspaceErrorCodes DorravelWorkspace()
        {
            return new DorravelWorkspaceErrorCodes();
        }

        public GenericErrorCodes Generic()
        {
            return new GenericErrorCodes();
        }
    }

    public enum OBROVIKInstallationPhase
    {
        Install
    }

    public enum OBROVIKUnInstallationPhase
    {
        UnInstall
    }

    public interface IDorravelWorkspacePlugin
    {
        string GetCode();
    }

    public abstract class DorravelWorkspaceProviderBase
    {
        public APIResult Status { get; set; }

        public abstract bool IsRequired { get; }

        public abstract string GetCode();

        public abstract void Load();

        public abstract APIResult SaveConfiguration(Dictionary<string, object> configs);

        public abstract Task<APIResult> Install(OBROVIKInstallationPhase phase, IComponentContext componentContext, Dictionary<string, object> user);

        public abstract Task<APIResult> UnInstall(OBROVIKUnInstallationPhase phase, IComponentContext componentContext);
    }

    public class ProviderOBROVIKConfiguration
    {
    }

    public class OBROVIKConfiguration
    {
        public static OBROVIKConfiguration Get()
        {
            return new OBROVIKConfiguration();
        }

        public ProviderOBROVIKConfiguration Provider()
        {
            return new ProviderOBROVIKConfiguration();
        }
    }

    public static class ActionHelper
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Reads a string as JSON text; any other value is written as JSON and read back as T.
        /// </summary>
        public static T DeserializeSingleValue<T>(object value)
        {
            if (value == null)
            {
                return default;
            }

            return JsonSerializer.Deserialize<T>(value as string ?? JsonSerializer.Serialize(value), _options);
        }

        public static List<T> DeserializeListValue<T>(object value)
        {
            return DeserializeSingleValue<List<T>>(value);
        }
    }
}
