namespace BusinessLogic.Services.Spending;

public class CategoryDto
{
    /// <summary>0 for a new category.</summary>
    public int Id { get; set; }
    public string Name { get; set; }
    public int SortOrder { get; set; }
    public bool Archived { get; set; }
}
