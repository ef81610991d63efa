/*
 * Holds the current representative's ID and name and the run number as static fields that any code
 * in the app can read or write.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SQLite.Net;
using Valtatia.MobileSales.Databases;
using Valtatia.MobileSales.Classes;
using Valtatia.MobileSales.InterfaceClasses;

namespace Valtatia.MobileSales
{
    internal static class AppGlobals
    {
        public static Guid GuidRepID;
        public static string StrRepName;
        public static int IntRunNo;
    }
}
