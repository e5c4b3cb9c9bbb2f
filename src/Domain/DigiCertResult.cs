namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

// An action's success-or-failure outcome, without raising: Failure is null on
// success and set otherwise.
public sealed record DigiCertResult(DigiCertFailure? Failure)
{
    /// <summary>
    /// The cast selects the primary constructor, because a bare null would be ambiguous with the
    /// record's copy constructor.
    /// </summary>
    public static DigiCertResult Accept() => new((DigiCertFailure?)null);

    public static DigiCertResult Fail(DigiCertFailure failure) => new(failure);
}

// Success-or-failure carrying the obtained value. Accept sets Value, Fail
// sets Failure.
public sealed record DigiCertResult<T>(T? Value, DigiCertFailure? Failure) where T : class
{
    public static DigiCertResult<T> Accept(T value) => new(value, null);

    /// <summary>
    /// Value stays null on failure, so callers test Failure to tell the cases apart.
    /// </summary>
    public static DigiCertResult<T> Fail(DigiCertFailure failure) => new(null, failure);
}
