// Stand-in for the maker's licensing library (not available): the statuses a licence check can give.
namespace Velvelio.Licencing
{
    /// <summary>
    /// Result of a licence check; its number is shown to users as an error code.
    /// </summary>
    public enum VelvelioLicenceStatus
    {
        Ok,
        Missing,
        InvalidFileOrMissing,
        Expired,
        NotYetValid,
        InvalidFormat,
        InvalidSignature,
        DecryptionFailed,
        DeviceMismatch,
        InternalError,
        NotInitialized,
    }
}
