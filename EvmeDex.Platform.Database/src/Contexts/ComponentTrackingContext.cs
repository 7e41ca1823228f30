/*
 * Maps the component-tracking tables onto a SQL Server connection and hands out one repository per
 * entity type, each created on first use and cached for the context's lifetime. OnModelCreating
 * adds relationship, join-table, index and datetime-precision rules on top of the models' own
 * annotations. Each time the connection opens, OnStateChange sends a SET TRANSACTION ISOLATION
 * LEVEL matching the ambient TransactionScope, or SERIALIZABLE when there is none. The handler is
 * attached in the constructor and detached in Dispose, so the subscription lasts exactly as long
 * as the context.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.SqlClient;
using System.Transactions;
using EvmeDex.Platform.Database.Models;
using EvmeDex.Platform.Database.Repository;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace EvmeDex.Platform.Database.Contexts
{
	public class ComponentTrackingContext : DbContext
	{
		/// <summary>
		/// Passing true makes the context own the connection, so disposing the context disposes it
		/// too; subscribing here ensures even the first open gets its isolation level set.
		/// </summary>
		public ComponentTrackingContext(SqlConnection connection)
				: base(connection, true)
		{
			Database.Connection.StateChange += OnStateChange;
		}

		/// <summary>
		/// Backing fields for the lazy repository properties; null until the matching property is
		/// first read, then reused so every caller sees the same Repository instance.
		/// </summary>
		private Repository<Component> _components;
		private Repository<AdditionalFile> _additionalFiles;
		private Repository<ComponentFile> _componentFiles;
		private Repository<Error> _errors;
		private Repository<ErrorStackEntry> _errorStackEntries;
		private Repository<Template> _templates;
		private Repository<ComponentToComponentRef> _componentToComponentRefs;
		private Repository<ComputationToTemplateRef> _computationToTemplateRefs;
		private Repository<TemplateToTemplateRefs> _templateToTemplateRefs;
		private Repository<MissingFile> _missingFiles;

		/// <summary>
		/// Builds the repository on first read; being virtual, a subclass can return its own
		/// instance instead.
		/// </summary>
		public virtual Repository<Component> Components
		{
			get
			{
				if (_components == null)
					_components = new Repository<Component>(this);
				return _components;
			}
		}

		public virtual Repository<AdditionalFile> AdditionalFiles
		{
			get
			{
				if (_additionalFiles == null)
					_additionalFiles = new Repository<AdditionalFile>(this);
				return _additionalFiles;
			}
		}

		public virtual Repository<ComponentFile> ComponentFiles
		{
			get
			{
				if (_componentFiles == null)
					_componentFiles = new Repository<ComponentFile>(this);
				return _componentFiles;
			}
		}

		public virtual Repository<Error> Errors
		{
			get
			{
				if (_errors == null)
					_errors = new Repository<Error>(this);
				return _errors;
			}
		}

		public virtual Repository<ErrorStackEntry> ErrorStackEntries
		{
			get
			{
				if (_errorStackEntries == null)
					_errorStackEntries = new Repository<ErrorStackEntry>(this);
				return _errorStackEntries;
			}
		}

		public virtual Repository<Template> Templates
		{
			get
			{
				if (_templates == null)
					_templates = new Repository<Template>(this);
				return _templates;
			}
		}

		public virtual Repository<ComponentToComponentRef> ComponentToComponentRefs
		{
			get
			{
				if (_componentToComponentRefs == null)
					_componentToComponentRefs = new Repository<ComponentToComponentRef>(this);
				return _componentToComponentRefs;
			}
		}

		public virtual Repository<ComputationToTemplateRef> ComputationToTemplateRefs
		{
			get
			{
				if (_computationToTemplateRefs == null)
					_computationToTemplateRefs = new Repository<ComputationToTemplateRef>(this);
				return _computationToTemplateRefs;
			}
		}

		public virtual Repository<TemplateToTemplateRefs> TemplateToTemplateRefs
		{
			get
			{
				if (_templateToTemplateRefs == null)
					_templateToTemplateRefs = new Repository<TemplateToTemplateRefs>(this);
				return _templateToTemplateRefs;
			}
		}

		public virtual Repository<MissingFile> MissingFiles
		{
			get
			{
				if (_missingFiles == null)
					_missingFiles = new Repository<MissingFile>(this);
				return _missingFiles;
			}
		}

		/// <summary>
		/// Entity Framework calls this while building the model; renaming any join table or key
		/// column string here changes the database schema.
		/// </summary>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// Cascade is off, so a ComponentFile cannot be deleted while components still
			// reference it; remove them first.
			modelBuilder.Entity<ComponentFile>()
					.HasMany(e => e.Components)
					.WithRequired(e => e.ComponentFile)
					.WillCascadeOnDelete(false);

			modelBuilder.Entity<ComponentFile>()
					.HasMany(e => e.AdditionalTemplateRefs)
					.WithMany(e => e.CompFileToAdditionalTemplateRefs)
					.Map(m =>
					{
						m.ToTable("CompFileToAdditionalTemplateRefs");
						m.MapLeftKey("ComponentFileId");
						m.MapRightKey("TemplateId");
					});

			// Self-referencing link: a row (Source=A, Target=B) puts B in A.SourceComponentFiles
			// and A in B.TargetComponentFiles.
			modelBuilder.Entity<ComponentFile>().
					HasMany(e => e.SourceComponentFiles)
					.WithMany(e => e.TargetComponentFiles)
					.Map(m =>
					{
						m.ToTable("SharedCompFileRefs");
						m.MapLeftKey("Source");
						m.MapRightKey("Target");
					});

			modelBuilder.Entity<ComponentFile>().
					HasMany(e => e.AdditionalFileRefs)
					.WithMany(e => e.ComponentFileToAdditionalFileRefs)
					.Map(m =>
					{
						m.ToTable("AdditionalFileRefs");
						m.MapLeftKey("ComponentFileId");
						m.MapRightKey("AdditionalFileId");
					});

			// Unique index, so saving a second ComponentFile with the same FileName fails at
			// SaveChanges; the same index name is reused on Template, which is allowed because
			// index names are scoped per table.
			modelBuilder.Entity<ComponentFile>().
					Property(t => t.FileName)
					.HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_FileName") { IsUnique = true }));

			// "Standard" (non-variable precision) datetime values in SQL Server have a precision of .003.  Bleh!  Until we can break
			// our "comparison" into two parts--one that has subsecond precision, and one that doesn't--we need a column type
			// that doesn't lose precision.
			modelBuilder.Entity<ComponentFile>()
					.Property(t => t.LastModifiedTime)
					.HasPrecision(7);

			// Join table for templates and components, keyed by TemplateId and ComponentId.
			modelBuilder.Entity<Template>().
					HasMany(e => e.ComponentRefs)
					.WithMany(e => e.TemplateRefs)
					.Map(m =>
					{
						m.ToTable("TemplateToComponentRefs");
						m.MapLeftKey("TemplateId");
						m.MapRightKey("ComponentId");
					});

			// Both ends of a template-to-template reference are required and non-cascading, so a
			// template's references must be removed before the template itself.
			modelBuilder.Entity<Template>()
					.HasMany(e => e.SourceTemplateRefs)
					.WithRequired(tr => tr.Source)
					.WillCascadeOnDelete(false);

			modelBuilder.Entity<Template>()
					.HasMany(e => e.TargetTemplateRefs)
					.WithRequired(tr => tr.Target)
					.WillCascadeOnDelete(false);

			modelBuilder.Entity<Template>().
					HasMany(it => it.AdditionalFiles)
					.WithMany(it => it.TemplateRefs)
					.Map(m =>
					{
						m.ToTable("TemplateToAdditionalFilesRef");
						m.MapLeftKey("TemplateId");
						m.MapRightKey("AdditionalFileId");
					});

			// Optional side makes the Error's template key nullable, so an error may have a
			// template, a component, both or neither.
			modelBuilder.Entity<Template>()
					.HasMany(t => t.Errors)
					.WithOptional(e => e.Template);

			modelBuilder.Entity<Template>().
					Property(t => t.FileName)
					.HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_FileName") { IsUnique = true }));

			// "Standard" (non-variable precision) datetime values in SQL Server have a precision of .003.  Bleh!  Until we can break
			// our "comparison" into two parts--one that has subsecond precision, and one that doesn't--we need a column type
			// that doesn't lose precision.  [Note that the "date modified" used to determine the need for an update is stored
			// at a certain precision by the OS, so it doesn't have to be stored at a higher precision when it's stored in the DB.]
			modelBuilder.Entity<Template>()
					.Property(t => t.LastModifiedTime)
					.HasPrecision(7);

			// (Same rationale as above.)
			modelBuilder.Entity<Template>()
					.Property(t => t.ConfigLastModifiedTime)
					.HasPrecision(7);

			// Component-to-component references need both ends, and deleting a component fails
			// while any reference still points from or to it.
			modelBuilder.Entity<Component>()
					.HasMany(e => e.MeAsSourceReferences)
					.WithRequired(e => e.SourceComponent)
					.WillCascadeOnDelete(false);

			modelBuilder.Entity<Component>()
					.HasMany(e => e.MeAsTargetReferences)
					.WithRequired(e => e.TargetComponent)
					.WillCascadeOnDelete(false);

			modelBuilder.Entity<Component>()
					.HasMany(e => e.AdditionalFileRef)
					.WithMany(e => e.DlgElementRefs)
					.Map(m =>
					{
						m.ToTable("DlgElementToAdditionalFileRef");
						m.MapLeftKey("ComponentId");
						m.MapRightKey("AdditionalFileId");
					});

			// NOTE: CASCADE DELETE (the setting true) was causing SQL Server to bitch about "multiple" cascade paths.
			modelBuilder.Entity<Component>()
					.HasMany(c => c.Errors)
					.WithOptional(e => e.Component);
		}

		/// <summary>
		/// Detaches the handler before the base disposes the context and its owned connection.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				Database.Connection.StateChange -= OnStateChange;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Fires on every state change but acts only on a move into Open, e.g. Closed to Open;
		/// closing is ignored.
		/// </summary>
		private void OnStateChange(object sender, StateChangeEventArgs args)
		{
			if (args.CurrentState == ConnectionState.Open && args.OriginalState != ConnectionState.Open)
			{
				using (var cmd = Database.Connection.CreateCommand())
				{
					// With no ambient transaction this picks Serializable; a scope created with
					// ReadCommitted yields READ COMMITTED. Levels without a case, such as
					// RepeatableRead, reach the default and throw out of the call that opened the
					// connection.
					switch (Transaction.Current == null ? IsolationLevel.Serializable : Transaction.Current.IsolationLevel)
					{
						case IsolationLevel.ReadCommitted:
							cmd.CommandText = "SET TRANSACTION ISOLATION LEVEL READ COMMITTED";
							break;
						case IsolationLevel.ReadUncommitted:
							cmd.CommandText = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED";
							break;
						case IsolationLevel.Snapshot:
							cmd.CommandText = "SET TRANSACTION ISOLATION LEVEL SNAPSHOT";
							break;
						case IsolationLevel.Serializable:
							cmd.CommandText = "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE";
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
					// Runs on the same connection, so the setting applies to the session's later
					// statements.
					cmd.ExecuteNonQuery();
				}
			}
		}

		private bool _disposed;
	}
}
