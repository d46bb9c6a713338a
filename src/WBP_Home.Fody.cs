/// <summary>
/// Holds two version strings as internal constants and nothing else.
/// </summary>
class WBP_Home_ProcessedByFody
{
    internal const string FodyVersion = "6.2.6.0";
    internal const string Costura = "4.1.0.0";
}
