// Stands in for ThinkGeo.MapSuite.Android.SqliteBitmapTileCache (ThinkGeo MapSuite for Android): a tile cache kept in
// one SQLite file (Microsoft.Data.Sqlite), table Tiles. Nothing is ever fetched, so no tile is written here.
using System.IO;
using Microsoft.Data.Sqlite;
using ThinkGeo.MapSuite.Layers;

namespace ThinkGeo.MapSuite.Android
{
    public partial class SqliteBitmapTileCache : TileCache
    {
        public SqliteBitmapTileCache(string databasePathFilename, string cacheId) : base(cacheId)
        {
            DatabasePathFilename = databasePathFilename;
        }

        public string DatabasePathFilename { get; set; }

        private SqliteConnection Connect()
        {
            var dir = Path.GetDirectoryName(DatabasePathFilename);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabasePathFilename, Pooling = false }.ToString());
            c.Open();
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS Tiles (CacheId TEXT, Zoom INTEGER, Row INTEGER, Col INTEGER, Image BLOB, PRIMARY KEY (CacheId, Zoom, Row, Col))";
                cmd.ExecuteNonQuery();
            }
            return c;
        }

        /// <summary>Removes this cache's tiles (the file is left in place; nothing is created when it does not exist).</summary>
        public override void ClearCache()
        {
            if (!File.Exists(DatabasePathFilename)) return;
            using (var c = Connect())
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM Tiles WHERE CacheId = $id";
                cmd.Parameters.AddWithValue("$id", CacheId ?? "");
                cmd.ExecuteNonQuery();
            }
        }
    }
}
