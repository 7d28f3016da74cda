/*
 * Finds migrations by reflection: every concrete class in this assembly that derives from
 * Migration is instantiated, and the result is sorted by Name.
 */
using Velvelio.Database;
using Velvelio.Database.Migrations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Velvelio.App.Migrations
{
    public class MigrationsProvider
    {
        public static IEnumerable<Migration> GetMigrations()
        {
            var assembly = Assembly.GetAssembly(typeof(MigrationsProvider));

            IEnumerable<Migration> migrations = GetEnumerableOfType<Migration>(assembly);

            return migrations.OrderBy(m => m.Name);
        }

        public static IEnumerable<T> GetEnumerableOfType<T>(Assembly assembly) where T : class
        {
            foreach (Type type in assembly.GetTypes().Where(myType => myType.IsClass && !myType.IsAbstract && myType.IsSubclassOf(typeof(T))))
            {
                // Each type needs a public parameterless constructor; instances are created only
                // as the sequence is enumerated.
                yield return (T)Activator.CreateInstance(type);
            }
        }
    }
}
