/*
 * Visits template files concurrently and gathers one TMetadata per template, with subclasses doing
 * the per-file work in OnVisitTemplateAsync. Every visit goes through GetTemplateMetadataAsync. It
 * answers from the case-insensitive initial dictionary when the path is there, and otherwise from
 * _templateMetadataCache, whose value factory runs OnVisitTemplateAsync on the thread pool. The
 * recursive methods walk ReferencedTemplateFilePaths breadth-first in batches no larger than the
 * processor count.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Parser
{
	public abstract class ParallelTemplateVisitor<TMetadata, TProgress>
		where TMetadata : ITemplateReferences<TMetadata>
    {

        /// <summary>
        /// Null when no initial metadata was passed. Paths found here, compared without regard to
        /// case, skip the cache and OnVisitTemplateAsync entirely.
        /// </summary>
        private ImmutableDictionary<string, TMetadata> _initialTemplateMetadataDict;
		private Utility.AsyncCacheExt<string, TMetadata, TProgress> _templateMetadataCache;

		protected abstract Task<TMetadata> OnVisitTemplateAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<TProgress> progress);

		protected ParallelTemplateVisitor() : this(initialTemplateMetadata: null) { }
		protected ParallelTemplateVisitor(IEnumerable<KeyValuePair<string, TMetadata>> initialTemplateMetadata)
		{
			if (initialTemplateMetadata != null) { _initialTemplateMetadataDict = ImmutableDictionary.CreateRange(StringComparer.OrdinalIgnoreCase, initialTemplateMetadata); }
			// The value factory is the four-argument overload below, and the cache uses the same
			// case-insensitive comparer as the dictionary and the visited set.
			_templateMetadataCache = new Utility.AsyncCacheExt<string, TMetadata, TProgress>(comparer: StringComparer.OrdinalIgnoreCase, 
				valueFactory: GetTemplateMetadataAsync);
		}

		protected Task<TMetadata> VisitTemplateAsync(
			string templateFilePath, 
			CancellationToken cancellationToken = default, 
			IProgress<TProgress> progress = null) 
			=> GetTemplateMetadataAsync(templateFilePath, cancellationToken, progress);

		/// <summary>
		/// Starts all visits at once with no batching, and the results come back in the order of
		/// the input paths.
		/// </summary>
		protected Task<TMetadata[]> VisitTemplatesAsync(
			IEnumerable<string> templateFilePaths, 
			CancellationToken cancellationToken = default, 
			IProgress<TProgress> progress = null) 
			=> Task.WhenAll(templateFilePaths.Select(tfp => VisitTemplateAsync(tfp, cancellationToken, progress)));

		protected Task<TMetadata[]> VisitTemplateRecursiveAsync(
			string templateFilePath, 
			CancellationToken cancellationToken = default, 
			IProgress<TProgress> progress = null) 
			=> VisitTemplateAndDependenciesAsync(templateFilePath, cancellationToken, progress);

		/// <summary>
		/// Each path gets its own traversal and visited set, so a template shared by two roots
		/// appears in both inner arrays.
		/// </summary>
		protected Task<TMetadata[][]> VisitTemplatesRecursiveAsync(
			IEnumerable<string> templateFilePaths, 
			CancellationToken cancellationToken = default, 
			IProgress<TProgress> progress = null)
			=> Task.WhenAll(templateFilePaths.Select(filePath => VisitTemplateAndDependenciesAsync(filePath, cancellationToken, progress)));

		private Task<TMetadata> GetTemplateMetadataAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<TProgress> progress)
		{
			if (templateFilePath == null) { throw new ArgumentNullException(paramName: nameof(templateFilePath)); }
			if (string.IsNullOrWhiteSpace(templateFilePath)) { throw new ArgumentException(message: "Cannot be empty or white space.", paramName: nameof(templateFilePath)); }
			if (_initialTemplateMetadataDict != null && _initialTemplateMetadataDict.TryGetValue(templateFilePath, out var md))
				return Task.FromResult(md);
			else
				return _templateMetadataCache[templateFilePath, cancellationToken, progress];
		}
		private Task<TMetadata> GetTemplateMetadataAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<TProgress> progress, object userState)
		{
			// Task.Run with an async delegate unwraps the inner task, so the returned task
			// finishes when OnVisitTemplateAsync finishes, not when it merely starts.
			return Task.Run<TMetadata>(() => OnVisitTemplateAsync(templateFilePath, cancellationToken, progress));
		}

		// Recursively visit a template, and all of the templates the initial template depends on.
		private async Task<TMetadata[]> VisitTemplateAndDependenciesAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<TProgress> progress)
		{
			var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var remainder = new List<string>();
			
			var result = new List<TMetadata>();
			// Marking the root visited up front keeps a template that refers back to itself,
			// directly or through a cycle, from being queued again.
			visited.Add(templateFilePath);
			remainder.Add(templateFilePath);
			while (remainder.Count > 0)
			{
				// Caps each batch. For example, with 4 processors and 6 queued paths, 4 are
				// visited now, and the other 2 join any newly found references in the next round.
				var count = Math.Min(remainder.Count, Environment.ProcessorCount);
				var mdcoll = await Task.WhenAll(remainder.Take(count).Select(filePath => VisitTemplateAsync(filePath, cancellationToken, progress))).ConfigureAwait(false);
				remainder.RemoveRange(0, count);
				// Run through all of the template metadata we've retrieved so far
				foreach (var md in mdcoll)
				{
					result.Add(md);
					// Look through template dependencies that we don't already have
					foreach (var fp in md.ReferencedTemplateFilePaths)
					{
						if (!visited.Contains(fp))
						{
							visited.Add(fp);
							remainder.Add(fp);
						}
					}
				}
			}
			// The root's metadata comes first, followed by dependencies in the order they were
			// discovered.
			return result.ToArray();
		}
	}
}
