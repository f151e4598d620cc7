namespace BusinessLogic.Services.Spending;

/// <summary>Statement import. Behind the SpendingPro plan gate: declared, not implemented.</summary>
public interface IImportService
{
    ImportProfileDto GetProfile(int personId, int accountId);

    ImportPreviewDto Preview(int personId, ImportPreviewRequest request);

    ImportBatchDto Commit(int personId, ImportCommitRequest request);

    List<ImportBatchDto> Batches(int personId);

    ImportBatchDto Undo(int personId, int id);
}
