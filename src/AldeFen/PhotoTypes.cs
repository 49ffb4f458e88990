namespace AldeFen
{
	/// <summary>
	/// Members are numbered from zero in declaration order, so inserting one renumbers later
	/// members.
	/// </summary>
	public enum PhotoType
	{
		Normal,
		Average,
		AverageManaged,
		AverageManaged2,
		HighlightShadowsAuto
	}

	public delegate void MessageProgress(object o, ProgressEventArgs e);
}
