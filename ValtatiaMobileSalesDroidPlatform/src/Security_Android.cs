/*
 * Provides Android versions of the shared ISecurity helpers: a SHA-1 digest of a byte array and an
 * ASCII encoding of a string.
 */
using System.Text;
using System.Security.Cryptography;

[assembly: Xamarin.Forms.Dependency(typeof(Valtatia.MobileSales.Droid.PlatformImplementations.Security_Android))]
namespace Valtatia.MobileSales.Droid.PlatformImplementations
{
	class Security_Android : Valtatia.MobileSales.InterfaceClasses.ISecurity
	{
		public byte[] ComputeSHA1(byte[] dataIn)
		{
		    using (SHA1 sha1 = SHA1.Create())
		    {
		        return (sha1.ComputeHash(dataIn));
		    }
		}
		public byte[] GetAsciiBytes(string dataIn)
		{
			// Characters outside ASCII become '?' under Encoding.ASCII.
			return(Encoding.ASCII.GetBytes(dataIn));
		}
	}
}
