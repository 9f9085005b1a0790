/// <summary>
/// Carries version strings for Fody and Costura as internal constants.
/// </summary>
internal class ProcessedByFody
{
	internal const string FodyVersion = "5.0.0.0";
	internal const string Costura = "4.0.0.0";
}
