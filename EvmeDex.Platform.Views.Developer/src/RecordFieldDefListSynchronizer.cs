namespace EvmeDex.Platform.Views.Developer
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using EvmeDex.Platform.Views.Developer.ComponentStudio;

	/// <summary>
	/// Copies a record-field list into an observable collection in place, so bound views see
	/// individual item changes instead of a full reset.
	/// </summary>
	internal class RecordFieldDefListSynchronizer
	{
		public static void Copy(IList<RecordFieldDefDisplay> src, ObservableCollection<RecordFieldDefDisplay> dst, string keeper)
		{
			// Without a keeper name the target is simply cleared and refilled.
			if (keeper == null)
			{
				SimpleCopy(src, dst);
			}
			else
			{
				ComplexCopy(src, dst, keeper);
			}
		}

		private static void SimpleCopy(IList<RecordFieldDefDisplay> src, ObservableCollection<RecordFieldDefDisplay> dst)
		{
			dst.Clear();
			foreach (RecordFieldDefDisplay rf in src)
			{
				dst.Add(rf);
			}
		}

		private static void ComplexCopy(IList<RecordFieldDefDisplay> src, ObservableCollection<RecordFieldDefDisplay> dst,
			string keeper)
		{
			// The keeper record stays in the target. When the target already holds it, the copy
			// from the source is skipped so it is not added twice.
			bool srKeeperAdded = dst.Any(s => s.Name == keeper);

			int srcIdx = 0;
			int dstIdx = 0;
			while (srcIdx < src.Count)
			{
				// Keeper entries are stepped over in both lists, keeping the remaining items
				// aligned by position.
				if (src[srcIdx].Name == keeper && srKeeperAdded) srcIdx++;
				if (dstIdx < dst.Count && dst[dstIdx].Name == keeper) dstIdx++;

				if (srcIdx < src.Count)
				{
					if (dstIdx < dst.Count) dst[dstIdx] = src[srcIdx];
					else dst.Add(src[srcIdx]);
				}

				if (srcIdx < src.Count && src[srcIdx].Name == keeper) srKeeperAdded = true;
				srcIdx++;
				dstIdx++;
			}

			// we need to update dstIdx in case the keeper record was the last thing in src. In that
			//	case the element in dst will not have been updated to the keeper record.
			if (src.Count > 0 && dst.Count >= src.Count && src[src.Count - 1].Name == keeper && dstIdx > 0) dstIdx--;

			// remove whatever is left in dst after the end of src copy process
			for (int i = dst.Count - 1; i >= dstIdx; i--)
			{
				if (dst[i].Name != keeper) dst.RemoveAt(i);
			}
		}
	}
}
