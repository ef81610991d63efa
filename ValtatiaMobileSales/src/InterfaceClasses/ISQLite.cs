/*
 * Platform hook that supplies the SQLite.Net connection to the local database.
 */
using SQLite.Net;

namespace Valtatia.MobileSales.InterfaceClasses
{
    // Interface
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
