// Stand-in for Prism.Core's CollectionExtensions (namespace System.Collections.ObjectModel): AddRange on a Collection<T>,
// such as an ObservableCollection<T>, adds the items one by one and returns the collection.
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
	public static class CollectionExtensions
	{
		public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
		{
			if (collection == null)
				throw new ArgumentNullException(nameof(collection));
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			foreach (var item in items)
				collection.Add(item);
			return collection;
		}
	}
}
