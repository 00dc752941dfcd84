namespace SsModelDefine
{
	/// <summary>How a condition's text is compared.</summary>
	public enum EStrComparisonType { EQUAL, CONTAINS }

	/// <summary>How several condition texts combine.</summary>
	public enum EStrMatchType { MATCH_ANY }
}
