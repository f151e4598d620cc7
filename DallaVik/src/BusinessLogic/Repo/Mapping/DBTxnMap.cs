/*
 * Maps DBTxn to the Txn table with a database-generated Id; PersonId, AccountId and CategoryId are
 * plain integer columns rather than references, and CategoryId may be empty.
 */
using BusinessLogic.Repo.Domain;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace BusinessLogic.Repo.Mapping;

public class DBTxnMap : ClassMapping<DBTxn>
{
    public DBTxnMap()
    {
        Table("Txn");
        Id(x => x.Id, m => m.Generator(Generators.Identity));
        Property(x => x.PersonId);
        Property(x => x.AccountId);
        Property(x => x.CategoryId);
        Property(x => x.Date);
        Property(x => x.Amount);
        Property(x => x.Direction);
        Property(x => x.Payee);
        Property(x => x.Status);
    }
}
