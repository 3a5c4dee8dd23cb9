// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and the key classes its tool
// generates: a receipt is valid only if this store stand-in issued it for a paid purchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt { }
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public class CrossPlatformValidator
    {
        class Receipt : IPurchaseReceipt { }
        static readonly HashSet<string> issued = new HashSet<string>();
        internal static void Issue(string receipt) => issued.Add(receipt);

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (unityIAPReceipt != null && issued.Contains(unityIAPReceipt)) return new IPurchaseReceipt[] { new Receipt() };
            throw new IAPSecurityException("The receipt was not issued by this store.");
        }
    }

    public static class GooglePlayTangle
    {
        public static byte[] Data() => new byte[0];
    }
    public static class AppleTangle
    {
        public static byte[] Data() => new byte[0];
    }
}
