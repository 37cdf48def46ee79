/*
 * Checks the launcher in the installed "CLP Lab.exe". With --mostrar-comando it prints the command
 * it would run and exits. Browsers are registered through App Paths with Ambiente.Navegador, and
 * tests compare only the printed text. One test runs a silent uninstall and then waits for a
 * delayed cleanup script to finish.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

public class LancadorTestes
{
    [Fact]
    public void MostrarComandoAbreOChromeRegistradoEmModoDeAplicativo()
    {
        using (var amb = new Ambiente())
        {
            string exe = amb.Instalar("/SEMATALHOS", "/SEMREGISTRO");
            // Any path can be registered as chrome.exe here, since the test only compares the
            // printed command.
            amb.Navegador("chrome.exe", Ambiente.Instalador);
            var r = amb.Rodar(exe, "--mostrar-comando");
            Assert.Equal(0, r.codigo);
            // Spaces in the install path become %20 in the file URL, so ".../CLP Lab" turns into
            // ".../CLP%20Lab".
            string url = "file://" + Path.GetDirectoryName(exe).Replace(" ", "%20") + "/app/index.html";
            // The browser profile lives under HOME/.local/share/CLP Lab/perfil, the same folder
            // uninstall keeps.
            Assert.Equal("\"" + Ambiente.Instalador + "\" --app=\"" + url + "\" --user-data-dir=\"" + amb.Home + "/.local/share/CLP Lab/perfil\""
                         + " --no-first-run --no-default-browser-check --disable-features=Translate --window-size=1500,920", r.saida);
        }
    }

    [Fact]
    public void EdgeGanhaDoChrome()
    {
        using (var amb = new Ambiente())
        {
            string exe = amb.Instalar("/SEMATALHOS", "/SEMREGISTRO");
            amb.Navegador("chrome.exe", Ambiente.Instalador);
            // Both browsers are registered. The command starting with the msedge path shows Edge
            // is preferred.
            amb.Navegador("msedge.exe", exe);
            Assert.StartsWith("\"" + exe + "\" --app=", amb.Rodar(exe, "--mostrar-comando").saida);
        }
    }

    [Fact]
    public void SemNavegadorUsaOPadraoComOIndexHtml()
    {
        using (var amb = new Ambiente())
        {
            string exe = amb.Instalar("/SEMATALHOS", "/SEMREGISTRO");
            var r = amb.Rodar(exe, "--mostrar-comando");
            Assert.Equal(0, r.codigo);
            Assert.Equal(Path.Combine(Path.GetDirectoryName(exe), "app", "index.html"), r.saida);
        }
    }

    [Fact]
    public void DesinstalarSilenciosoApagaTudoMenosOProgresso()
    {
        using (var amb = new Ambiente())
        {
            // Pasta com acento, desinstalada num sistema brasileiro (ANSI 1252, OEM 850).
            string exe = amb.Instalar("/D=" + Path.Combine(amb.Home, "Programação"));
            // This folder holds user progress and must survive uninstall.
            string progresso = Directory.CreateDirectory(Path.Combine(amb.Home, ".local", "share", "CLP Lab")).FullName;
            // A shortcut with the old name must be removed too.
            File.WriteAllText(Path.Combine(amb.Home, "CLP Lab.lnk"), "");
            string lcAll = Environment.GetEnvironmentVariable("LC_ALL");
            // LC_ALL is set on this process because Rodar copies the current environment into the
            // child.
            Environment.SetEnvironmentVariable("LC_ALL", "pt_BR.UTF-8");
            try { Assert.Equal(0, amb.Rodar(exe, "--desinstalar", "--silencioso").codigo); }
            finally { Environment.SetEnvironmentVariable("LC_ALL", lcAll); }
            foreach (string atalho in new[] { "PLC Master.lnk", "CLP Lab.lnk", "Desktop/PLC Master.lnk" })
                Assert.False(File.Exists(Path.Combine(amb.Home, atalho)), atalho);
            Assert.Null(amb.Valores("uninstall/clplab"));

            // O script de limpeza (em TMPDIR, que é o HOME) espera uns segundos antes de apagar.
            string pasta = Path.GetDirectoryName(exe);
            // Polls every 100 ms for up to 10 seconds until the install folder and every .cmd
            // script are gone.
            for (int i = 0; i < 100 && (Directory.Exists(pasta) || Directory.GetFiles(amb.Home, "*.cmd").Length > 0); i++) Thread.Sleep(100);
            Assert.False(Directory.Exists(pasta));
            Assert.Empty(Directory.GetFiles(amb.Home, "*.cmd"));
            Assert.True(Directory.Exists(progresso));
        }
    }
}
