/// <summary>
/// Holds the version text and publisher name as compile-time constants.
/// </summary>
internal static class Versao
{
    public const string Texto = "3.9.0";
    public const string Publicador = "PLC Master";
}
