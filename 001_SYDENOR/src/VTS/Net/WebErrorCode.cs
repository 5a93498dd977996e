namespace SYDENOR.VTS.Net
{
    /// <summary>
    /// Error codes that the Perform server returns in the "code" of a reply, for the cases a page
    /// tells apart itself rather than through VTSWebRequest's error keys.
    /// ScanQrCode_* answer an invitation to a session (scanned QR code or invite link).
    /// The code names these cases but gives no number for them: 4040-4043 are an assumption that
    /// carries on the server's groups of ten (4030-4035 licence), and the stand-in server sends
    /// the same numbers.
    /// </summary>
    public enum WebErrorCode
    {
        ScanQrCode_OrganizationNotFound = 4040,
        ScanQrCode_LimitedAccess = 4041,
        ScanQrCode_ExpiratedSession = 4042,
        ScanQrCode_IpForbidden = 4043
    }
}
