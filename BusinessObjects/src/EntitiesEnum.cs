/*
 * Names the entity kinds GetObjects can list; only Account is handled.
 */
namespace BusinessObjects;

public enum EntitiesEnum
{
    Account
}
