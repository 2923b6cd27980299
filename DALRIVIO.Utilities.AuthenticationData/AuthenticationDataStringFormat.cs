namespace DALRIVIO.Utilities.AuthenticationData
{
    /// <summary>
    /// The declared order matters: HasValidFormat counts only the values after Invalid as valid.
    /// </summary>
    public enum AuthenticationDataStringFormat
    {
        PreRefactor,
        InvalidSevenPartWrongLength,
        Invalid,
        FivePart,
        SixPart,
        SevenPartWithMagicPrefix
    }
}
