/*
 * Runs each test's programs under mono inside a new temporary HOME, and gives helpers to install,
 * read and write Mono registry keys, and clean up. Each Ambiente makes a fresh directory under the
 * system temp path. Rodar points HOME and TMPDIR at that directory, makes it the working
 * directory, and puts the repository's stubs folder first on PATH. Dispose deletes the whole
 * directory. The assembly attribute makes all tests run one at a time, because some of them change
 * state that the whole process shares, such as the current directory and LC_ALL.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Um HOME temporário, que também é a pasta de trabalho dos programas rodados nele.</summary>
sealed class Ambiente : IDisposable
{
    public static readonly string Pasta = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string Instalador = Path.Combine(Pasta, "Instalador.exe");

    public readonly string Home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "clplab-" + Guid.NewGuid().ToString("N"))).FullName;
    public string Registro => Path.Combine(Home, ".mono", "registry", "CurrentUser", "software", "microsoft", "windows", "currentversion");

    public (int codigo, string saida, string erro) Rodar(string exe, params string[] args)
    {
        // Each argument is wrapped in double quotes so that paths with spaces, such as "CLP Lab",
        // reach the program as one argument. For example, exe plus "/S" becomes "exe" "/S".
        var info = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Home,
        };
        info.EnvironmentVariables["HOME"] = info.EnvironmentVariables["TMPDIR"] = Home;
        info.EnvironmentVariables["PATH"] = Path.Combine(Raiz(), "stubs") + Path.PathSeparator + info.EnvironmentVariables["PATH"];
        using (Process p = Process.Start(info))
        {
            // Stderr is read in the background while stdout is read to the end, so neither pipe
            // can fill up and stall the child process.
            var erro = p.StandardError.ReadToEndAsync();
            string saida = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Stdout is trimmed so tests can compare a printed path exactly, without the trailing
            // newline.
            return (p.ExitCode, saida.Trim(), erro.Result);
        }
    }

    /// <summary>Instalação silenciosa em HOME/prog; devolve o caminho do "CLP Lab.exe" instalado.</summary>
    public string Instalar(params string[] opcoes)
    {
        var r = Rodar(Instalador, new[] { "/S", "/D=" + Path.Combine(Home, "prog") }.Concat(opcoes).ToArray());
        // Stderr is passed as the failure message, so a failed install shows the installer's own
        // error.
        Assert.True(r.codigo == 0, r.erro);
        return r.saida;
    }

    /// <summary>Valores de uma chave do registro do Mono, que guarda cada chave num values.xml.</summary>
    public XElement Valores(string chave)
    {
        string arquivo = Path.Combine(Registro, chave, "values.xml");
        return File.Exists(arquivo) ? XElement.Load(arquivo) : null;
    }

    /// <summary>Registra um navegador em App Paths, como faria o instalador dele.</summary>
    public void Navegador(string exe, string caminho)
    {
        Directory.CreateDirectory(Path.Combine(Registro, "app paths", exe));
        // The empty name attribute marks the key's default value, which App Paths uses for the
        // executable's full path.
        new XElement("values", new XElement("value", new XAttribute("name", ""), new XAttribute("type", "string"), caminho))
            .Save(Path.Combine(Registro, "app paths", exe, "values.xml"));
    }

    /// <summary>
    /// Walks up from the test binaries folder until it finds one that contains stubs. TrimEnd('/')
    /// makes "/r/tests/bin/" step up to "/r/tests" instead of only losing its slash.
    /// </summary>
    static string Raiz()
    {
        string dir = Pasta;
        while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        return dir;
    }

    public void Dispose()
    {
        Directory.Delete(Home, true);
    }
}
