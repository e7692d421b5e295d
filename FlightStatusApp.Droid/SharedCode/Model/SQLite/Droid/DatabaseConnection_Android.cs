/*
 * Opens a new SQLite connection to a database file in the personal documents folder on every call
 * to DbConnection; nothing here keeps, caches or closes it.
 */
using System;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(SharedCode.Model.SQLite.Droid.DatabaseConnection_Android))]
namespace SharedCode.Model.SQLite.Droid
{
    public class DatabaseConnection_Android : IDatabaseConnection
    {
        public SQLiteConnection DbConnection()
        {
            var dbName = "MFFlights.db3";
            var path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), dbName);
            // The true argument makes sqlite-net store DateTime values as ticks, so every
            // connection to this file must use the same setting.
            return new SQLiteConnection(path, true);
        }
    }
}
