namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// FieldTypeCnt equals 6 and must stay the final member.
    /// </summary>
    public enum HDPrettyTplFieldType
    {
	    VarFieldType,
	    InsertFieldType,
	    ConditionFieldType,
	    AlternateFieldType,
	    RepeatFieldType,
        SpanFieldType,
	    FieldTypeCnt		// Number of field type types
    }
}
