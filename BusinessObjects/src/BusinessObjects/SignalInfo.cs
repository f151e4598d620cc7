namespace BusinessObjects.BusinessObjects;

public class SignalInfo
{
	/// <summary>
	/// One of the <see cref="EnumSignals"/> values.
	/// </summary>
	public int Id { get; set; }

	/// <summary>Who the signal is for, a <see cref="SignalFlags"/> value.</summary>
	public long Flags { get; set; }

	/// <summary>The object the signal is about, such as an adviser or an account.</summary>
	public long ObjectId { get; set; }
}
