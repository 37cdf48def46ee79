using System;
using System.Windows.Forms;

/// <summary>
/// Entry point of the installer: parses switches, then either installs silently or opens the wizard
/// window.
/// </summary>
internal static class Programa
{
    public const string Nome = "PLC Master";
    public const string Pasta = "CLP Lab";
    public const string ChaveDesinstalar = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\CLPLab";

    /// <param name="args">
    /// /S — instala em silêncio, sem janela (para o empacotador/GUI do instalador)
    /// /D=CAMINHO — pasta de instalação desejada
    /// /SEMATALHOS — não cria atalhos
    /// /SEMREGISTRO — não registra o desinstalador em "Programas e Recursos"
    /// /CAPTURA=arquivo.png — abre a janela, salva uma imagem dela e fecha
    /// </param>
    [STAThread]
    static int Main(string[] args)
    {
        // Default target sits under the user's LocalApplicationData, so no administrator rights
        // are needed; /D= overrides it.
        string destino = PastaPadrao();
        bool silencioso = false, atalhos = true, registro = true;
        string captura = null;
        // Unknown switches are ignored, and a repeated switch keeps its last value.
        foreach (string a in args)
        {
            if (a.Equals("/S", StringComparison.OrdinalIgnoreCase)) silencioso = true;
            else if (a.StartsWith("/D=", StringComparison.OrdinalIgnoreCase)) destino = a.Substring(3).Trim('"');
            else if (a.Equals("/SEMATALHOS", StringComparison.OrdinalIgnoreCase)) atalhos = false;
            else if (a.Equals("/SEMREGISTRO", StringComparison.OrdinalIgnoreCase)) registro = false;
            else if (a.StartsWith("/CAPTURA=", StringComparison.OrdinalIgnoreCase)) captura = a.Substring(9).Trim('"');
        }

        if (silencioso)
        {
            // In silent mode /SEMATALHOS turns off both the Start menu and desktop shortcuts,
            // since the same flag is passed twice; exit code 1 signals failure.
            try { Console.WriteLine(Instalacao.Executar(destino, atalhos, atalhos, registro, null)); return 0; }
            catch (Exception erro) { Console.Error.WriteLine("Falha na instalação: " + erro.Message); return 1; }
        }

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        JanelaInstalador janela = new JanelaInstalador(destino);
        // Screenshot mode renders the window to a file and returns without entering the message
        // loop.
        if (captura != null) { janela.Capturar(captura); return 0; }
        Application.Run(janela);
        return 0;
    }

    /// <summary>Pasta padrão: dentro do AppData do usuário — instala sem precisar de administrador.</summary>
    public static string PastaPadrao()
    {
        return System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs", Pasta);
    }
}
