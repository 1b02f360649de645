using System;
using valdetor.DatabaseRepository.Implementation;

namespace valdetor.DatabaseRepository
{
    public class ValdetorDbService
    {
        /// <summary>
        /// Null until a constructor with a database or one of the Init methods has run.
        /// </summary>
        public ValdetorDatabase Database { get; private set; }

        /// <summary>
        /// Parameterless constructor for Dependency Injection
        /// Must call Init() to initialize the database connection
        /// </summary>
        public ValdetorDbService()
        {
        }

        public ValdetorDbService(ValdetorDatabase database)
        {
            Database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <summary>
        /// Initializes the database connection with a specific user ID
        /// </summary>
        public void Init(Guid userId, string connectionString = null)
        {
            // Each Init call replaces the current database instance; nothing here disposes the
            // previous one.
            Database = new ValdetorDatabase(userId, connectionString);
        }

        /// <summary>
        /// Initializes the database with full administrative permissions
        /// </summary>
        public void InitFullPermissions(string connectionString = null)
        {
            Database = new ValdetorDatabase(connectionString);
        }
    }
}
