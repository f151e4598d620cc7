/*
 * Declares an empty class with no members or behaviour.
 */
namespace BusinessObjects.BusinessObjects;

public class Adviser
{
}
