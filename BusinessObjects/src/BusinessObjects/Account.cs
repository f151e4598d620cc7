/*
 * A stored account as GetObjects lists it: id and description.
 */
namespace BusinessObjects.BusinessObjects;

public class Account
{
	public int Id { get; set; }

	public string Description { get; set; }
}
