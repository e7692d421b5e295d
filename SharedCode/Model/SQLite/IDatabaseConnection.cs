/*
 * Contract that hands out a SQLiteConnection from the sqlite-net library.
 */
using SQLite;

namespace SharedCode.Model.SQLite
{
    public interface IDatabaseConnection
    {
        SQLiteConnection DbConnection();
    }
}
