namespace Velvelio.Database.Migrations
{
    /// <summary>
    /// Records which migrations have run and in which batch. Each run logs its migrations under one
    /// number from GetNextBatchNumber, so GetLast can return the most recent batch as a group.
    /// </summary>
    public interface IMigrationRepository
    {
        /// <summary>
        /// Get the completed migrations.
        /// </summary>
        /// <returns></returns>
        string[] GetRan();
        
        /// <summary>
        /// Get the next migration batch number.
        /// </summary>
        /// <returns></returns>
        int GetNextBatchNumber();
        
        /// <summary>
        /// Create the migration repository table.
        /// </summary>
        void CreateRepository();
        
        /// <summary>
        /// Determine if the migration repository exists.
        /// </summary>
        /// <returns></returns>
        bool RepositoryExists();

        /// <summary>
        /// Log that a migration was run.
        /// </summary>
        /// <param name="migration"></param>
        /// <param name="batchNumber"></param>
        void Log(Migration migration, int batchNumber);

        /// <summary>
        /// Remove a migration from the log.
        /// </summary>
        /// <param name="migration"></param>
        void Delete(Migration migration);

        /// <summary>
        /// Get the last batch
        /// </summary>
        /// <returns></returns>
        string[] GetLast();
    }
}
