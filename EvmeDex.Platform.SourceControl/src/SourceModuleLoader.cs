/*
 * A short-lived MEF import target that the resolver composes after exports change. Each
 * enumeration of LoadSourceControlModules wraps every imported plugin export in a new
 * SourceControlModule without creating the plugin itself.
 */
using EvmeDex.Platform.SourceControl;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace EvmeDex.Platform.SourceControl
{
    /// <summary>
    /// Helper for MEF purposes when dynamic recomposition is happening.
    /// </summary>
    class SourceModuleLoader
    {
        [ImportMany(typeof(ISourceModule), RequiredCreationPolicy = CreationPolicy.Shared, AllowRecomposition = true)]
        private IEnumerable<Lazy<ISourceModule, ISourceControlIdentity>> SourceControlModules { get; set; }
        
        public IEnumerable<SourceControlModule> LoadSourceControlModules()
        {
            return SourceControlModules.Select(src => new SourceControlModule(src));
        }
    }
}
