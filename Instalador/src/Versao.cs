/// <summary>Versão do programa.</summary>
static class Versao
{
    /// <summary>
    /// Shown in the window title and subtitle and written as DisplayVersion in the uninstall entry.
    /// </summary>
    public const string Texto = "3.9.0";
    public const string Publicador = "PLC Master";
}
