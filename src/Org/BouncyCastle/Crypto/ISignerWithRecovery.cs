/*
 * Extends ISigner for signature schemes with message recovery, where verifying a signature can
 * recover some or all of the signed message from it. During verification,
 * UpdateWithRecoveredMessage comes first and the remaining message content follows. HasFullMessage
 * and GetRecoveredMessage then report what was recovered.
 */
namespace Org.BouncyCastle.Crypto
{
    public interface ISignerWithRecovery
        : ISigner
    {
        /**
         * Returns true if the signer has recovered the full message as
         * part of signature verification.
         *
         * @return true if full message recovered.
         */
        bool HasFullMessage();
        /**
        * Returns a reference to what message was recovered (if any).
        *
        * @return full/partial message, null if nothing.
        */
        byte[] GetRecoveredMessage();
        /**
        * Perform an update with the recovered message before adding any other data. This must
        * be the first update method called, and calling it will result in the signer assuming
        * that further calls to update will include message content past what is recoverable.
        *
        * @param signature the signature that we are in the process of verifying.
        * @throws IllegalStateException
        */
        void UpdateWithRecoveredMessage(byte[] signature);
    }

}
