/*
 * Configures Entity Framework migrations for the component tracking context so that schema updates
 * apply automatically.
 */
namespace EvmeDex.Platform.Database.Migrations {
	using System.Data.Entity;
	using System.Data.Entity.Migrations;
	using EvmeDex.Platform.Database.Contexts;

	internal sealed class Configuration : DbMigrationsConfiguration<ComponentTrackingContext> {
		public Configuration() {
			AutomaticMigrationsEnabled = true;
			// Lets automatic migrations drop columns or tables, which discards the data they held.
			AutomaticMigrationDataLossAllowed = true;
		}

		protected override void Seed(EvmeDex.Platform.Database.Contexts.ComponentTrackingContext context) {
		}
	}
}
