using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

using TemplateDesignerProperties = EvmeDex.Platform.Components.Properties.Resources;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Provides access to the structure of a template's associated component collection (CMP) files
	/// and to its <see cref="TemplateProperties"/>.
	/// </summary>
	public sealed class TemplateContext : ITemplateContext
	{
		private readonly string _filePath;
		private readonly TemplatePropertiesDescriptor _propertiesDescriptor;
		private readonly IComponentContext _componentContext;

		/// <summary>
		/// Content of an empty intake template (HDINT) file.
		/// </summary>
		public const string DummyHdInt = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
		                                 "<hd:intakeTemplate xmlns:hd=\"http://www.evmedex.com/schemas/intake_template/2015\">\r\n" +
		                                 "</hd:intakeTemplate>\r\n";

		#region Private Methods

		/// <summary>
		/// Returns a descriptor of the component collection stored in the given CMP file.
		/// </summary>
		/// <param name="filePath">Path to CMP file.</param>
		/// <returns>A ComponentCollectionDescriptor</returns>
		private static ComponentCollectionDescriptor CreateComponentCollectionDescriptor(string filePath,
			AccessMode accessMode,
			ComponentCollectionMode collectionMode,
			Dictionary<string, ComponentCollection>? componentCollectionCache = null)
		{
			ComponentCollection collection = EvmeDex.Platform.Components.ComponentContext.CreateComponentCollection(filePath, accessMode, componentCollectionCache);
			return new ComponentCollectionDescriptor(filePath, collection, collectionMode, Util.GetFileTimeStamp(filePath));
		}

		private static ITemplateContext CreateTemplateContext_HD11(
			string templateFilePath,
			AccessMode accessMode,
			Dictionary<string, ComponentCollection>? componentCollectionCache = null)
		{
			Logger.Log.CreatingTemplateContext(templateFilePath, accessMode.ToString(), false);
			// A version 11 template's primary CMP shares the template's path, with the extension
			// changed to .cmp. Pointed-to and shared CMPs are looked up by file name alone, in the
			// template's folder.
			var collectionFilePath = Util.EnforceActualFileName(Path.ChangeExtension(templateFilePath, ".cmp"));
			var primaryCollectionDescriptor = CreateComponentCollectionDescriptor(collectionFilePath, accessMode, ComponentCollectionMode.Primary, componentCollectionCache);
			ComponentCollectionDescriptor? pointedToCollectionDescriptor = null;
			var pointedToCollectionFilePathFileName = primaryCollectionDescriptor.Collection.GetPrefString("(POINTED TO CMP)", string.Empty);
			if (!string.IsNullOrEmpty(pointedToCollectionFilePathFileName))
			{
				collectionFilePath = Util.EnforceActualFileName(Path.Combine(Path.GetDirectoryName(templateFilePath)!, Path.GetFileNameWithoutExtension(pointedToCollectionFilePathFileName) + ".cmp"));
				pointedToCollectionDescriptor = CreateComponentCollectionDescriptor(collectionFilePath, accessMode, ComponentCollectionMode.PointedTo, componentCollectionCache);
				// A pointed-to CMP may not itself list shared CMPs. Only the primary CMP's shared
				// list is honoured, so this chain is at most one level deep.
				if (pointedToCollectionDescriptor.Collection.HasSharedCmp())
				{
					string error = "The pointed to component file '" + pointedToCollectionDescriptor.FilePath + "' cannot point to shared component files.";
					throw new Exception(error);
				}
			}

			// This Select is deferred, and the lambda writes to the captured collectionFilePath.
			// The shared CMP files are read only when the constructor enumerates the sequence. A
			// missing shared file therefore fails inside the constructor, not here.
			var sharedCollectionDescriptors = primaryCollectionDescriptor.Collection.Preferences.SharedCmp
				.Select(fp =>
				{
					collectionFilePath = Util.EnforceActualFileName(Path.Combine(Path.GetDirectoryName(templateFilePath)!, Path.GetFileNameWithoutExtension(fp) + ".cmp"));
					return CreateComponentCollectionDescriptor(collectionFilePath, AccessMode.ReadOnly, ComponentCollectionMode.Shared, componentCollectionCache);
				});

			return new TemplateContext(templateFilePath, null, primaryCollectionDescriptor, pointedToCollectionDescriptor, sharedCollectionDescriptors);
		}

		#endregion

		#region Creation

		/// <summary>
		/// Create template context that manages access to the template's 
		/// components and properties.
		/// </summary>
		/// <param name="templateFilePath">Path to template file.</param>
		/// <param name="accessMode">Mode to be used when opening template file.</param>
		/// <param name="componentCollectionCache">Dictionary of pre-loaded component collections.</param>
		/// <param name="componentContextCache">Cache of read-only component contexts, keyed by CMP file path.</param>
		/// <returns>An ITemplateContext that represents the content elements and structure of the
		/// given template.</returns>
		public static ITemplateContext CreateTemplateContext(
			string templateFilePath,
			AccessMode accessMode,
			Dictionary<string, ComponentCollection>? componentCollectionCache = null,
			Dictionary<string, IComponentContext>? componentContextCache = null)
		{
			if (String.IsNullOrEmpty(templateFilePath))
				throw new ArgumentNullException("templateFilePath");

			// This is the template file path that will be passed later to the ID lib, so make sure the casing is
			// correct on the actual parts of the file path. This may prevent errors later when ID lib creates an
			// HDGID_DKEXT_VID for this template.
			templateFilePath = Util.EnforceActualFileName(templateFilePath);

			string configFilePath = Util.GetTemplateConfigFilePath(templateFilePath);

			// A missing config file is what marks a template as version 11. In that case the
			// component files are opened directly, and the component context cache is neither read
			// nor filled.
			if (!File.Exists(configFilePath))
			{
				// This is a v11 template without a config file.
				return CreateTemplateContext_HD11(templateFilePath, accessMode, componentCollectionCache);
			}
			else
			{
				Logger.Log.CreatingTemplateContext(templateFilePath, accessMode.ToString(), false);
				string templateFolder = Path.GetDirectoryName(templateFilePath)!;

				// Create the template properties descriptor.

				TemplateProperties configProperties;
				try
				{
					configFilePath = Util.EnforceActualFileName(configFilePath);
					configProperties = CreateTemplateProperties(configFilePath, accessMode);
				}
				catch (TemplatePropertiesSerializationException ex)
				{
					throw new TemplateContextException(String.Format(TemplateDesignerProperties.CONFIG_INVALID, Path.GetFileName(configFilePath)), ex);
				}

				var propertiesDescriptor = new TemplatePropertiesDescriptor(configFilePath, configProperties, Util.GetFileTimeStamp(configFilePath));

				string pointedToCollectionFilePathFileName = propertiesDescriptor.Properties.PointedToCmp;
				if (String.IsNullOrWhiteSpace(pointedToCollectionFilePathFileName))
				{
					throw new TemplateContextException(String.Format(TemplateDesignerProperties.CONFIG_MISSING_POINTED_TO_CMP, Path.GetFileName(configFilePath)));
				}
				string fileName, error;
				// An invalid PointedToCmp value throws a plain Exception here, while the async
				// method throws TemplateContextException. Callers catching only
				// TemplateContextException will see different behaviour between the two paths.
				if (!Util.IsValidPointedToCmp(pointedToCollectionFilePathFileName, out fileName, out error))
				{
					throw new Exception(String.Format(TemplateDesignerProperties.CONFIG_INVALID_POINTED_TO_CMP, Path.GetFileName(configFilePath), pointedToCollectionFilePathFileName, error));
				}
				// The validated fileName is combined with the template's folder, so a pointed-to
				// CMP always resolves next to the template. The case-corrected path is then used
				// as the componentContextCache key.
				string pointedToCollectionFilePath = Path.Combine(templateFolder, fileName);
				pointedToCollectionFilePath = Util.EnforceActualFileName(pointedToCollectionFilePath);

				// Reuse a cached component context in read-only mode
				if (componentContextCache != null && accessMode == AccessMode.ReadOnly && componentContextCache.TryGetValue(pointedToCollectionFilePath, out var componentContext))
				{
					return new TemplateContext(templateFilePath, propertiesDescriptor, componentContext);
				}

				ComponentCollectionDescriptor pointedToCollectionDescriptor;
				try
				{
					// Create the component collections descriptors.
					pointedToCollectionDescriptor = CreateComponentCollectionDescriptor(pointedToCollectionFilePath, accessMode, ComponentCollectionMode.PointedTo, componentCollectionCache);
				}
				catch (ComponentXmlSerializationException ex)
				{
					throw new TemplateContextException(String.Format(TemplateDesignerProperties.CONFIG_POINTED_TO_CMP_INVALIDFILE, Path.GetFileName(configFilePath), fileName), ex);
				}
				catch (FileNotFoundException ex)
				{
					throw new TemplateContextException(String.Format(TemplateDesignerProperties.CONFIG_POINTED_TO_CMP_NOTFOUND, Path.GetFileName(configFilePath), fileName), ex);
				}
				// When the config file points to a version 11 or earlier CMP, that CMP becomes the
				// primary collection and the properties are built from it, not from the config. No shared
				// collections are loaded on this path, and the result is not cached.
				if (pointedToCollectionDescriptor.Collection.FileVersion < 12) {
					// The pointed to CMP is actually a HD11 CMP file and the .template.config file is an
					// empty shell. Use the template properties from the pointed to CMP.
					return new TemplateContext(templateFilePath, null, pointedToCollectionDescriptor);
				}

				// Create the shared collection descriptors.
				var owner = new SharedComponentCollectionsBuilder<ComponentCollectionDescriptor>(pointedToCollectionDescriptor, pointedToCollectionFilePath, 
					collection => collection.Collection.FileVersion < 12 ? new string[0] : collection.Collection.Preferences.SharedCmp, 
					sharedCollectionFilePath=> CreateComponentCollectionDescriptor(sharedCollectionFilePath, AccessMode.ReadOnly, ComponentCollectionMode.Shared, componentCollectionCache)
					);
				// The list is materialized before HasErrors is checked, because the builder
				// presumably collects errors while it is enumerated. Checking HasErrors first
				// would see an empty error list.
				var sharedCollectionDescriptors = owner.ToList();
				if (owner.HasErrors)
				{
					throw new Exception(owner.AllErrors);
				}

				var result = new TemplateContext(templateFilePath, propertiesDescriptor, null, pointedToCollectionDescriptor, sharedCollectionDescriptors);
				if (componentContextCache != null && accessMode == AccessMode.ReadOnly)
					componentContextCache[pointedToCollectionFilePath] = result.ComponentContext;
				return result;
			}
		}

		private static TemplateProperties CreateTemplateProperties(string configFilePath, AccessMode accessMode)
		{
			TemplateProperties result;

			// Open the file stream and read the serialized data.
			FileStream? configStream = null;
			try
			{
				// Read/write mode takes write access while letting other processes only read.
				// Read-only mode lets others keep writing. OpenOrCreate means a writable open may
				// leave an empty config file on disk.
				FileMode openMode = accessMode == AccessMode.ReadWrite ? FileMode.OpenOrCreate : FileMode.Open;
				FileAccess access = accessMode == AccessMode.ReadWrite ? FileAccess.ReadWrite : FileAccess.Read;
				FileShare share = accessMode == AccessMode.ReadWrite ? FileShare.Read : FileShare.ReadWrite;
				// A SequentialScan can improve performance for large files, but might hurt performance for small files.
				configStream = new FileStream(configFilePath, openMode, access, share, 4096, FileOptions.SequentialScan);
				// In read-only mode an empty file is still handed to the deserializer, so an empty
				// config fails to parse instead of yielding default properties. Only read/write
				// mode, where OpenOrCreate may have just created the file, falls back to a new
				// instance.
				if (configStream.Length > 0 || accessMode == AccessMode.ReadOnly)
				{
					result = TemplatePropertiesXmlSerializer.DeserializeTemplateProperties(configStream);
				}
				else
				{
					// The config file is empty, so create a new TemplateProperties instance.
					// Note: It should only be empty here if it is read/write mode. The config file
					// will be overwritten when the template is saved.
					result = new TemplateProperties();
				}

				// The stream is closed on both paths, so no file handle outlives this method. A
				// read-only context gets a snapshot of the properties, while a writable one keeps
				// the instance it can change.
				if (accessMode == AccessMode.ReadOnly)
				{
					result = result.Snapshot();
					configStream.Close();
					configStream = null;
				}
				else
				{
					configStream.Close();
					configStream = null;
				}
			}
			catch
			{
				// Be sure the file is closed if there's a problem.
				configStream?.Close();
				throw;
			}

			return result;
		}
		private static async Task<TemplateProperties> CreateTemplatePropertiesAsync(string configFilePath, AccessMode accessMode)
		{
			TemplateProperties result;

			// Open the file stream and read the serialized data.
			FileStream? configStream = null;
			try
			{
				FileMode openMode = accessMode == AccessMode.ReadWrite ? FileMode.OpenOrCreate : FileMode.Open;
				FileAccess access = accessMode == AccessMode.ReadWrite ? FileAccess.ReadWrite : FileAccess.Read;
				FileShare share = accessMode == AccessMode.ReadWrite ? FileShare.Read : FileShare.ReadWrite;
				// A SequentialScan can improve performance for large files, but might hurt performance for small files.
				configStream = new FileStream(configFilePath, openMode, access, share, 4096, FileOptions.Asynchronous|FileOptions.SequentialScan);
				if (configStream.Length > 0 || accessMode == AccessMode.ReadOnly)
				{
					result = await TemplatePropertiesXmlSerializer.DeserializeTemplatePropertiesAsync(configStream);
				}
				else
				{
					// The config file is empty, so create a new TemplateProperties instance.
					// Note: It should only be empty here if it is read/write mode. The config file
					// will be overwritten when the template is saved.
					result = new TemplateProperties();
				}

				if (accessMode == AccessMode.ReadOnly)
				{
					result = result.Snapshot();
					configStream.Close();
					configStream = null;
				}
				else
				{
					configStream.Close();
					configStream = null;
				}
			}
			catch
			{
				// Be sure the file is closed if there's a problem.
				configStream?.Close();
				throw;
			}

			return result;
		}

		/// <summary>
		/// Create template context that manages access to the item's 
		/// components and properties.
		/// </summary>
		/// <param name="itemFilePath">Path to template or hdint file.</param>
		/// <param name="componentCollectionCache">Dictionary of pre-loaded component collections.</param>
		/// <param name="componentContextCache">Cache of read-only component contexts, keyed by CMP file path.</param>
		/// <returns>An ITemplateContext that represents the content elements and structure of the
		/// given template.</returns>
		public static ITemplateContext Create(string itemFilePath, Dictionary<string, ComponentCollection>? componentCollectionCache = null, Dictionary<string, IComponentContext>? componentContextCache = null)
		{
			// For now, maintain the existing behaviors
			return CreateTemplateContext(itemFilePath, AccessMode.ReadWrite, componentCollectionCache, componentContextCache);
		}

		/// <summary>
		/// Create read-only template context that manages access to the item's
		/// components without the ability to modify it.
		/// </summary>
		/// <param name="itemFilePath">Path to template or hdint file.</param>
		/// <param name="componentCollectionCache">Dictionary of pre-loaded component collections.</param>
		/// <param name="componentContextCache">Cache of read-only component contexts, keyed by CMP file path.</param>
		/// <returns>An ITemplateContext that represents the content elements and structure of the
		/// given template.</returns>
		public static ITemplateContext CreateReadOnly(string itemFilePath, Dictionary<string, ComponentCollection>? componentCollectionCache = null, Dictionary<string, IComponentContext>? componentContextCache = null)
		{
			return CreateTemplateContext(itemFilePath, AccessMode.ReadOnly, componentCollectionCache, componentContextCache);
		}

		private static async Task<ITemplateContext> CreateTemplateContextAsync_HD11(
			string templateFilePath,
			AccessMode accessMode,
			ComponentCollectionFactoryAsync componentCollectionFactoryAsync,
			CancellationToken cancellationToken)
		{
			Logger.Log.CreatingTemplateContext(templateFilePath, accessMode.ToString(), true);
			var collectionFilePath = Util.EnforceActualFileName(Path.ChangeExtension(templateFilePath, ".cmp"));
			// The primary CMP has to be loaded before anything else, because it names the
			// pointed-to and shared files to load next.
			var primaryCollection = await componentCollectionFactoryAsync(collectionFilePath, accessMode, cancellationToken).ConfigureAwait(false);
			var primaryCollectionDescriptor = new ComponentCollectionDescriptor(collectionFilePath, primaryCollection, ComponentCollectionMode.Primary, Util.GetFileTimeStamp(collectionFilePath));

			// Cancellation is checked before the dependent loads start and again after they
			// finish, so no context is returned once cancellation has been requested.
			cancellationToken.ThrowIfCancellationRequested();

			Task<ComponentCollection>? pointedToCollectionTask = null;
			var pointedToCollectionFilePathFileName = primaryCollectionDescriptor.Collection.GetPrefString("(POINTED TO CMP)", string.Empty);
			string? pointedToCollectionFilePath = null;
			if (!string.IsNullOrEmpty(pointedToCollectionFilePathFileName))
			{
				pointedToCollectionFilePath = Util.EnforceActualFileName(Path.Combine(Path.GetDirectoryName(templateFilePath)!, Path.GetFileNameWithoutExtension(pointedToCollectionFilePathFileName) + ".cmp"));
				pointedToCollectionTask = componentCollectionFactoryAsync(pointedToCollectionFilePath, accessMode, cancellationToken);
			}

			// ToList starts every factory call immediately, so the pointed-to and shared
			// collections load concurrently. Without it, the Select would be re-run, and the
			// factory called again, each time the sequence is enumerated.
			var sharedCollectionTasks = primaryCollectionDescriptor.Collection.Preferences.SharedCmp
				.Select(fp =>
				{
					var fn = Util.EnforceActualFileName(Path.Combine(Path.GetDirectoryName(templateFilePath)!, Path.GetFileNameWithoutExtension(fp) + ".cmp"));
					return new Tuple<string, Task<ComponentCollection>>(fn, componentCollectionFactoryAsync(fn, AccessMode.ReadOnly, cancellationToken));
				}).ToList();

			// Wait for all component collections to be created
			await Task.WhenAll((pointedToCollectionTask != null ? new[] { pointedToCollectionTask }.Concat(sharedCollectionTasks.Select(t => t.Item2)) : sharedCollectionTasks.Select(t => t.Item2))).ConfigureAwait(false);

			// **********
			// Create template context
			// **********
			cancellationToken.ThrowIfCancellationRequested();
			return new TemplateContext(templateFilePath, null, primaryCollectionDescriptor,
										pointedToCollectionTask != null ? new ComponentCollectionDescriptor(pointedToCollectionFilePath!, pointedToCollectionTask.Result, ComponentCollectionMode.PointedTo, Util.GetFileTimeStamp(pointedToCollectionFilePath!)) : null,
										sharedCollectionTasks.Select(t => new ComponentCollectionDescriptor(t.Item1, t.Item2.Result, ComponentCollectionMode.Shared, Util.GetFileTimeStamp(t.Item1))));
		}

		/// <summary>
		/// Create template context that manages access to the template's
		/// components and properties.
		/// </summary>
		/// <remarks>Because this method awaits long-running operations, it is possible that the template file may have been modified by something else when this method returns, so always get a <see cref="TemplateProperties" /> instance from <see cref="ITemplateContext.TemplateProperties" />, never from <see cref="ITemplateContext.ComponentContext" />.</remarks>
		/// <param name="templateFilePath">Path to template file.</param>
		/// <param name="accessMode">Mode to be used when opening template file.</param>
		/// <returns>An ITemplateContext that represents the content elements and structure of the
		/// given template.</returns>
		public static async Task<ITemplateContext> CreateTemplateContextAsync(
			string templateFilePath,
			AccessMode accessMode,
			ComponentCollectionFactoryAsync componentCollectionFactoryAsync,
			CancellationToken cancellationToken)
		{
			if (String.IsNullOrEmpty(templateFilePath))
				throw new ArgumentNullException("templateFilePath");

			// This is the template file path that will be passed later to the ID lib, so make sure the casing is
			// correct on the actual parts of the file path. This may prevent errors later when ID lib creates an
			// HDGID_DKEXT_VID for this template.
			templateFilePath = Util.EnforceActualFileName(templateFilePath);
			string configFilePath = Util.GetTemplateConfigFilePath(templateFilePath);

			if (!File.Exists(configFilePath))
			{
				return await CreateTemplateContextAsync_HD11(templateFilePath, accessMode, componentCollectionFactoryAsync, cancellationToken);
			}
			else
			{
				Logger.Log.CreatingTemplateContext(templateFilePath, accessMode.ToString(), true);
				string templateFolder = Path.GetDirectoryName(templateFilePath)!;

				// **********
				// Create the template properties.
				// **********
				TemplateProperties configProperties;
				try
				{
					configFilePath = Util.EnforceActualFileName(configFilePath);
					configProperties = await CreateTemplatePropertiesAsync(configFilePath, accessMode);
				}
				catch (TemplatePropertiesSerializationException ex)
				{
					throw new TemplateContextException(String.Format(TemplateDesignerProperties.CONFIG_INVALID, Path.GetFileName(configFilePath)), ex);
				}
				var propertiesDescriptor = new TemplatePropertiesDescriptor(configFilePath, configProperties, Util.GetFileTimeStamp(configFilePath));

				string pointedToCollectionfileNameOld = propertiesDescriptor.Properties.PointedToCmp;
				if (String.IsNullOrWhiteSpace(pointedToCollectionfileNameOld))
				{
					throw new TemplateContextException(String.Format(TemplateDesignerProperties.CONFIG_MISSING_POINTED_TO_CMP, Path.GetFileName(configFilePath)));
				}
				string fileName, error;
				if (!Util.IsValidPointedToCmp(pointedToCollectionfileNameOld, out fileName, out error))
				{
					throw new TemplateContextException(String.Format(TemplateDesignerProperties.CONFIG_INVALID_POINTED_TO_CMP, Path.GetFileName(configFilePath), pointedToCollectionfileNameOld, error));
				}

				// **********
				// Create the component collections.
				// **********
				string pointedToCollectionFilePath;
				ComponentCollectionDescriptor pointedToCollectionDescriptor;

				try
				{
					// Create the component collections descriptors.
					pointedToCollectionFilePath = Path.Combine(templateFolder, fileName);
					pointedToCollectionFilePath = Util.EnforceActualFileName(pointedToCollectionFilePath);
					var pointedToCollection = await componentCollectionFactoryAsync(pointedToCollectionFilePath, accessMode, cancellationToken);
					pointedToCollectionDescriptor = new ComponentCollectionDescriptor(pointedToCollectionFilePath, pointedToCollection, ComponentCollectionMode.PointedTo, Util.GetFileTimeStamp(pointedToCollectionFilePath));
				}
				catch (ComponentXmlSerializationException ex)
				{
					throw new TemplateContextException(String.Format(TemplateDesignerProperties.CONFIG_POINTED_TO_CMP_INVALIDFILE, Path.GetFileName(configFilePath), fileName), ex);
				}
				catch (FileNotFoundException ex)
				{
					throw new TemplateContextException(String.Format(TemplateDesignerProperties.CONFIG_POINTED_TO_CMP_NOTFOUND, Path.GetFileName(configFilePath), fileName), ex);
				}

				cancellationToken.ThrowIfCancellationRequested();

				// In the newer format, the shared CMP list comes from the pointed-to collection,
				// not from the config file. The async path has no version-12 check, so an older
				// pointed-to CMP is treated the same way as a newer one.
				var sharedCollectionTasks = pointedToCollectionDescriptor.Collection.Preferences.SharedCmp
					.Select(fp =>
					{
						var sharedCollectionFilePath = Path.Combine(templateFolder, Path.GetFileNameWithoutExtension(fp) + ".cmp");
						sharedCollectionFilePath = Util.EnforceActualFileName(sharedCollectionFilePath);
						return new Tuple<string, Task<ComponentCollection>>(sharedCollectionFilePath, componentCollectionFactoryAsync(sharedCollectionFilePath, AccessMode.ReadOnly, cancellationToken));
					}).ToList();
				await Task.WhenAll(sharedCollectionTasks.Select(t => t.Item2)).ConfigureAwait(false);

				// **********
				// Create template context
				// **********
				cancellationToken.ThrowIfCancellationRequested();
				// Every shared task has completed by this point, so each .Result returns at once.
				// The descriptors are built lazily, when the context enumerates them.
				return new TemplateContext(templateFilePath, propertiesDescriptor, null, pointedToCollectionDescriptor, sharedCollectionTasks.Select(t => new ComponentCollectionDescriptor(t.Item1, t.Item2.Result, ComponentCollectionMode.Shared, Util.GetFileTimeStamp(t.Item1))));
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Create a template context for the given template. 
		/// </summary>
		public TemplateContext(string filePath, TemplatePropertiesDescriptor? propertiesDescriptor, ComponentCollectionDescriptor? primaryCollectionDescriptor)
			: this(filePath, propertiesDescriptor, primaryCollectionDescriptor, null)
		{
		}

		/// <summary>
		/// Create a template context for the given template without shared component collections.
		/// </summary>
		public TemplateContext(string filePath, TemplatePropertiesDescriptor? propertiesDescriptor, ComponentCollectionDescriptor? primaryCollectionDescriptor, ComponentCollectionDescriptor? pointedToCollectionDescriptor)
			: this(filePath, propertiesDescriptor, primaryCollectionDescriptor, pointedToCollectionDescriptor, Enumerable.Empty<ComponentCollectionDescriptor>())
		{
		}


		/// <summary>
		/// Create a template context for the given template. If no properties descriptor is given,
		/// the template properties are built from the HD11 component collections.
		/// </summary>
		public TemplateContext(string filePath, TemplatePropertiesDescriptor? propertiesDescriptor, ComponentCollectionDescriptor? primaryCollectionDescriptor, ComponentCollectionDescriptor? pointedToCollectionDescriptor, IEnumerable<ComponentCollectionDescriptor>? sharedCollectionDescriptors)
		{
			if (String.IsNullOrEmpty(filePath))
				throw new ArgumentNullException("filePath");

			// At least one of the properties descriptor and the primary descriptor is required,
			// along with at least one of the primary and pointed-to descriptors. For example, the
			// newer format passes a properties descriptor, a null primary and a pointed-to
			// descriptor.
			if(propertiesDescriptor == null && primaryCollectionDescriptor == null)
				throw new ArgumentNullException("propertiesDescriptor, primaryCollectionDescriptor");

			if (primaryCollectionDescriptor == null && pointedToCollectionDescriptor == null)
				throw new ArgumentNullException("primaryCollectionDescriptor, pointedToCollectionDescriptor");

			if (sharedCollectionDescriptors == null)
				throw new ArgumentNullException("sharedCollectionDescriptors");

			if (propertiesDescriptor != null)
				Logger.Log.TemplateContext(filePath, propertiesDescriptor.Properties?.TemplateId, propertiesDescriptor.Properties?.AdditionalTemplates.Count().ToString());
			else
				Logger.Log.Error(SubSystem.Components, "TemplateContext() properties descriptor for template {filePath} is null", filePath);

		    _filePath = filePath;
			_propertiesDescriptor = propertiesDescriptor;
			// The component context receives the shared sequence as given, and deferred sequences
			// from the factory methods are enumerated from there.
			_componentContext = new ComponentContext(primaryCollectionDescriptor,
													 pointedToCollectionDescriptor,
													 sharedCollectionDescriptors);

			// With no config descriptor, properties are built from the version 11 CMPs.
			// PointedToCmp is set from the component context's file path, without the extension.
			// The timestamp is null because no config file has been read yet.
			if (primaryCollectionDescriptor != null && propertiesDescriptor == null)
			{
				var newTemplateProperties = TemplateProperties.FromHD11(primaryCollectionDescriptor.Collection, pointedToCollectionDescriptor?.Collection);
				newTemplateProperties.PointedToCmp = Path.GetFileNameWithoutExtension(_componentContext.FilePath);
				if (primaryCollectionDescriptor.Collection.IsReadOnly)
				{
					newTemplateProperties = newTemplateProperties.Snapshot();
				}
				_propertiesDescriptor = new TemplatePropertiesDescriptor(Util.GetTemplateConfigFilePath(_filePath), newTemplateProperties, null);
			}
		}

		public TemplateContext(
			string filePath,
			TemplatePropertiesDescriptor propertiesDescriptor,
			IComponentContext componentContext)
		{
            if (String.IsNullOrEmpty(filePath))
				throw new ArgumentNullException("filePath");
            _filePath = filePath;
			_propertiesDescriptor = propertiesDescriptor ?? throw new ArgumentNullException("propertiesDescriptor");
			_componentContext = componentContext ?? throw new ArgumentNullException("componentContext");
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a value indicating whether this template context is read/write or read-only.
		/// </summary>
		public bool IsReadOnly
		{
			// The context counts as read-only only when both the properties and the components are
			// read-only. If either part is writable, this returns false.
			get { return _propertiesDescriptor.Properties.IsReadOnly && _componentContext.IsReadOnly; }
		}

		/// <summary>
		/// Get template (*.htm,*.html,*.wml,*.dot,*.hdpkg,*.odt,*.ott) file path.
		/// </summary>
		public string FilePath
		{
			get { return _filePath; }
		}

		/// <summary>
		/// Gets the path of the template's (.tpc) file.
		/// </summary>
		public string ConfigFilePath
		{
			// This null check covers the (filePath, propertiesDescriptor, componentContext)
			// constructor path. The other constructor always sets the descriptor.
			get { return _propertiesDescriptor == null ? String.Empty : _propertiesDescriptor.FilePath; }
		}

		/// <summary>
		/// Gets the last write time of the template's (.tpc) file if known.
		/// </summary>
		public DateTime? ConfigTimeStamp { get { return _propertiesDescriptor?.TimeStamp; } }

		/// <summary>
		/// Gets the TemplateProperties that are associated with this template.
		/// </summary>
		public TemplateProperties? TemplateProperties 
		{ 
			get { return _propertiesDescriptor?.Properties; }
		}

		public IComponentContext ComponentContext
		{
			get { return _componentContext; }
		}

		#endregion

		#region Template config creation methods

		/// <summary>
		/// Create/store template config file for the HD11 template with CMP file, if the config file
		/// doesn't exist yet.
		/// </summary>
		/// <remarks>This method requires write permissions to the destination directory.</remarks>
		/// <param name="templateFilePath">EvmeDex template file that has a CMP file with the same path and name without extension.
		/// If the template doesn't have asociated config file with the equal name and the location then it will be created from CMP file.</param>
		/// <param name="targetFolderPath">Destination directory for the new template file path, the empty HDINT file and the config file.
		/// Typicaly code examples use Path.GetDirectoryName(templateFilePath).</param>
		/// <param name="newTemplateFilePath">Path to output template file.</param>
		/// <returns>Return true in case your template doesn't have asociated with it config fine before object's creation.</returns>
		public static bool CondCreateTemplateConfigFile(string templateFilePath, string targetFolderPath, out string newTemplateFilePath)
		{
			if (String.IsNullOrEmpty(templateFilePath))
			{
				throw new ArgumentNullException("templateFilePath");
			}
			if (!File.Exists(templateFilePath))
			{
				throw new InvalidOperationException("The file '" + templateFilePath + "' doesn't exist");
			}

			// Check file extention.
			templateFilePath = Util.EnforceActualFileName(templateFilePath);
			FileType extType = Util.GetTemplateType(templateFilePath);
			if (extType == FileType.UnknownFileType)
			{
				throw new InvalidOperationException("The file '" + templateFilePath + "' is not a known EvmeDex template");
			}

			// Validate the destination folder.
			if (String.IsNullOrEmpty(targetFolderPath) || !Directory.Exists(targetFolderPath))
			{
				throw new DirectoryNotFoundException("targetFolderPath");
			}

			newTemplateFilePath = Path.Combine(targetFolderPath, Path.GetFileName(templateFilePath));
			// For an intake template, the output path is given the .hdint extension and a minimal
			// intake file is written, unless one already exists. Because this happens before the
			// config check below, the file can be written even when the method returns false.
			if (extType == FileType.IntakeTemplate)
			{
				// Create an empty intake template in the target folder if it doesn't exist.
				newTemplateFilePath = Path.ChangeExtension(newTemplateFilePath, ".hdint");
				if (!File.Exists(newTemplateFilePath))
				{
					Util.WriteAllText(newTemplateFilePath, DummyHdInt);
				}
			}

			// Check if the config file exists.
			string configFilePath = Util.GetTemplateConfigFilePath(newTemplateFilePath);
			// The method is conditional: an existing config in the target folder is left
			// untouched, and false is returned without the CMP being read.
			if (File.Exists(configFilePath))
			{
				return false;
			}

			// Check CMP file is present and get is actual file name with correct casing.
			string filesToBrows = Path.ChangeExtension(templateFilePath, ".cmp");
			if (!File.Exists(filesToBrows))
			{
				throw new InvalidOperationException("The file '" + filesToBrows + "' doesn't exist");
			}
			filesToBrows = Util.EnforceActualFileName(filesToBrows);

			string pointedToFilePath = null;
			ComponentCollection compoCollection = ComponentXmlSerializer.DeserializeComponentCollection(filesToBrows);
			string pointedTo = compoCollection.GetPrefString("(POINTED TO CMP)", String.Empty);
			ComponentCollection cmpPointedTo = null;
			if (!String.IsNullOrEmpty(pointedTo))
			{
				pointedToFilePath = Path.Combine(Path.GetDirectoryName(templateFilePath)!, Path.GetFileNameWithoutExtension(pointedTo) + ".cmp");
				if (!File.Exists(pointedToFilePath))
				{
					throw new InvalidOperationException("The file '" + pointedToFilePath + "' doesn't exist");
				}
				// Make sure we have the actual path, without incorrect capitalization.
				pointedToFilePath = Util.EnforceActualFileName(pointedToFilePath);
				cmpPointedTo = ComponentXmlSerializer.DeserializeComponentCollection(pointedToFilePath);
			}

			TemplateProperties configProperties = TemplateProperties.FromHD11(compoCollection, cmpPointedTo);

			// PointedToCmp names the pointed-to CMP when there is one, and the template's own CMP
			// otherwise, without the extension. For example, a pointed-to value of "Shared.cmp"
			// gives "Shared".
			configProperties.PointedToCmp = Path.GetFileNameWithoutExtension(cmpPointedTo != null ? pointedToFilePath : filesToBrows);

			TemplatePropertiesXmlSerializer.SerializeTemplateProperties(configFilePath, configProperties);

			return true;
		}

		/// <summary>
		/// Create/store template config file for the HD11 template with CMP file in the template's own folder,
		/// if the config file doesn't exist yet.
		/// </summary>
		/// <param name="templateFilePath">EvmeDex template file that has a CMP file with the same path and name without extension.
		/// If the template doesn't have asociated config file with the equal name and the location then it will be created from CMP file. Place templates in 
		/// template temporary folder to prevent overwritting the original files.
		/// </param>
		/// <param name="newTemplateFilePath">Path to output template file.</param>
		/// <returns>Returns false in case your template already has an asociated config file.</returns>
		public static bool CondCreateTemplateConfigFile(string templateFilePath, out string newTemplateFilePath)
		{
			// A template path with no directory part gives a null folder here, which the overload
			// rejects with DirectoryNotFoundException.
			string targetFolderPath = Path.GetDirectoryName(templateFilePath);
			return CondCreateTemplateConfigFile(templateFilePath, targetFolderPath, out newTemplateFilePath);
		}

		/// <summary>
		/// Calls <see cref="CondCreateTemplateConfigFile(string, out string)"/> and discards the output template file path.
		/// </summary>
		/// <param name="templateFilePath">EvmeDex template file that has a CMP file with the same path and name without extension.
		/// If the template doesn't have asociated config file with the equal name and the location then it will be created from CMP file.</param>
		/// <returns>Return true in case your template doesn't have asociated with it config fine before object's creation.</returns>
		public static bool CondCreateTemplateConfigFile(string templateFilePath)
		{
			string newtemplateFilePath;
			return CondCreateTemplateConfigFile(templateFilePath, out newtemplateFilePath);
		}
		#endregion
	}
}
