/*
 * Holds an in-memory assembly session configuration: a flag fixed at construction, and
 * runtime-version-to-URL entries that callers register through AddRuntimeUrl before GetRuntimeUrl
 * can find them.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Core;

namespace EvmeDex.Platform.WorkspaceServices
{
    internal class TestAssemblySessionManagerConfig : IAssemblySessionManagerConfiguration
    {
        private bool _alwaysPresentEndOfInterview;
        private Dictionary<RuntimeVersion, Uri> _runtimeUrls = new Dictionary<RuntimeVersion, Uri>();

        public TestAssemblySessionManagerConfig(bool alwaysPresentEndOfInterview)
        {
            _alwaysPresentEndOfInterview = alwaysPresentEndOfInterview;
        }

        public bool AlwaysPresentEndOfInterview
        {
            get { return _alwaysPresentEndOfInterview; }
        }

        public void AddRuntimeUrl(RuntimeVersion runtimeVersion, Uri runtimeUrl)
        {
            // The indexer overwrites any earlier entry for the same version, so a repeated call
            // keeps the last URL instead of throwing as Dictionary.Add would.
            _runtimeUrls[runtimeVersion] = runtimeUrl;
        }

        public Uri GetRuntimeUrl(RuntimeVersion runtimeVersion)
        {
            Uri runtimeUrl;
            // An unregistered version throws KeyNotFoundException naming that version rather than
            // returning null.
            if (!_runtimeUrls.TryGetValue(runtimeVersion, out runtimeUrl))
                throw new KeyNotFoundException(string.Format("No configuration exists for the runtime version '{0}'", runtimeVersion));
            return runtimeUrl;
        }

        public string GetRuntimePath(RuntimeVersion runtimeVersion)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IRuntimeInfo> AllRuntimes
        {
            get { throw new NotImplementedException(); }
        }
    }
}
