/*
 * Database initializer that creates the schema only when the database does not exist; Seed adds
 * nothing beyond the base behavior.
 */
using System.Data.Entity;

namespace EvmeDex.Platform.Database.Contexts
{
	public class ComponentTrackingContextContextInitializer : CreateDatabaseIfNotExists<ComponentTrackingContext>
	{
		protected override void Seed(ComponentTrackingContext context)
		{
			base.Seed(context);
		}
	}
}
