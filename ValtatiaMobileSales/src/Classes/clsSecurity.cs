using System;
using Xamarin.Forms;
using Valtatia.MobileSales;
using Valtatia.MobileSales.InterfaceClasses;

namespace Valtatia.MobileSales.Classes
{
public class clsSecurity
{
    const int TEMPORAL_KEY_WINDOW = 30;
    const int TEMPORAL_LOOK_AROUND = 3;

    // Shared salt (must match the one used by the server)
    static byte[] m_abytSalt = new byte[64];


    System.DateTime m_dtServerTimeUtc;
    System.DateTime m_dtSampleTimeUtc;
    string m_strKeyCleartext;

    public clsSecurity(string strCleartext, System.DateTime dtServerTimeUtc)
    {
        m_dtServerTimeUtc = dtServerTimeUtc;
        m_dtSampleTimeUtc = System.DateTime.UtcNow;
        m_strKeyCleartext = strCleartext;
    }

    public string GetKey()
    {
        System.DateTime dtClient;
        dtClient = new DateTime();

        byte[] abytBlob = null;
        byte[] abytKey = null;

        //Note:
        //  The client clock might be slightly ahead or behind the server clock,
        //  and even if both clocks are touching the most accurate time our devices
        //  and computers can access (via the internet), a few seconds worth of
        //  network latency is likely to be introduced on the link between client
        //  and server as the system is designed  to communicate on a best effort basis.
        //
        //  This issue is easily handled by sampling the difference between client and
        //  server clocks prior to computing the login key and preserving that
        //  difference throughout the session.

        // Calculate client time reflecting server reference
        dtClient = m_dtServerTimeUtc + (DateTime.UtcNow - m_dtSampleTimeUtc);

        // Build authentication blob
        abytBlob = ConcatByteArrays(Xamarin.Forms.DependencyService.Get<ISecurity>().GetAsciiBytes(m_strKeyCleartext), m_abytSalt, GetTemporalKey(dtClient, 0));

        // Build result
        abytKey = Xamarin.Forms.DependencyService.Get<ISecurity>().ComputeSHA1(abytBlob);
        return System.BitConverter.ToString(abytKey, 0, abytKey.Length).Replace("-", "").ToLower();
    }

    /// <summary>
    /// Returns <b>True</b> if a key transmitted by the client matches the expected one and
    /// <b>False</b> otherwise.  This method hashes the cleartext together with the shared salt
    /// and a time key derived from the current UTC time, and compares the result with the key
    /// sent by the client.  To allow for clock skew and network latency, time keys up to
    /// TEMPORAL_LOOK_AROUND intervals before and after the current one are also tried, each
    /// interval being TEMPORAL_KEY_WINDOW seconds long.
    /// </summary>
    /// <param name="strCleartext"> The clear text password used to compute the SHA key along with the shared salt.</param>
    /// <param name="strKey"> The key sent by the client.</param>
    public static bool ValidateKey(string strCleartext, string strKey)
    {
        byte[] abytKeyCleartext = null;
        byte[] abytBlob = null;
        byte[] abytKeySHA1 = null;

        string strKeySHA1 = null;

        int intTemporalKeyOffset = 0;
        System.DateTime dtTimestamp;
        dtTimestamp = new DateTime();

        // Get current server time
        dtTimestamp = System.DateTime.UtcNow;

        // Cleartext
        abytKeyCleartext = Xamarin.Forms.DependencyService.Get<ISecurity>().GetAsciiBytes(strCleartext);

        // Blob
        abytBlob = ConcatByteArrays(abytKeyCleartext, m_abytSalt);

        // Correct for remote client / network latency / link contention
        for (intTemporalKeyOffset = 0; intTemporalKeyOffset <= TEMPORAL_LOOK_AROUND; intTemporalKeyOffset++)
        {
            // Hash positive vector
            abytKeySHA1 = Xamarin.Forms.DependencyService.Get<ISecurity>().ComputeSHA1(ConcatByteArrays(abytBlob, GetTemporalKey(dtTimestamp, intTemporalKeyOffset)));

            // String result
            strKeySHA1 = System.BitConverter.ToString(abytKeySHA1, 0, abytKeySHA1.Length).Replace("-", "");
            if (strKey.ToLower() == strKeySHA1.ToLower())
            {
                // Client and server keys match
                return true;
            }

            // Hash negative vector
            abytKeySHA1 = Xamarin.Forms.DependencyService.Get<ISecurity>().ComputeSHA1(ConcatByteArrays(abytBlob, GetTemporalKey(dtTimestamp, -intTemporalKeyOffset)));

            // String result
            strKeySHA1 = System.BitConverter.ToString(abytKeySHA1, 0, abytKeySHA1.Length).Replace("-", "");
            if (strKey.ToLower() == strKeySHA1.ToLower())
            {
                // Client and server keys match
                return true;
            }
        }

        // No key found in valid network latency scenarios
        return false;
    }

    private static byte[] GetTemporalKey(System.DateTime dtTimestamp, int intLookAroundOffset)
    {
        //A key derives from the current time stamp on intervals of n seconds
        //where n = TEMPORAL_KEY_WINDOW.

        //The tick count is divided by the number of ticks in one window and
        //rounded to the nearest integer, giving the index of the window.

        //The reason to use a fixed window is that (as a consequence) we can
        //quietly look around in the past or future (intLookAroundOffset = -1
        //or 1 or beyond) to account for client / server time synchronization
        //or network latency issues (not to mention human factors).

        long lngWindowIndex = 0;

        //round ticks to nearest window
        lngWindowIndex = System.Convert.ToInt64(Math.Round(System.Convert.ToDouble(dtTimestamp.Ticks) / (System.Convert.ToDouble(TimeSpan.TicksPerSecond * TEMPORAL_KEY_WINDOW))));

        //compute view port
        lngWindowIndex = lngWindowIndex + intLookAroundOffset;

        //return byte array
        return System.BitConverter.GetBytes(lngWindowIndex);
    }
    private static byte[] ConcatByteArrays(params byte[][] abytArrays)
    {
        int intTotalLength = 0;
        byte[] abytResult = null;
        int intByteArray = 0;

        int intOffset = 0;

        //Compute total length
        for (intByteArray = 0; intByteArray <= abytArrays.Length - 1; intByteArray++)
        {
            intTotalLength = intTotalLength + abytArrays[intByteArray].Length;
        }

        //Allocate
        abytResult = new byte[intTotalLength];

        //Copy byte arrays to result
        for (intByteArray = 0; intByteArray <= abytArrays.Length - 1; intByteArray++)
        {
            System.Array.Copy(abytArrays[intByteArray], 0, abytResult, intOffset, abytArrays[intByteArray].Length);
            intOffset = intOffset + abytArrays[intByteArray].Length;
        }

        return abytResult;
    }
}
}
