/*
 * Declares an empty marker interface with no members.
 */
namespace BusinessObjects.BusinessObjects;

public interface IExpert
{
}
