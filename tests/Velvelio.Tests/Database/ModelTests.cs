/*
 * Exercises the model layer on the Author and Book models of TestSchema, each theory on a fresh
 * migrated database per engine. The theories cover saving and finding, queries, updates with
 * change tracking, soft and hard deletes, a computed column that is not stored, pagination and
 * transaction rollback.
 */
using Velvelio.Database;
using Xunit;

namespace Velvelio.Tests.Database
{
    public class ModelTests : DatabaseTest
    {
        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void Save_Find_Where_Update_SoftDelete(string engine)
        {
            using var db = Migrated(engine);

            var author = new Author { Name = "Borges" };
            Assert.True(author.Save());
            Assert.True(author.Id > 0);
            Assert.True(author.ExistsInDB);
            Assert.NotEqual(default, author.CreatedAt);
            // A newly saved row gets its Id, and its CreatedAt and UpdatedAt start out equal.
            Assert.Equal(author.CreatedAt, author.UpdatedAt);

            var found = Author.Find(author.Id);
            Assert.Equal(author, found);
            Assert.Equal("Borges", found.Name);
            Assert.Equal(author.CreatedAt, found.CreatedAt);
            // An Id with no row gives null rather than an exception.
            Assert.Null(Author.Find(author.Id + 1));

            new Author { Name = "Cortázar" }.Save();
            Assert.Equal("Cortázar", Author.Where("Name", "Cortázar").First().Name);
            Assert.Equal(2, Author.All().Count());
            Assert.True(Author.Where("Name", "Borges").Exists());

            found.Name = "Jorge Luis Borges";
            found.Save();
            // After the save, GetChanged()["Name"] holds the value from before the change; Refresh
            // then rereads the row into the other instance.
            Assert.Equal("Borges", found.GetChanged()["Name"]);
            author.Refresh();
            Assert.Equal("Jorge Luis Borges", author.Name);

            // Author has a DeletedAt column, so Delete only marks the row: Find and All skip it,
            // while WithTrashed still reaches it.
            Assert.True(author.Delete());
            Assert.Null(Author.Find(author.Id));
            Assert.Single(Author.All());
            var trashed = Author.NewQuery().WithTrashed().Find(author.Id);
            Assert.NotNull(trashed.DeletedAt);

            // Restore reaches the trashed row past the soft-delete scope.
            Assert.True(Author.Where("Id", author.Id).Restore());
            Assert.Null(Author.Find(author.Id).DeletedAt);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void Delete_WithoutDeletedAt_RemovesRow_AndStoreFalseColumnIsOnlyRead(string engine)
        {
            using var db = Migrated(engine);
            // BookCount is given 99, but the column has Store = false, and the subquery below
            // yields 1, the number of books.
            var author = new Author { Name = "Borges", BookCount = 99 };
            author.Save();
            var book = new Book { AuthorId = author.Id, Title = "Ficciones", Price = 12.5m };
            book.Save();

            var counted = Author.NewQuery()
                .Select("Authors.*")
                .SelectRaw("(SELECT COUNT(*) FROM Books WHERE Books.AuthorId = Authors.Id) AS BookCount")
                .First();
            Assert.Equal(1, counted.BookCount);
            Assert.Equal(12.5m, Book.Find(book.Id).Price);

            // Book has no DeletedAt, so the row is gone even for WithTrashed.
            Assert.True(book.Delete());
            Assert.Null(Book.NewQuery().WithTrashed().Find(book.Id));
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void Paginate_SplitsRowsIntoPages(string engine)
        {
            using var db = Migrated(engine);
            foreach (var name in new[] { "A", "B", "C", "D", "E" })
            {
                new Author { Name = name }.Save();
            }

            // Paginate(1, 2) asks for page 1 with two rows per page. Count is the total of 5 rows,
            // and TotalPages is 5 / 2 rounded up, which is 3. Two Next calls reach page 3, which
            // holds only E.
            var first = Author.NewQuery().OrderBy("Name").Paginate(1, 2);
            Assert.Equal(5, first.Count);
            Assert.Equal(3, first.TotalPages);
            Assert.Equal(new[] { "A", "B" }, first.Select(a => a.Name));

            var last = first.Next().Next();
            Assert.Equal(new[] { "E" }, last.Select(a => a.Name));
            Assert.False(last.HasNext);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void Transaction_RollsBackOnException(string engine)
        {
            using var db = Migrated(engine);

            // The exception escapes DB.Transaction, and the author saved inside it is rolled back.
            Assert.Throws<InvalidOperationException>(() => DB.Transaction(() =>
            {
                new Author { Name = "Borges" }.Save();
                throw new InvalidOperationException();
            }));

            Assert.Empty(Author.All());
        }
    }
}
