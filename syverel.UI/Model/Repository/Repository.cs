using System;
using System.IO;
using SQLite;

namespace syverel.UI.Model.Repository
{
    /// <summary>
    /// The app's SQLite database: one file under LocalApplicationData holding the settings as
    /// key/value pairs.
    /// </summary>
    public static class Repository
    {
        class Setting
        {
            [PrimaryKey]
            public string Key { get; set; }
            public string Value { get; set; }
        }

        static SQLiteConnection db;

        static string DatabasePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "syverel.db3");

        /// <summary>
        /// Opens the database and creates its tables; with reset, drops them first, so that
        /// nothing of the earlier user stays.
        /// </summary>
        public static void InitializeDatabase(bool reset)
        {
            db?.Close();
            db = new SQLiteConnection(DatabasePath);
            if (reset)
                db.DropTable<Setting>();
            db.CreateTable<Setting>();
        }

        public static string GetSetting(string key)
        {
            return db.Find<Setting>(key)?.Value;
        }

        public static void SetSetting(string key, string value)
        {
            if (value == null)
                db.Delete<Setting>(key);
            else
                db.InsertOrReplace(new Setting { Key = key, Value = value });
        }

        public static void ClearSettings()
        {
            db.DeleteAll<Setting>();
        }
    }
}
