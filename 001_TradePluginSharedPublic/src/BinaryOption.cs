namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Binary action: Up vs Down, Big vs Small, Odd vs Even.
	/// </summary>
	public enum BinaryAction
	{
		/// <summary>
		/// The numeric values are accepted when comments are parsed, so changing them changes how
		/// existing numeric text is read.
		/// </summary>
		Up = 0,
		Down = 1,
		Odd = 2,
		Even = 3,
		Big = 4,
		Small = 5
	}

	/// <summary>
	/// Binary type indicates which actions are allowed in a trade.
	/// Action types differentiate between the actions: Up vs Down, Odd vs Even, Big vs Small.
	/// </summary>
	public enum BinaryActionType
	{
		UpDown = 0,
		OddEven = 1,
		BigSmall = 2,
	}

	/// <summary>
	/// Enumeration of binary results: Win, Draw or Loss.
	/// </summary>
	public enum BinaryResult
	{
		Win = 0,
		Draw = 1,
		Loss = 2
	}
}
