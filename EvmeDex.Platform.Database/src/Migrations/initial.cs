/*
 * Defines the initial Entity Framework 6 database schema as a code-based migration. Up creates
 * sixteen tables: four tables with identity keys (ComponentFiles, AdditionalFiles, Components,
 * Templates), error and missing-file tables, and link tables whose composite primary keys are made
 * of foreign keys. Down removes all of it, dropping constraints first, then indexes, then tables.
 * Which foreign keys cascade decides what a delete removes and what a delete is refused for. The
 * other half of this partial class gives the migrator this migration's Id and its stored Target
 * model, so the two halves must stay together.
 */
namespace EvmeDex.Platform.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class initial : DbMigration
    {
        /// <summary>
        /// Builds the schema from scratch, so it assumes none of these tables exist yet. A
        /// nullable: false column becomes NOT NULL, and a string with no maxLength becomes
        /// nvarchar(max).
        /// </summary>
        public override void Up()
        {
            // FileName has a unique index, so inserting a second row with the same name fails. The
            // 255 limit keeps the column usable as an index key, because an nvarchar(max) column
            // cannot be one. The DateTimeOffset column at precision 7 stores 100-nanosecond
            // resolution along with the UTC offset.
            CreateTable(
                "dbo.ComponentFiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FileName = c.String(nullable: false, maxLength: 255),
                        LastImportTimestamp = c.DateTimeOffset(nullable: false, precision: 7),
                        SchemaVersion = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.FileName, unique: true);
            
            // There is no index on FileName here, so two rows may share a file name and differ
            // only by Id. Deleting a row cascades through all three link tables that reference
            // AdditionalFiles, so no foreign key ever blocks that delete.
            CreateTable(
                "dbo.AdditionalFiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Code = c.Int(nullable: false),
                        FileName = c.String(nullable: false, maxLength: 255),
                    })
                .PrimaryKey(t => t.Id);
            
            // The key is bigint rather than int. The foreign key to ComponentFiles has no cascade,
            // so deleting a ComponentFiles row fails while any Components row still points to it.
            CreateTable(
                "dbo.Components",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Filename = c.String(nullable: false, maxLength: 255),
                        Code = c.Int(nullable: false),
                        ComponentFileId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ComponentFiles", t => t.ComponentFileId)
                .Index(t => t.ComponentFileId);
            
            // ReferenceType is part of the key, so one component and template pair can appear once
            // for each ReferenceType value. For example, (5, 3, 0) and (5, 3, 1) can both exist.
            // Both foreign keys cascade, so deleting either the component or the template removes
            // the link row.
            CreateTable(
                "dbo.ComputationToTemplateRefs",
                c => new
                    {
                        ComponentId = c.Long(nullable: false),
                        TemplateId = c.Int(nullable: false),
                        ReferenceType = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ComponentId, t.TemplateId, t.ReferenceType })
                .ForeignKey("dbo.Components", t => t.ComponentId, cascadeDelete: true)
                .ForeignKey("dbo.Templates", t => t.TemplateId, cascadeDelete: true)
                .Index(t => t.ComponentId)
                .Index(t => t.TemplateId);
            
            // Both owner columns are nullable, so an error may belong to a template, a component,
            // both or neither. Neither foreign key cascades, so a template or component that still
            // has error rows cannot be deleted until those rows are removed or their owner column
            // is set to null.
            CreateTable(
                "dbo.Errors",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Message = c.String(nullable: false),
                        Template_Id = c.Int(),
                        Component_Id = c.Long(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Templates", t => t.Template_Id)
                .ForeignKey("dbo.Components", t => t.Component_Id)
                .Index(t => t.Template_Id)
                .Index(t => t.Component_Id);
            
            // Ordinal is part of the key, so each error has at most one entry per ordinal. The
            // cascade from Errors deletes an error's entries together with the error. Details uses
            // the SQL Server xml type, so a value that does not parse as XML is rejected on
            // insert.
            CreateTable(
                "dbo.ErrorStackEntries",
                c => new
                    {
                        ErrorId = c.Int(nullable: false),
                        Ordinal = c.Int(nullable: false),
                        TraceText = c.String(),
                        LineNumber = c.Int(nullable: false),
                        ColumnNumber = c.Int(nullable: false),
                        Details = c.String(storeType: "xml"),
                    })
                .PrimaryKey(t => new { t.ErrorId, t.Ordinal })
                .ForeignKey("dbo.Errors", t => t.ErrorId, cascadeDelete: true)
                .Index(t => t.ErrorId);
            
            // FileName is unique, like ComponentFiles.FileName. ComponentFileId is nullable, so a
            // template does not need a component file. Title, Description and Notes are unbounded
            // and nullable, and ComponentTreatAs is a NOT NULL bit. Worked example: deleting a
            // template cascades to six link and missing-file tables, but it fails while
            // Errors.Template_Id or TemplateToTemplateRefs (on either side) still refers to it.
            CreateTable(
                "dbo.Templates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Title = c.String(),
                        TemplateType = c.Int(nullable: false),
                        FileName = c.String(nullable: false, maxLength: 255),
                        CreationDate = c.DateTimeOffset(nullable: false, precision: 7),
                        LastModificationDate = c.DateTimeOffset(nullable: false, precision: 7),
                        Description = c.String(),
                        ComponentFileId = c.Int(),
                        BaseDocxPath = c.String(maxLength: 255),
                        Notes = c.String(),
                        ComponentTreatAs = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ComponentFiles", t => t.ComponentFileId)
                .Index(t => t.FileName, unique: true)
                .Index(t => t.ComponentFileId);
            
            // Only the TemplateId foreign key cascades. Deleting a template clears its
            // component-to-component links, but deleting a component fails while it appears here
            // as Source or Target. The same Source and Target pair can be stored once per
            // template.
            CreateTable(
                "dbo.ComponentToComponentRefs",
                c => new
                    {
                        Source = c.Long(nullable: false),
                        Target = c.Long(nullable: false),
                        TemplateId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Source, t.Target, t.TemplateId })
                .ForeignKey("dbo.Templates", t => t.TemplateId, cascadeDelete: true)
                .ForeignKey("dbo.Components", t => t.Source)
                .ForeignKey("dbo.Components", t => t.Target)
                .Index(t => t.Source)
                .Index(t => t.Target)
                .Index(t => t.TemplateId);
            
            // Rows here exist only through their template: the cascade deletes them when the
            // template is deleted.
            CreateTable(
                "dbo.MissingFiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FileName = c.String(nullable: false, maxLength: 255),
                        TemplateId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Templates", t => t.TemplateId, cascadeDelete: true)
                .Index(t => t.TemplateId);
            
            // Neither foreign key cascades, so a template that appears as source or target here
            // blocks its own deletion until these rows are removed. TemplateType is part of the
            // key, so one source and target pair may repeat with different TemplateType values.
            CreateTable(
                "dbo.TemplateToTemplateRefs",
                c => new
                    {
                        SourceId = c.Int(nullable: false),
                        TargetId = c.Int(nullable: false),
                        TemplateType = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.SourceId, t.TargetId, t.TemplateType })
                .ForeignKey("dbo.Templates", t => t.SourceId)
                .ForeignKey("dbo.Templates", t => t.TargetId)
                .Index(t => t.SourceId)
                .Index(t => t.TargetId);
            
            // This is a plain join table. Each component and additional-file pair appears at most
            // once, and deleting either side removes the row.
            CreateTable(
                "dbo.DlgElementToAdditionalFileRef",
                c => new
                    {
                        ComponentId = c.Long(nullable: false),
                        AdditionalFileId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ComponentId, t.AdditionalFileId })
                .ForeignKey("dbo.Components", t => t.ComponentId, cascadeDelete: true)
                .ForeignKey("dbo.AdditionalFiles", t => t.AdditionalFileId, cascadeDelete: true)
                .Index(t => t.ComponentId)
                .Index(t => t.AdditionalFileId);
            
            // This is a join table keyed by the pair. Both sides cascade, so the row disappears
            // with either the template or the additional file.
            CreateTable(
                "dbo.TemplateToAdditionalFilesRef",
                c => new
                    {
                        TemplateId = c.Int(nullable: false),
                        AdditionalFileId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.TemplateId, t.AdditionalFileId })
                .ForeignKey("dbo.Templates", t => t.TemplateId, cascadeDelete: true)
                .ForeignKey("dbo.AdditionalFiles", t => t.AdditionalFileId, cascadeDelete: true)
                .Index(t => t.TemplateId)
                .Index(t => t.AdditionalFileId);
            
            // Each template and component pair appears at most once. Both cascades mean this table
            // never blocks deleting a template or a component.
            CreateTable(
                "dbo.TemplateToComponentRefs",
                c => new
                    {
                        TemplateId = c.Int(nullable: false),
                        ComponentId = c.Long(nullable: false),
                    })
                .PrimaryKey(t => new { t.TemplateId, t.ComponentId })
                .ForeignKey("dbo.Templates", t => t.TemplateId, cascadeDelete: true)
                .ForeignKey("dbo.Components", t => t.ComponentId, cascadeDelete: true)
                .Index(t => t.TemplateId)
                .Index(t => t.ComponentId);
            
            // This links component files to additional files, keyed by the pair. Both foreign keys
            // cascade.
            CreateTable(
                "dbo.AdditionalFileRefs",
                c => new
                    {
                        ComponentFileId = c.Int(nullable: false),
                        AdditionalFileId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ComponentFileId, t.AdditionalFileId })
                .ForeignKey("dbo.ComponentFiles", t => t.ComponentFileId, cascadeDelete: true)
                .ForeignKey("dbo.AdditionalFiles", t => t.AdditionalFileId, cascadeDelete: true)
                .Index(t => t.ComponentFileId)
                .Index(t => t.AdditionalFileId);
            
            // This links component files to templates, keyed by the pair. Both foreign keys
            // cascade, so neither delete is blocked by these rows.
            CreateTable(
                "dbo.CompFileToAdditionalTemplateRefs",
                c => new
                    {
                        ComponentFileId = c.Int(nullable: false),
                        TemplateId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ComponentFileId, t.TemplateId })
                .ForeignKey("dbo.ComponentFiles", t => t.ComponentFileId, cascadeDelete: true)
                .ForeignKey("dbo.Templates", t => t.TemplateId, cascadeDelete: true)
                .Index(t => t.ComponentFileId)
                .Index(t => t.TemplateId);
            
            // Both columns point to ComponentFiles, and neither foreign key cascades. A component
            // file listed on either side cannot be deleted until its rows here are removed. (A, B)
            // and (B, A) count as separate rows.
            CreateTable(
                "dbo.SharedCompFileRefs",
                c => new
                    {
                        Source = c.Int(nullable: false),
                        Target = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Source, t.Target })
                .ForeignKey("dbo.ComponentFiles", t => t.Source)
                .ForeignKey("dbo.ComponentFiles", t => t.Target)
                .Index(t => t.Source)
                .Index(t => t.Target);
            
        }
        
        /// <summary>
        /// Undoes Up completely and drops every row stored in these tables. It runs in three
        /// passes: foreign keys first, then indexes, then tables.
        /// </summary>
        public override void Down()
        {
            // Every foreign key is removed before any table is dropped. After that, no table is
            // still referenced by a constraint, so the DropTable calls below cannot fail on
            // references, whatever their order.
            DropForeignKey("dbo.SharedCompFileRefs", "Target", "dbo.ComponentFiles");
            DropForeignKey("dbo.SharedCompFileRefs", "Source", "dbo.ComponentFiles");
            DropForeignKey("dbo.Components", "ComponentFileId", "dbo.ComponentFiles");
            DropForeignKey("dbo.CompFileToAdditionalTemplateRefs", "TemplateId", "dbo.Templates");
            DropForeignKey("dbo.CompFileToAdditionalTemplateRefs", "ComponentFileId", "dbo.ComponentFiles");
            DropForeignKey("dbo.AdditionalFileRefs", "AdditionalFileId", "dbo.AdditionalFiles");
            DropForeignKey("dbo.AdditionalFileRefs", "ComponentFileId", "dbo.ComponentFiles");
            DropForeignKey("dbo.ComponentToComponentRefs", "Target", "dbo.Components");
            DropForeignKey("dbo.ComponentToComponentRefs", "Source", "dbo.Components");
            DropForeignKey("dbo.Errors", "Component_Id", "dbo.Components");
            DropForeignKey("dbo.TemplateToTemplateRefs", "TargetId", "dbo.Templates");
            DropForeignKey("dbo.TemplateToTemplateRefs", "SourceId", "dbo.Templates");
            DropForeignKey("dbo.MissingFiles", "TemplateId", "dbo.Templates");
            DropForeignKey("dbo.Errors", "Template_Id", "dbo.Templates");
            DropForeignKey("dbo.ComputationToTemplateRefs", "TemplateId", "dbo.Templates");
            DropForeignKey("dbo.ComponentToComponentRefs", "TemplateId", "dbo.Templates");
            DropForeignKey("dbo.TemplateToComponentRefs", "ComponentId", "dbo.Components");
            DropForeignKey("dbo.TemplateToComponentRefs", "TemplateId", "dbo.Templates");
            DropForeignKey("dbo.Templates", "ComponentFileId", "dbo.ComponentFiles");
            DropForeignKey("dbo.TemplateToAdditionalFilesRef", "AdditionalFileId", "dbo.AdditionalFiles");
            DropForeignKey("dbo.TemplateToAdditionalFilesRef", "TemplateId", "dbo.Templates");
            DropForeignKey("dbo.ErrorStackEntries", "ErrorId", "dbo.Errors");
            DropForeignKey("dbo.ComputationToTemplateRefs", "ComponentId", "dbo.Components");
            DropForeignKey("dbo.DlgElementToAdditionalFileRef", "AdditionalFileId", "dbo.AdditionalFiles");
            DropForeignKey("dbo.DlgElementToAdditionalFileRef", "ComponentId", "dbo.Components");
            // Each index Up created, whether explicitly or for a foreign key, is dropped by table
            // and column. The primary keys are not listed because they go away with their tables.
            DropIndex("dbo.SharedCompFileRefs", new[] { "Target" });
            DropIndex("dbo.SharedCompFileRefs", new[] { "Source" });
            DropIndex("dbo.CompFileToAdditionalTemplateRefs", new[] { "TemplateId" });
            DropIndex("dbo.CompFileToAdditionalTemplateRefs", new[] { "ComponentFileId" });
            DropIndex("dbo.AdditionalFileRefs", new[] { "AdditionalFileId" });
            DropIndex("dbo.AdditionalFileRefs", new[] { "ComponentFileId" });
            DropIndex("dbo.TemplateToComponentRefs", new[] { "ComponentId" });
            DropIndex("dbo.TemplateToComponentRefs", new[] { "TemplateId" });
            DropIndex("dbo.TemplateToAdditionalFilesRef", new[] { "AdditionalFileId" });
            DropIndex("dbo.TemplateToAdditionalFilesRef", new[] { "TemplateId" });
            DropIndex("dbo.DlgElementToAdditionalFileRef", new[] { "AdditionalFileId" });
            DropIndex("dbo.DlgElementToAdditionalFileRef", new[] { "ComponentId" });
            DropIndex("dbo.TemplateToTemplateRefs", new[] { "TargetId" });
            DropIndex("dbo.TemplateToTemplateRefs", new[] { "SourceId" });
            DropIndex("dbo.MissingFiles", new[] { "TemplateId" });
            DropIndex("dbo.ComponentToComponentRefs", new[] { "TemplateId" });
            DropIndex("dbo.ComponentToComponentRefs", new[] { "Target" });
            DropIndex("dbo.ComponentToComponentRefs", new[] { "Source" });
            DropIndex("dbo.Templates", new[] { "ComponentFileId" });
            DropIndex("dbo.Templates", new[] { "FileName" });
            DropIndex("dbo.ErrorStackEntries", new[] { "ErrorId" });
            DropIndex("dbo.Errors", new[] { "Component_Id" });
            DropIndex("dbo.Errors", new[] { "Template_Id" });
            DropIndex("dbo.ComputationToTemplateRefs", new[] { "TemplateId" });
            DropIndex("dbo.ComputationToTemplateRefs", new[] { "ComponentId" });
            DropIndex("dbo.Components", new[] { "ComponentFileId" });
            DropIndex("dbo.ComponentFiles", new[] { "FileName" });
            // No constraints remain at this point, so the tables are dropped one by one until none
            // of the sixteen created by Up is left.
            DropTable("dbo.SharedCompFileRefs");
            DropTable("dbo.CompFileToAdditionalTemplateRefs");
            DropTable("dbo.AdditionalFileRefs");
            DropTable("dbo.TemplateToComponentRefs");
            DropTable("dbo.TemplateToAdditionalFilesRef");
            DropTable("dbo.DlgElementToAdditionalFileRef");
            DropTable("dbo.TemplateToTemplateRefs");
            DropTable("dbo.MissingFiles");
            DropTable("dbo.ComponentToComponentRefs");
            DropTable("dbo.Templates");
            DropTable("dbo.ErrorStackEntries");
            DropTable("dbo.Errors");
            DropTable("dbo.ComputationToTemplateRefs");
            DropTable("dbo.Components");
            DropTable("dbo.AdditionalFiles");
            DropTable("dbo.ComponentFiles");
        }
    }
}
