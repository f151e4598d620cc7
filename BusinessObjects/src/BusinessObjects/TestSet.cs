/*
 * Holds a described test case whose data is stored as JSON, with its status.
 */
namespace BusinessObjects.BusinessObjects;

public class TestSet
{
    public int Id { get; set; }

    public string Description { get; set; }

    public string JsonString { get; set; }

    public TestStatus Status { get; set; }
}
