namespace EvmeDex.Platform.Utility
{
	/// <summary>
	/// One level of the repeat-data stack (HDContext.RepeatStack): the repeated dialog, the index of its current entry
	/// and the rest of the level's state, so that an assembly can restart inside the repeat (EvmeDex.Core.Assembler RepeatDataStack).
	/// </summary>
	public class RepeatContext
	{
		public RepeatContext()
		{
		}

		public RepeatContext(string dialogName, bool repeatTempList, int repeatInd, int repeatCnt, int rptCntUnfiltered,
			bool repeatInTable, bool repeatInTableCell, bool savedEval, int[] repeatMap)
		{
			DialogName = dialogName;
			RepeatTempList = repeatTempList;
			RepeatInd = repeatInd;
			RepeatCnt = repeatCnt;
			RptCntUnfiltered = rptCntUnfiltered;
			RepeatInTable = repeatInTable;
			RepeatInTableCell = repeatInTableCell;
			SavedEval = savedEval;
			RepeatMap = repeatMap;
		}

		public string DialogName { get; set; }

		public bool RepeatTempList { get; set; }

		public int RepeatInd { get; set; }

		public int RepeatCnt { get; set; }

		public int RptCntUnfiltered { get; set; }

		public bool RepeatInTable { get; set; }

		public bool RepeatInTableCell { get; set; }

		public bool SavedEval { get; set; }

		public int[] RepeatMap { get; set; }
	}
}
