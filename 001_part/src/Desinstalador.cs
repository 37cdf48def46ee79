using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

/*
 * Desinstalador do PLC Master.
 *
 * Não dá para apagar o próprio executável enquanto ele está rodando, então
 * é gravado um script .cmd temporário, executado sem janela, que espera
 * alguns segundos e só então apaga os arquivos do programa.
 *
 * A pergunta sobre o progresso fica aqui — logo depois da confirmação.
 * Lá no fim, o aluno já não pode escolher nada.
 */
internal static class Desinstalador
{
    const string Nome = "PLC Master";
    const string Pasta = "CLP Lab"; // {localappdata}, onde fica o progresso do aluno
    const string ChaveDesinstalar =
        @"Software\Microsoft\Windows\CurrentVersion\Uninstall\CLPLab";

    public static int Executar(string dir, bool silencioso)
    {
        if (!silencioso)
        {
            var resp = MessageBox.Show(
                "Remover o " + Nome + " deste computador?",
                Nome, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // Any answer but Yes cancels before anything is touched and returns 1.
            if (resp != DialogResult.Yes) return 1;
        }

        bool removerProgresso = false;
        if (!silencioso)
        {
            var resp = MessageBox.Show(
                "Apagar também o seu progresso (exercícios concluídos e programas salvos)?" +
                "\n\nEscolha \"Não\" para manter, caso vá reinstalar.",
                Nome, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2);
            removerProgresso = (resp == DialogResult.Yes);
        }

        // Atalhos primeiro, com o aplicativo ainda lá: depois que os arquivos
        // somem, o Windows só pode avisar que falta alguma coisa.
        foreach (string pasta in new[] {
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.Programs) })
        {
            // Shortcuts may carry either name, so both are tried.
            foreach (string nome in new[] { Nome, Pasta })
            {
                string atalho = Path.Combine(pasta, nome + ".lnk");
                try { if (File.Exists(atalho)) File.Delete(atalho); }
                catch (IOException) { }
            }
        }

        // Tira o aplicativo da lista de programas instalados do Windows.
        try { Registry.CurrentUser.DeleteSubKeyTree(ChaveDesinstalar, false); }
        catch (UnauthorizedAccessException) { }

        if (removerProgresso)
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string progresso = Path.Combine(local, Pasta);
            // This also deletes the browser profile, which lives in the same folder.
            try { if (Directory.Exists(progresso)) Directory.Delete(progresso, true); }
            catch (IOException) { }
        }

        // Doubling % stops cmd from expanding folder names as variables. The trailing backslash is
        // trimmed so that "\app" is not joined with two separators.
        string pastaPrograma = dir.TrimEnd('\\').Replace("%", "%%");
        string temp = Path.GetTempPath();
        // A GUID in the name keeps two uninstalls from sharing a script.
        string cmd = Path.Combine(temp, "clplab-desinstalar-" + Guid.NewGuid().ToString("N") + ".cmd");
        string[] linhas = new[] {
            "@echo off",
            "ping -n 3 127.0.0.1 >nul",
            "rmdir /s /q \"" + pastaPrograma + "\\app\"",
            "del /f /q \"" + pastaPrograma + "\\CLP Lab.exe\" \"" + pastaPrograma + "\\clplab.ico\" \"" + pastaPrograma + "\\LEIA-ME.md\" \"" + pastaPrograma + "\\LEIA-ME.txt\" \"" + pastaPrograma + "\\LICENCA.txt\"",
            "rmdir \"" + pastaPrograma + "\"",
            "del /f /q \"%~f0\"",
        };
        // The ANSI code page matches how cmd reads the file, so accented path characters come out
        // right.
        File.WriteAllLines(cmd, linhas, Encoding.Default);
        var info = new ProcessStartInfo("cmd.exe", "/c \"\"" + cmd + "\"\"");
        info.CreateNoWindow = true;
        info.UseShellExecute = false;
        info.WindowStyle = ProcessWindowStyle.Hidden;
        Process.Start(info);

        if (!silencioso)
            MessageBox.Show("O " + Nome + " foi removido.", Nome,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        return 0;
    }
}
