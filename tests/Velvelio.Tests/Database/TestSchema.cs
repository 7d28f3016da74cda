/*
 * Defines the schema the database tests use. A migration's Up creates Authors, Books and Profiles
 * and its Down drops them, and three models map to those tables by attributes. DatabaseTest's
 * Migrated gives each test its own database with the migration run. Authors carry timestamps and
 * DeletedAt, so they are soft-deleted; Books and Profiles point to an author through AuthorId and
 * have no DeletedAt, so they are deleted outright.
 */
using Velvelio.Database;
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using Velvelio.Database.Migrations;
using Velvelio.Database.Schema;

namespace Velvelio.Tests.Database
{
    /// <summary>
    /// Authors (soft-deleted) have many Books (hard-deleted) and one Profile.
    /// </summary>
    public class CreateLibraryTables : Migration
    {
        public override string Name => "2024_01_01_000000_CreateLibraryTables";

        public override void Up(SchemaQuery schema)
        {
            schema.Create("Authors", table =>
            {
                table.Id("Id");
                table.String("Name");
                table.Timestamps();
                table.SoftDeletes();
            });

            schema.Create("Books", table =>
            {
                table.Id("Id");
                table.UnsignedBigInteger("AuthorId");
                table.String("Title");
                table.Decimal("Price", 12, 2);
            });

            schema.Create("Profiles", table =>
            {
                table.Id("Id");
                table.UnsignedBigInteger("AuthorId");
                table.String("Bio");
            });
        }

        public override void Down(SchemaQuery schema)
        {
            // Tables are dropped in the reverse order of their creation.
            schema.Drop("Profiles");
            schema.Drop("Books");
            schema.Drop("Authors");
        }
    }

    [Model("Authors")]
    public class Author : Model<Author>
    {
        [PrimaryKey] public long Id { get; set; }
        [Column] public string Name { get; set; }
        [CreatedAt] public DateTime CreatedAt { get; set; }
        [UpdatedAt] public DateTime UpdatedAt { get; set; }
        [DeletedAt] public DateTime? DeletedAt { get; set; }
        /// <summary>
        /// This column is not written on save; it is filled only when a query selects a column by
        /// that name, as the BookCount subquery in ModelTests does.
        /// </summary>
        [Column(Store = false)] public long BookCount { get; set; }

        /// <summary>
        /// Both properties read through their relation methods, so rows loaded eagerly are served
        /// without a new query.
        /// </summary>
        public IList<Book> Books => GetManyRelated(BooksRelation);
        public Profile Profile => GetRelated(ProfileRelation);

        [Relation]
        public HasMany<Book> BooksRelation() => HasMany<Book>();

        [Relation]
        public HasOne<Profile> ProfileRelation() => HasOne<Profile>();
    }

    [Model("Books")]
    public class Book : Model<Book>
    {
        [PrimaryKey] public long Id { get; set; }
        [Column] public long AuthorId { get; set; }
        [Column] public string Title { get; set; }
        [Column] public decimal Price { get; set; }

        /// <summary>
        /// The relation works from AuthorId alone, so it resolves even on a book not yet saved.
        /// </summary>
        public Author Author => GetRelated(AuthorRelation);

        [Relation]
        public BelongsTo<Author> AuthorRelation() => BelongsTo<Author>();
    }

    [Model("Profiles")]
    public class Profile : Model<Profile>
    {
        [PrimaryKey] public long Id { get; set; }
        [Column] public long AuthorId { get; set; }
        [Column] public string Bio { get; set; }
    }

    /// <summary>
    /// One fresh, migrated database per test.
    /// </summary>
    public abstract class DatabaseTest
    {
        protected static TestDatabase Migrated(string engine)
        {
            var database = TestDatabases.Create(engine);
            try
            {
                var migrator = new Migrator();
                // The repository is ensured before Run on each fresh database.
                migrator.EnsureRepositoryExists();
                migrator.Run(new Migration[] { new CreateLibraryTables() });
                return database;
            }
            catch
            {
                // The caller never receives the database when migrating fails, so it is disposed
                // here before the exception is rethrown.
                database.Dispose();
                throw;
            }
        }
    }
}
