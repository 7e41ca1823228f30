/*
 * Adds only the IObservedFieldProperty marker to FieldProperty; the constructor passes its
 * arguments to the base unchanged.
 */
namespace EvmeDex.Platform.Views.Developer
{
	public class ObservedFieldProperty<PropValueT> : FieldProperty<PropValueT>, IObservedFieldProperty
	{
		public ObservedFieldProperty(PropValueT emptyValue, IDecisionNode owner,
			Common.Interfaces.IFieldPropertyGovernor governor, string propertyName)
			: base(emptyValue, owner, governor, propertyName)
		{ }
	}
}
