/*
 * Applies and reverses migrations using the log kept by an IMigrationRepository, which defaults to
 * DatabaseMigrationRepository. Run skips migrations whose names are already logged and runs the
 * rest in the order given, all under one new batch number. Rollback reverses the migrations named
 * in the last batch. Each Up or Down runs inside a transaction, and the log changes only after
 * that call returns. EnsureRepositoryExists should be called first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Velvelio.Database.Migrations
{
    public class Migrator
    {
        private readonly IMigrationRepository repository;

        public Migrator(IMigrationRepository repository = null)
        {
            this.repository = repository ?? new DatabaseMigrationRepository();
        }

        public void EnsureRepositoryExists()
        {
            if (!repository.RepositoryExists())
            {
                repository.CreateRepository();
            }
        }

        public void Run(IEnumerable<Migration> migrations)
        {
            // Names are matched exactly, so a migration whose name is already logged is skipped
            // even if its code has changed.
            var pendingMigrations = GetPendingMigrations(migrations, repository.GetRan());
            RunPending(pendingMigrations);
        }

        protected IEnumerable<Migration> GetPendingMigrations(IEnumerable<Migration> migrations, string[] ranMigrationNames)
        {
            return migrations.Where(migration => ranMigrationNames.Contains(migration.Name) == false);
        }

        protected void RunPending(IEnumerable<Migration> migrations)
        {
            // The batch number is read once, before the loop, so every migration in this run
            // shares it; for example, a last batch of 2 gives each of them batch 3.
            var nextBatchNumber = repository.GetNextBatchNumber();
            foreach (var migration in migrations)
            {
                RunUp(migration, nextBatchNumber);
            }
        }

        protected void RunUp(Migration migration, int batch)
        {
            var migrationName = migration.Name;
            var stopwatch = Stopwatch.StartNew();
            var connection = DB.Connection(migration.Connection);
            connection.Transaction(() =>
            {
                var schema = connection.Schema();
                migration.Up(schema);
            });

            // The log entry is written after the transaction call returns, so a migration is
            // recorded only once its Up step has finished.
            repository.Log(migration, batch);
        }

        protected IEnumerable<Migration> GetMigrationsForRollback(IEnumerable<Migration> migrations)
        {
            var lastBatch = repository.GetLast();
            // The result keeps the order of the supplied list, not the reverse-name order that
            // GetLast returns.
            return migrations.Where(migration => lastBatch.Contains(migration.Name));
        }

        public void Rollback(IEnumerable<Migration> migrations)
        {
            var rollbackMigrations = GetMigrationsForRollback(migrations);
            foreach (var migration in rollbackMigrations)
            {
                RunDown(migration);
            }
        }

        protected void RunDown(Migration migration)
        {
            var migrationName = migration.Name;
            var stopwatch = Stopwatch.StartNew();

            var connection = DB.Connection(migration.Connection);
            connection.Transaction(() =>
            {
                var schema = connection.Schema();
                migration.Down(schema);
            });

            repository.Delete(migration);
        }
    }
}
