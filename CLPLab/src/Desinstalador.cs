using System;
using System.Diagnostics;
using System.Globalization;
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
        string progressoFicou = null; // pasta do progresso que não pôde ser apagada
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
            catch (IOException) { progressoFicou = progresso; }
        }

        // Doubling % stops cmd from expanding folder names as variables. The trailing backslash is
        // trimmed so that "\app" is not joined with two separators.
        string pastaPrograma = dir.TrimEnd('\\').Replace("%", "%%");
        string temp = Path.GetTempPath();
        // A GUID in the name keeps two uninstalls from sharing a script.
        string script = Path.Combine(temp, "clplab-desinstalar-" + Guid.NewGuid().ToString("N") + ".cmd");
        string[] linhas = new[] {
            "@echo off",
            "ping -n 3 127.0.0.1 >nul",
            "rmdir /s /q \"" + pastaPrograma + "\\app\"",
            "del /f /q \"" + pastaPrograma + "\\CLP Lab.exe\" \"" + pastaPrograma + "\\clplab.ico\" \"" + pastaPrograma + "\\LEIA-ME.md\" \"" + pastaPrograma + "\\LEIA-ME.txt\" \"" + pastaPrograma + "\\LICENCA.txt\"",
            "rmdir \"" + pastaPrograma + "\"",
            "del /f /q \"%~f0\"",
        };
        // cmd reads the file in the OEM code page (850 in Brazil), so writing it in that one makes
        // accented path characters come out right.
        File.WriteAllLines(script, linhas, Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage));
        var info = new ProcessStartInfo("cmd.exe", "/c \"\"" + script + "\"\"");
        info.CreateNoWindow = true;
        info.UseShellExecute = false;
        info.WindowStyle = ProcessWindowStyle.Hidden;

        // A mensagem vem antes do script: enquanto ela está aberta, o executável segue em uso.
        if (!silencioso)
            MessageBox.Show("O " + Nome + " foi removido." + (progressoFicou == null ? "" :
                "\n\nO seu progresso não pôde ser apagado (feche o " + Nome + " e apague a pasta):\n" + progressoFicou), Nome,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        Process.Start(info);
        return 0;
    }
}
