/*
 * Adds a nullable string column named TranslationError to the Templates table. Down removes the
 * column again, which drops any values stored in it.
 */
namespace EvmeDex.Platform.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class TranslationError : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Templates", "TranslationError", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Templates", "TranslationError");
        }
    }
}
