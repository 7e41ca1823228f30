// Stand-in for Prism.Core's System.Collections.ObjectModel.CollectionExtensions: AddRange on a Collection<T>
// (ObservableCollection included), adding the items one by one.
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
	public static class CollectionExtensions
	{
		public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
		{
			if (collection == null) throw new ArgumentNullException(nameof(collection));
			if (items == null) throw new ArgumentNullException(nameof(items));
			foreach (var item in items)
				collection.Add(item);
			return collection;
		}
	}
}
