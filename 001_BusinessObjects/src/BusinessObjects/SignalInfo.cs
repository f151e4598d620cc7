namespace BusinessObjects.BusinessObjects;

public class SignalInfo
{
	/// <summary>
	/// One of the <see cref="EnumSignals"/> values.
	/// </summary>
	public int Id { get; set; }
}
