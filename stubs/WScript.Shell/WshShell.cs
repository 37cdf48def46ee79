// Stand-in for Windows Script Host's WScript.Shell COM object, which only Windows has. It keeps
// the members that Instalacao.Atalho calls; Save writes the shortcut as a short text file with the
// four values, not as a real .lnk.
using System.IO;
using System.Runtime.InteropServices;

[ProgId("WScript.Shell")]
public class WshShell
{
    public WshShortcut CreateShortcut(string caminho)
    {
        return new WshShortcut(caminho);
    }
}

public class WshShortcut
{
    readonly string caminho;

    public WshShortcut(string caminho)
    {
        this.caminho = caminho;
    }

    public string TargetPath { get; set; }
    public string WorkingDirectory { get; set; }
    public string IconLocation { get; set; }
    public string Description { get; set; }

    public void Save()
    {
        // Windows always has the folder; a new home here may not have a Desktop yet.
        string completo = Path.GetFullPath(caminho);
        Directory.CreateDirectory(Path.GetDirectoryName(completo));
        File.WriteAllLines(completo, new[] {
            "TargetPath=" + TargetPath,
            "WorkingDirectory=" + WorkingDirectory,
            "IconLocation=" + IconLocation,
            "Description=" + Description,
        });
    }
}
