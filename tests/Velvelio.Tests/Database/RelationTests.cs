/*
 * Checks lazy and eager loading of the Author, Book and Profile relations of TestSchema, using
 * data from Seed: one author with two books and a profile, and one author with neither.
 */
using Xunit;

namespace Velvelio.Tests.Database
{
    public class RelationTests : DatabaseTest
    {
        private static Author Seed()
        {
            var author = new Author { Name = "Borges" };
            author.Save();
            new Book { AuthorId = author.Id, Title = "Ficciones" }.Save();
            new Book { AuthorId = author.Id, Title = "El Aleph" }.Save();
            new Profile { AuthorId = author.Id, Bio = "Escritor" }.Save();
            new Author { Name = "Sin libros" }.Save();
            return author;
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void Relations_LoadLazily(string engine)
        {
            using var db = Migrated(engine);
            // Reading the author again with Find leaves its relations unloaded, so each property
            // below loads on first access.
            var author = Author.Find(Seed().Id);

            Assert.Equal(2, author.Books.Count);
            Assert.Equal("Escritor", author.Profile.Bio);
            Assert.Equal(author, author.Books[0].Author);

            // A BelongsTo works from the foreign key alone, before the child is saved.
            Assert.Equal(author, new Book { AuthorId = author.Id }.Author);
        }

        [Theory]
        [MemberData(nameof(TestDatabases.Engines), MemberType = typeof(TestDatabases))]
        public void Relations_LoadEagerly_IncludingNestedPaths(string engine)
        {
            using var db = Migrated(engine);
            Seed();

            // The path Books.Author loads each author's books and each book's author; OrderBy Id
            // puts the seeded author with books first.
            var authors = Author.NewQuery().WithRelation("Books.Author", "Profile").OrderBy("Id").Get().ToList();

            // Loaded relations are served from the models without new queries.
            int queries = 0;
            db.Factory.Logger = _ => queries++;
            // Titles are sorted so the check doesn't depend on the order the books were loaded in.
            Assert.Equal(new[] { "Ficciones", "El Aleph" }, authors[0].Books.Select(b => b.Title).OrderByDescending(t => t));
            Assert.Equal(authors[0], authors[0].Books[1].Author);
            Assert.Equal("Escritor", authors[0].Profile.Bio);
            Assert.Empty(authors[1].Books);
            Assert.Null(authors[1].Profile);
            Assert.Equal(0, queries);

            var book = Book.Find(authors[0].Books[0].Id);
            // Load on a found model follows Author and then its Profile, and this does run
            // queries, unlike the eager reads above.
            book.Load("Author.Profile");
            Assert.Equal("Escritor", book.Author.Profile.Bio);
            Assert.NotEqual(0, queries);
        }
    }
}
