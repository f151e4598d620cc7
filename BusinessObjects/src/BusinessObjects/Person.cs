using System.ComponentModel.DataAnnotations;

namespace BusinessObjects.BusinessObjects;

public class Person
{
	[Required]
	[EmailAddress]
	public string Mail { get; set; }

	/// <summary>
	/// "ADMIN" for an administrator; anything else is an ordinary user.
	/// </summary>
	public string? Privilege { get; set; }
}
