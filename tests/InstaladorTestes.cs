using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

public class InstaladorTestes
{
    [Fact]
    public void SilenciosoInstalaOsArquivosNaPastaCLPLab()
    {
        using (var amb = new Ambiente())
        {
            // Both flags are given, so the last two asserts can check that no uninstall key and no
            // shortcut were created.
            string exe = amb.Instalar("/SEMATALHOS", "/SEMREGISTRO");
            // The installer adds a "CLP Lab" folder under the /D path; here that is HOME/prog/CLP
            // Lab.
            string pasta = Path.Combine(amb.Home, "prog", "CLP Lab");
            Assert.Equal(Path.Combine(pasta, "CLP Lab.exe"), exe);
            Assert.True(File.Exists(exe));
            Assert.True(File.Exists(Path.Combine(pasta, "app", "index.html")));
            Assert.True(File.Exists(Path.Combine(pasta, "LICENCA.txt")));
            Assert.Null(amb.Valores("uninstall/clplab"));
            Assert.False(File.Exists(Path.Combine(amb.Home, "PLC Master.lnk")));
        }
    }

    [Fact]
    public void PastaQueJaSeChamaCLPLabEhUsadaComoEsta()
    {
        using (var amb = new Ambiente())
        {
            string destino = Path.Combine(amb.Home, "CLP Lab");
            // This destination already ends in "CLP Lab", so the expected exe sits directly inside
            // it, with no nested CLP Lab/CLP Lab.
            var r = amb.Rodar(Ambiente.Instalador, "/S", "/D=" + destino, "/SEMATALHOS", "/SEMREGISTRO");
            Assert.Equal(0, r.codigo);
            Assert.Equal(Path.Combine(destino, "CLP Lab.exe"), r.saida);

            // A raiz também recebe a pasta "CLP Lab" (precisa de root, como o CI).
            try { Assert.Equal("/CLP Lab/CLP Lab.exe", amb.Rodar(Ambiente.Instalador, "/S", "/D=/", "/SEMATALHOS", "/SEMREGISTRO").saida); }
            finally { if (Directory.Exists("/CLP Lab")) Directory.Delete("/CLP Lab", true); }
        }
    }

    [Fact]
    public void PastaImpossivelFalhaComCodigo1()
    {
        using (var amb = new Ambiente())
        {
            File.WriteAllText(Path.Combine(amb.Home, "arquivo"), "");
            // The target is below a plain file, so the folder cannot be created. The expected
            // result is exit code 1 and a stderr message with this prefix.
            var r = amb.Rodar(Ambiente.Instalador, "/S", "/D=" + Path.Combine(amb.Home, "arquivo", "x"), "/SEMATALHOS", "/SEMREGISTRO");
            Assert.Equal(1, r.codigo);
            Assert.StartsWith("Falha na instalação: ", r.erro);
        }
    }

    [Fact]
    public void SilenciosoCriaAtalhosERegistraODesinstalador()
    {
        using (var amb = new Ambiente())
        {
            string exe = amb.Instalar();
            // With no flags, one shortcut goes in HOME and one in HOME/Desktop, and each must
            // point at the installed exe.
            foreach (string atalho in new[] { Path.Combine(amb.Home, "PLC Master.lnk"), Path.Combine(amb.Home, "Desktop", "PLC Master.lnk") })
                Assert.Contains("TargetPath=" + exe, File.ReadAllLines(atalho));

            // Valores returns null when the key is missing, so this line also fails if
            // registration did not happen. Values are keyed by their name attribute.
            var valores = amb.Valores("uninstall/clplab").Elements().ToDictionary(v => (string)v.Attribute("name"), v => v.Value);
            Assert.Equal("PLC Master", valores["DisplayName"]);
            Assert.Equal("3.9.0", valores["DisplayVersion"]);
            Assert.Equal(Path.GetDirectoryName(exe), valores["InstallLocation"]);
            // The exe path is quoted because the install folder contains a space.
            Assert.Equal("\"" + exe + "\" --desinstalar", valores["UninstallString"]);
            Assert.Equal("\"" + exe + "\" --desinstalar --silencioso", valores["QuietUninstallString"]);
        }
    }

    [Fact]
    public void ReinstalarRecriaAppEApagaAtalhoAntigo()
    {
        using (var amb = new Ambiente())
        {
            // A stray file is planted in app and a desktop shortcut with the old name is added.
            // The second install must remove the stray file, which shows app is recreated rather
            // than merged, and must delete the old shortcut.
            string exe = amb.Instalar();
            string velho = Path.Combine(Path.GetDirectoryName(exe), "app", "velho.js");
            File.WriteAllText(velho, "");
            File.WriteAllText(Path.Combine(amb.Home, "Desktop", "CLP Lab.lnk"), "");
            amb.Instalar();
            Assert.False(File.Exists(velho));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(exe), "app", "index.html")));
            Assert.False(File.Exists(Path.Combine(amb.Home, "Desktop", "CLP Lab.lnk")));
        }
    }

    [Fact]
    public void CapturaSalvaUmPngDoTamanhoDaJanela()
    {
        using (var amb = new Ambiente())
        {
            string png = Path.Combine(amb.Home, "janela.png");
            // /CAPTURA= saves the window as a PNG, and the picture must match the size of a
            // JanelaInstalador built with the same destination.
            Assert.Equal(0, amb.Rodar(Ambiente.Instalador, "/CAPTURA=" + png).codigo);
            using (Form janela = NovaJanela(amb.Home))
            using (Bitmap foto = new Bitmap(png))
                Assert.Equal(janela.Size, foto.Size);
        }
    }

    [Fact]
    public void AssistenteInstalaQuandoOsTermosSaoAceitos()
    {
        using (var amb = new Ambiente())
        using (Form janela = NovaJanela(Path.Combine(amb.Home, "prog")))
        {
            string pastaAntes = Directory.GetCurrentDirectory();
            // The working directory is set to Home, as Rodar does for child processes, because the
            // shortcut is expected at Home/PLC Master.lnk.
            Directory.SetCurrentDirectory(amb.Home);
            // O HOME deste processo não muda mais; o registro do Mono guarda o caminho dele aqui.
            typeof(Microsoft.Win32.Registry).Assembly.GetType("Microsoft.Win32.KeyHandler")
                .GetField("user_store", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(amb.Home, ".mono", "registry"));
            try
            {
                janela.Show();
                Button instalar = janela.Controls.OfType<Button>().Single(b => b.Text == "Instalar");
                // Instalar stays disabled until the terms box is checked.
                Assert.False(instalar.Enabled);
                // Turning off the desktop shortcut means only the HOME shortcut is expected
                // afterwards.
                janela.Controls.OfType<CheckBox>().Single(c => c.Text == "Criar atalho na área de trabalho").Checked = false;
                janela.Controls.OfType<CheckBox>().Single(c => c.Text.StartsWith("Li e aceito")).Checked = true;
                instalar.PerformClick();
                // After a successful install the same button reads "Concluir".
                Assert.Equal("Concluir", instalar.Text);
                Assert.True(File.Exists(Path.Combine(amb.Home, "prog", "CLP Lab", "app", "index.html")));
                Assert.True(File.Exists(Path.Combine(amb.Home, "PLC Master.lnk")));
                Assert.NotNull(amb.Valores("uninstall/clplab"));
            }
            finally
            {
                // The working directory is shared by the whole test process, so it is restored
                // even when an assert fails.
                Directory.SetCurrentDirectory(pastaAntes);
            }
        }
    }

    static Form NovaJanela(string destino)
    {
        // Loads Instalador.exe as an assembly and builds JanelaInstalador with the destination
        // folder string as its only constructor argument.
        Type tipo = Assembly.LoadFrom(Ambiente.Instalador).GetType("JanelaInstalador");
        return (Form)Activator.CreateInstance(tipo, destino);
    }
}
