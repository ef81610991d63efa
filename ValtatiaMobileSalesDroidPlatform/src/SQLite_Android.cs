/*
 * Supplies the Android SQLite connection for shared code that resolves ISQLite through the
 * Xamarin.Forms dependency attribute.
 */
using System;
using System.IO;
using SQLite.Net;
using SQLite.Net.Platform.XamarinAndroid;


[assembly: Xamarin.Forms.Dependency(typeof(Valtatia.MobileSales.Droid.PlatformImplementations.SQLite_Android))]
namespace Valtatia.MobileSales.Droid.PlatformImplementations
{
	class SQLite_Android : Valtatia.MobileSales.InterfaceClasses.ISQLite
	{
		public SQLiteConnection GetConnection()
		{
			// Each call opens a new connection to MobileSales.db3 in the personal documents
			// folder, which the caller then owns.
			string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "MobileSales.db3");
			var connection = new SQLite.Net.SQLiteConnection(new SQLitePlatformAndroid(), path);

			return(connection);
		}
	}
}
