/*
 * Installs the program from a zip package embedded in the executable into a per-user folder, then
 * optionally creates shortcuts and writes an uninstall entry to the registry. Executar is the
 * single entry point and runs the steps in order: normalize the path, clear the old app subfolder,
 * extract with a containment check, create shortcuts, remove stale ones, and register. Progress
 * goes through Relatar as a percentage and a message, in the bands 3–85 for copying, 88 for
 * shortcuts, 95 for registration and 100 at the end. Failures propagate as exceptions to the
 * caller, and files that were already extracted are left in place.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

/// <summary>Copia o programa para a pasta de instalação, cria os atalhos e registra o desinstalador.</summary>
static class Instalacao
{
    public static string Executar(string destino, bool menuIniciar, bool areaDeTrabalho, bool registro, Action<int, string> progresso)
    {
        // Aceita a pasta pai ("C:\Programas" -> "C:\Programas\CLP Lab"); se o usuário apontar direto
        // para a pasta "CLP Lab" (ou em uma pasta já existente), usa-a como está — evita "CLP Lab\CLP Lab".
        destino = Path.GetFullPath(destino.Trim());
        // A raiz do disco ("C:\") mantém a barra: sem ela, "C:" seria relativo à pasta atual.
        if (destino != Path.GetPathRoot(destino)) destino = destino.TrimEnd(Path.DirectorySeparatorChar);
        // Example: "D:\Apps" becomes "D:\Apps\CLP Lab", while "D:\Apps\clp lab" is kept as is
        // because the name comparison ignores case.
        if (!Path.GetFileName(destino).Equals(Programa.Pasta, StringComparison.OrdinalIgnoreCase))
            destino = Path.Combine(destino, Programa.Pasta);
        Directory.CreateDirectory(destino);
        string app = Path.Combine(destino, "app");
        // The app subfolder is deleted before extraction, so after the run its contents come only
        // from the package.
        if (Directory.Exists(app)) Directory.Delete(app, true);

        Relatar(progresso, 3, "Copiando arquivos...");
        // The trailing separator makes the prefix check below reject sibling folders such as "CLP
        // Lab2".
        string raizCompleta = destino + Path.DirectorySeparatorChar;
        using (Stream pacote = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
        using (ZipArchive zip = new ZipArchive(pacote, ZipArchiveMode.Read))
        {
            // The total includes folder entries, so the percentage can jump when they are skipped;
            // with zero entries the loop never runs and nothing divides by total.
            int total = zip.Entries.Count, feitos = 0;
            foreach (ZipArchiveEntry entrada in zip.Entries)
            {
                feitos++;
                string relativo = entrada.FullName.Replace('/', Path.DirectorySeparatorChar);
                if (relativo.EndsWith(Path.DirectorySeparatorChar.ToString())) continue; // entrada de pasta
                // GetFullPath resolves "..", so an entry such as "../x.dll" or a rooted name lands
                // outside raizCompleta and aborts the whole install with InvalidDataException.
                string alvo = Path.GetFullPath(Path.Combine(destino, relativo));
                if (!alvo.StartsWith(raizCompleta, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("pacote corrompido (" + entrada.FullName + ")");
                Directory.CreateDirectory(Path.GetDirectoryName(alvo));
                // The true argument overwrites files left from an earlier install outside the app
                // subfolder.
                entrada.ExtractToFile(alvo, true);
                // Multiplying before dividing keeps integer precision. For example, with total 41
                // and feitos 20, 82*20/41 = 40, giving 43%; the last entry always reaches 85%.
                Relatar(progresso, 3 + (82 * feitos / total), "Copiando " + relativo);
            }
        }

        // The path is returned even though nothing here checks that the package contained this
        // file.
        string exe = Path.Combine(destino, "CLP Lab.exe");

        if (menuIniciar)
        {
            Relatar(progresso, 88, "Criando atalhos...");
            Atalho(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), Programa.Nome + ".lnk"), exe, destino);
        }
        // The desktop shortcut shares the 88% progress step and reports no message of its own.
        if (areaDeTrabalho)
            Atalho(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Programa.Nome + ".lnk"), exe, destino);

        // Atalhos antigos ("CLP Lab") podem ter ficado para trás em reinstalações
        foreach (Environment.SpecialFolder pasta in new[] { Environment.SpecialFolder.Programs, Environment.SpecialFolder.DesktopDirectory })
        {
            string velho = Path.Combine(Environment.GetFolderPath(pasta), "CLP Lab.lnk");
            // A shortcut that cannot be removed is ignored, so the install still finishes; other
            // exception types still propagate.
            try { if (File.Exists(velho)) File.Delete(velho); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        if (registro)
        {
            Relatar(progresso, 95, "Registrando o desinstalador...");
            Registrar(destino, exe);
        }

        Relatar(progresso, 100, "Instalação concluída.");
        return exe;
    }

    static void Relatar(Action<int, string> progresso, int pct, string texto)
    {
        if (progresso != null) progresso(pct, texto);
    }

    /// <summary>Cria um atalho .lnk via IWshRuntimeLibrary (estilo tardio — não precisa do SDK).</summary>
    static void Atalho(string lnk, string alvo, string pastaTrabalho)
    {
        // The Windows Script Host shell object is created late-bound by ProgID and used through
        // reflection, so no interop assembly is needed.
        object shell = Microsoft.VisualBasic.Interaction.CreateObject("WScript.Shell");
        Type tipoShell = shell.GetType();
        object atalho = null;
        try
        {
            atalho = tipoShell.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnk });
            Type tipoAtalho = atalho.GetType();
            tipoAtalho.InvokeMember("TargetPath", BindingFlags.SetProperty, null, atalho, new object[] { alvo });
            tipoAtalho.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, atalho, new object[] { pastaTrabalho });
            // The ",0" suffix selects the first icon resource in the executable.
            tipoAtalho.InvokeMember("IconLocation", BindingFlags.SetProperty, null, atalho, new object[] { alvo + ",0" });
            tipoAtalho.InvokeMember("Description", BindingFlags.SetProperty, null, atalho, new object[] { "Simulador e treinador de lógica de CLP" });
            tipoAtalho.InvokeMember("Save", BindingFlags.InvokeMethod, null, atalho, null);
        }
        finally
        {
            // Releasing in finally frees both COM objects even when a property set or Save throws,
            // and the exception still reaches Executar.
            if (atalho != null && Marshal.IsComObject(atalho)) Marshal.FinalReleaseComObject(atalho);
            if (Marshal.IsComObject(shell)) Marshal.FinalReleaseComObject(shell);
        }
    }

    /// <summary>Entrada em Programas e Recursos, apontando o desinstalador silencioso.</summary>
    static void Registrar(string destino, string exe)
    {
        long bytes = 0;
        // The size covers every file under the install folder, recursively, including any that
        // were there before this run.
        foreach (string arq in Directory.GetFiles(destino, "*", SearchOption.AllDirectories))
            bytes += new FileInfo(arq).Length;

        // Writing under HKEY_CURRENT_USER needs no administrator rights. CreateSubKey opens an
        // existing key, so a reinstall overwrites the values.
        using (RegistryKey chave = Registry.CurrentUser.CreateSubKey(Programa.ChaveDesinstalar))
        {
            chave.SetValue("DisplayName", Programa.Nome);
            chave.SetValue("DisplayVersion", Versao.Texto);
            chave.SetValue("Publisher", Versao.Publicador);
            chave.SetValue("DisplayIcon", exe);
            chave.SetValue("InstallLocation", destino);
            // The date is written as eight digits in year, month, day order, using local time.
            chave.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
            // The quotes keep paths with spaces, such as the "CLP Lab" folder, as a single
            // argument.
            chave.SetValue("UninstallString", "\"" + exe + "\" --desinstalar");
            chave.SetValue("QuietUninstallString", "\"" + exe + "\" --desinstalar --silencioso");
            chave.SetValue("NoModify", 1, RegistryValueKind.DWord);
            chave.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            // The value is in kilobytes, truncated. For example, 5,242,880 bytes gives 5120. The
            // cast to int assumes the folder stays under roughly 2 TB.
            chave.SetValue("EstimatedSize", (int)(bytes / 1024), RegistryValueKind.DWord);
        }
    }
}
