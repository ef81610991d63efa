/*
 * SHA-1 hashing and ASCII encoding hooks that clsSecurity uses to build keys.
 */
namespace Valtatia.MobileSales.InterfaceClasses
{
    public interface ISecurity
    {
        byte[] ComputeSHA1(byte[] dataIn);
        byte[] GetAsciiBytes(string dataIn);
    }
}
