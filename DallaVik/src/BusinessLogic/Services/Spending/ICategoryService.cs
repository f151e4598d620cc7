namespace BusinessLogic.Services.Spending;

/// <summary>A person's spending categories; another person's ids are not found (ArgumentException).</summary>
public interface ICategoryService
{
    List<CategoryDto> List(int personId, bool includeArchived);

    /// <summary>Creates the category when its Id is 0, else renames it.</summary>
    CategoryDto Save(int personId, CategoryDto category);

    CategoryDto Archive(int personId, int id, bool archived);

    List<CategoryDto> Reorder(int personId, List<int> ids);
}
