/*
 * Manages a person's spending categories: listing, creating or renaming, archiving and ordering
 * them. Each public method runs in its own session through ConnectionHelper.WithSession. Every
 * lookup filters on the person, so another person's id fails like a missing one. Categories are
 * archived, not deleted, and List hides archived ones unless includeArchived is set. SortOrder
 * numbers the places from 0, with Id breaking ties wherever the order is read.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Linq;
using ISession = NHibernate.ISession;

namespace BusinessLogic.Services.Spending;

public class CategoryService : ICategoryService
{
    public List<CategoryDto> List(int personId, bool includeArchived) =>
        ConnectionHelper.WithSession(session => Query(session, personId, includeArchived));

    public CategoryDto Save(int personId, CategoryDto category) => ConnectionHelper.WithSession(session =>
    {
        // A null category or a blank name fails here, and the trimmed name is what gets stored.
        // The count includes archived categories, so with places 0, 1 and 2 taken a new one gets
        // place 3.
        var name = category?.Name?.Trim();
        if (string.IsNullOrEmpty(name)) throw new ArgumentException("A category needs a name");
        // A new category goes last; Reorder keeps the places numbered from 0.
        var row = category.Id == 0
            ? new DBCategory { PersonId = personId, SortOrder = session.Query<DBCategory>().Count(c => c.PersonId == personId) }
            : Find(session, personId, category.Id);
        using var tx = session.BeginTransaction();
        row.Name = name;
        session.SaveOrUpdate(row);
        tx.Commit();
        return ToDto(row);
    });

    public CategoryDto Archive(int personId, int id, bool archived) => ConnectionHelper.WithSession(session =>
    {
        var row = Find(session, personId, id);
        using var tx = session.BeginTransaction();
        // No SaveOrUpdate is needed: the row was loaded by this session, so the commit flushes the
        // changed flag. The row keeps its place.
        row.Archived = archived;
        tx.Commit();
        return ToDto(row);
    });

    /// <summary>
    /// The listed categories take the first places in that order; the person's others follow in
    /// their old order. An id that is not the person's is not found.
    /// </summary>
    public List<CategoryDto> Reorder(int personId, List<int> ids) => ConnectionHelper.WithSession(session =>
    {
        // A null list keeps the current order but still renumbers the places from 0.
        ids ??= [];
        var rows = session.Query<DBCategory>().Where(c => c.PersonId == personId).OrderBy(c => c.SortOrder).ThenBy(c => c.Id).ToList();
        // Every id is checked before anything changes, so one unknown id leaves all places as they
        // were.
        var unknown = ids.Where(id => rows.All(r => r.Id != id)).ToList();
        if (unknown.Count > 0) throw new ArgumentException($"Category {unknown[0]} not found");
        // Distinct keeps the first mention of a repeated id. With A, B, C, D at places 0 to 3 and
        // ids C, A, the new order is C, A, B, D.
        var ordered = ids.Distinct().Select(id => rows.First(r => r.Id == id)).Concat(rows.Where(r => !ids.Contains(r.Id))).ToList();
        using var tx = session.BeginTransaction();
        for (var i = 0; i < ordered.Count; i++) ordered[i].SortOrder = i;
        tx.Commit();
        // Archived categories are returned too, since they hold places as well.
        return Query(session, personId, true);
    });

    /// <summary>
    /// ToList runs the database query first, and ToDto then maps the rows in memory.
    /// </summary>
    private static List<CategoryDto> Query(ISession session, int personId, bool includeArchived) =>
        session.Query<DBCategory>().Where(c => c.PersonId == personId && (includeArchived || !c.Archived))
            .OrderBy(c => c.SortOrder).ThenBy(c => c.Id).ToList().Select(ToDto).ToList();

    private static DBCategory Find(ISession session, int personId, int id) =>
        session.Query<DBCategory>().FirstOrDefault(c => c.Id == id && c.PersonId == personId)
        ?? throw new ArgumentException($"Category {id} not found");

    private static CategoryDto ToDto(DBCategory c) => new() { Id = c.Id, Name = c.Name, SortOrder = c.SortOrder, Archived = c.Archived };
}
