// A stand-in for the Dorravel Workspace host's SDK: the context the host hands a provider.
using System.Collections.Generic;
using System.Linq;

namespace Dorravel.Workspace.Abstractions.Core
{
    public class ComponentConfig
    {
        private readonly Dictionary<(string, string), string> _values = new Dictionary<(string, string), string>();

        public void SetConfig(string scope, string key, string value)
        {
            _values[(scope, key)] = value;
        }

        public string GetConfig(string scope, string key)
        {
            return _values.GetValueOrDefault((scope, key));
        }
    }

    public interface IComponentContext
    {
        ComponentConfig Config { get; }

        IEnumerable<IDorravelWorkspacePlugin> GetProviderPlugins();

        IDorravelWorkspacePlugin GetProviderDefaultPlugin();
    }

    /// <summary>
    /// The host's context for one provider: the plugins handed to it and an in-memory configuration store.
    /// </summary>
    public class ComponentContext : IComponentContext
    {
        private readonly string _providerCode;
        private readonly List<IDorravelWorkspacePlugin> _plugins;

        public ComponentContext(string providerCode, IEnumerable<IDorravelWorkspacePlugin> plugins)
        {
            _providerCode = providerCode;
            _plugins = plugins.ToList();
        }

        public ComponentConfig Config { get; } = new ComponentConfig();

        public IEnumerable<IDorravelWorkspacePlugin> GetProviderPlugins()
        {
            return _plugins;
        }

        /// <summary>
        /// The plugin whose code is stored under the provider's code and key "{providerCode}_DEFAULT_PLUGIN".
        /// </summary>
        public IDorravelWorkspacePlugin GetProviderDefaultPlugin()
        {
            string code = Config.GetConfig(_providerCode, _providerCode + "_DEFAULT_PLUGIN");
            return code == null ? null : _plugins.FirstOrDefault(p => p.GetCode() == code);
        }
    }
}
