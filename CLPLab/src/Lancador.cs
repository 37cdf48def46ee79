using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

/*
 * PLC Master - lançador do Windows.
 *
 * Abre o aplicativo (app\index.html) no Edge ou no Chrome em modo de
 * aplicativo, com um perfil próprio; sem eles, no navegador padrão.
 */
internal static class Lancador
{
    const string Nome = "PLC Master";
    const string Pasta = "CLP Lab"; // {localappdata}, onde fica o progresso do aluno

    [STAThread]
    static int Main(string[] args)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;

        // Only the first argument selects the mode; "--silencioso" counts only in second position,
        // after "--desinstalar".
        if (args.Length > 0 && args[0] == "--desinstalar")
            return Desinstalador.Executar(dir, args.Length > 1 && args[1] == "--silencioso");

        string entrada = Path.Combine(dir, "app", "index.html");
        // Without index.html there is nothing to open, so exit code 1 marks a broken install.
        if (!File.Exists(entrada))
        {
            System.Windows.Forms.MessageBox.Show(
                "Os arquivos do PLC Master não foram encontrados em:\n" + entrada +
                "\n\nInstale o programa novamente.",
                Nome, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            return 1;
        }

        string url = new Uri(entrada).AbsoluteUri;
        // A separate profile under the same folder as the progress keeps the course's storage
        // apart from the student's normal browser and lets the uninstaller delete it.
        string perfil = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Pasta, "perfil");
        string navegador = Navegador();
        // "--mostrar-comando" prints what would run and starts nothing, so the chosen browser can
        // be checked.
        bool testar = args.Length > 0 && args[0] == "--mostrar-comando";

        if (navegador == null)
        {
            // Nem Edge nem Chrome: o navegador padrão serve, embora sem o
            // visual de programa (barra de endereço, abas).
            if (testar) { Console.WriteLine(entrada); return 0; }
            // Shell execution of the .html file hands it to whatever browser the file association
            // names.
            Process.Start(entrada);
            return 0;
        }

        // Each value is quoted because the URI or the profile path may hold spaces.
        string flags = "--app=\"" + url + "\""
                     + " --user-data-dir=\"" + perfil + "\""
                     + " --no-first-run"
                     + " --no-default-browser-check"
                     + " --disable-features=Translate"
                     + " --window-size=1500,920";

        if (testar) { Console.WriteLine("\"" + navegador + "\" " + flags); return 0; }

        var info = new ProcessStartInfo(navegador, flags);
        // Shell execution is not needed here: navegador is already a full path to an .exe.
        info.UseShellExecute = false;
        Process.Start(info);
        return 0;
    }

    /// <summary>
    /// Returns a full path to Edge or Chrome, or null if neither exists. Edge wins over Chrome, and
    /// per-user registration wins over machine-wide.
    /// </summary>
    static string Navegador()
    {
        // O Windows registra o caminho dos executáveis em "App Paths" — caminho certo,
        // mesmo quando ele não está em Arquivos de Programas.
        foreach (string exe in new[] { "msedge.exe", "chrome.exe" })
        {
            foreach (RegistryKey raiz in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey chave = raiz.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exe))
                {
                    if (chave == null) continue;
                    string caminho = chave.GetValue("") as string;
                    if (string.IsNullOrEmpty(caminho)) continue;
                    // App Paths values are sometimes stored inside quotes, and File.Exists would
                    // fail on them.
                    caminho = caminho.Trim('"');
                    if (File.Exists(caminho)) return caminho;
                }
            }
        }

        // Plano B: caminhos habituais, para máquinas onde o registro falta.
        string pastaX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        string pasta = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        foreach (string tentativa in new[]
        {
            Path.Combine(pastaX86, @"Microsoft\Edge\Application\msedge.exe"),
            Path.Combine(pasta,    @"Microsoft\Edge\Application\msedge.exe"),
            Path.Combine(pasta,    @"Google\Chrome\Application\chrome.exe"),
            Path.Combine(pastaX86, @"Google\Chrome\Application\chrome.exe"),
            Path.Combine(local,    @"Google\Chrome\Application\chrome.exe"),
        })
        {
            if (File.Exists(tentativa)) return tentativa;
        }
        // Null makes Main fall back to the default browser.
        return null;
    }
}
