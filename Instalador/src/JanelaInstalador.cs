/*
 * Shows the single-page install wizard and drives Instalacao.Executar from it. Installing is
 * enabled only after the terms checkbox is ticked. Clicking Install locks the inputs and runs the
 * whole installation on the UI thread, with a progress callback that pumps messages so the bar
 * repaints. On success the exeInstalado field is set, which turns the same button into a finish
 * action that can launch the program. On failure an error box appears and every input is
 * re-enabled for another try. Capturar renders the window to a PNG off-screen, without running the
 * message loop.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

/// <summary>Janela do assistente: pasta, atalhos, termos; barra de progresso e pronto.</summary>
class JanelaInstalador : Form
{
    readonly TextBox pasta;
    readonly CheckBox desktop;
    readonly CheckBox aceito;
    readonly CheckBox abrir;
    readonly Button instalar;
    readonly Button cancelar;
    readonly Button alterar;
    readonly ProgressBar barra;
    readonly Label status;

    /// <summary>
    /// This is null until an install succeeds. Once set, the Install button acts as Finish and the
    /// terms checkbox no longer controls it.
    /// </summary>
    string exeInstalado;

    public JanelaInstalador(string destino)
    {
        SuspendLayout();
        AutoScaleDimensions = new SizeF(96F, 96F);
        // The layout coordinates below are designed for 96 DPI and scaled proportionally on
        // higher-DPI screens.
        AutoScaleMode = AutoScaleMode.Dpi;
        Text = "Instalar " + Programa.Nome + " " + Versao.Texto;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        Font = new Font("Segoe UI", 9.75F);
        BackColor = Color.White;
        ClientSize = new Size(560, 420);
        // If the icon cannot be extracted, the form keeps its default icon instead of failing to
        // open.
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch (ArgumentException) { }

        // ----- cabeçalho -----
        Panel cabecalho = new Panel { Dock = DockStyle.Top, Height = 96, BackColor = Color.FromArgb(15, 118, 110) };
        PictureBox logo = new PictureBox { Image = Logo(), SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(72, 72),
                                           Location = new Point(18, 12), BackColor = Color.Transparent };
        Label titulo = new Label { Text = Programa.Nome, ForeColor = Color.White, Font = new Font("Segoe UI Semibold", 20F),
                                   AutoSize = true, Location = new Point(100, 12), BackColor = Color.Transparent };
        Label subtitulo = new Label { Text = "Simulador e treinador de lógica de CLP  ·  versão " + Versao.Texto,
                                      ForeColor = Color.FromArgb(204, 251, 241), AutoSize = true,
                                      Location = new Point(103, 58), BackColor = Color.Transparent };
        cabecalho.Controls.Add(logo); cabecalho.Controls.Add(titulo); cabecalho.Controls.Add(subtitulo);

        // ----- conteúdo -----
        Label pitch = new Label
        {
            Text = "Instala só para o seu usuário, sem administrador. Abre numa janela do Microsoft Edge, funciona sem internet e não envia dados. Sem licença, abre na edição gratuita (Ajuda › Ativar licença libera tudo).",
            Location = new Point(20, 108), Size = new Size(520, 64)
        };

        Label pastaLbl = new Label { Text = "Pasta de instalação:", Location = new Point(20, 178), AutoSize = true };
        // The box may hold either the parent folder or the "CLP Lab" folder itself, because
        // Executar appends the subfolder only when it is missing.
        pasta = new TextBox { Text = destino, Location = new Point(20, 200), Size = new Size(422, 26) };
        alterar = new Button { Text = "Alterar...", Location = new Point(448, 198), Size = new Size(92, 30) };

        desktop = new CheckBox { Text = "Criar atalho na área de trabalho", Checked = true, Location = new Point(20, 238), AutoSize = true };
        aceito = new CheckBox { Text = "Li e aceito os termos de uso e a política de privacidade", Location = new Point(20, 264), AutoSize = true };
        LinkLabel ler = new LinkLabel { Text = "Ler os termos", Location = new Point(24, 290), AutoSize = true };

        barra = new ProgressBar { Location = new Point(20, 318), Size = new Size(520, 14), Visible = false };
        status = new Label { Location = new Point(20, 338), Size = new Size(520, 22), ForeColor = Color.DimGray };

        abrir = new CheckBox { Text = "Abrir o " + Programa.Nome + " agora", Checked = true, Location = new Point(20, 376), AutoSize = true, Visible = false };

        // ----- rodapé -----
        instalar = new Button { Text = "Instalar", Location = new Point(352, 372), Size = new Size(92, 32), Enabled = false };
        cancelar = new Button { Text = "Cancelar", Location = new Point(448, 372), Size = new Size(92, 32) };

        AcceptButton = instalar;
        CancelButton = cancelar;

        // The check on exeInstalado stops unticking the box after a finished install from
        // disabling the Finish button.
        aceito.CheckedChanged += delegate { if (exeInstalado == null) instalar.Enabled = aceito.Checked; };
        ler.LinkClicked += delegate { MostrarTermos(); };
        alterar.Click += delegate
        {
            using (FolderBrowserDialog escolher = new FolderBrowserDialog())
            {
                escolher.Description = "Escolha onde instalar o " + Programa.Nome + " (uma pasta \"" + Programa.Pasta + "\" será criada dentro dela, se necessário).";
                // If the typed folder does not exist, the dialog opens at the parent of the
                // default install folder, that is, the per-user Programs folder under local
                // application data.
                escolher.SelectedPath = Directory.Exists(pasta.Text) ? pasta.Text : Path.GetDirectoryName(Programa.PastaPadrao());
                if (escolher.ShowDialog(this) == DialogResult.OK) pasta.Text = escolher.SelectedPath;
            }
        };
        cancelar.Click += delegate { Close(); };
        instalar.Click += delegate { AoInstalar(); };

        Controls.AddRange(new Control[] { cabecalho, pitch, pastaLbl, pasta, alterar, desktop, aceito,
                                          ler, barra, status, abrir, instalar, cancelar });
        // Initial focus goes to the terms checkbox because Install is disabled until it is ticked.
        ActiveControl = aceito;
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>Termos de uso (LICENCA.txt embutido no instalador)</summary>
    public static string Termos()
    {
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("licenca.txt"))
        {
            // If the resource is missing, a short pointer to the license file is shown instead of
            // an error.
            if (s == null) return "Os termos de uso estão no arquivo LICENCA.txt da pasta de instalação.";
            using (StreamReader leitor = new StreamReader(s, System.Text.Encoding.UTF8)) return leitor.ReadToEnd();
        }
    }

    // Texto puro no componente e \r\n explícito: assim não dependemos do que o visualizador
    // de Markdown faz com quebras simples e com os travessões.
    void MostrarTermos()
    {
        using (Form janela = new Form())
        {
            janela.Text = "Termos de uso e privacidade do " + Programa.Nome;
            janela.Font = Font;
            janela.StartPosition = FormStartPosition.CenterParent;
            janela.ClientSize = new Size(640, 520);
            janela.MinimizeBox = false;
            janela.ShowInTaskbar = false;
            janela.Icon = Icon;

            TextBox texto = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Text = Termos().Replace("\r\n", "\n").Replace("\n", "\r\n"),
                BackColor = Color.White,
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 9.75F)
            };
            Panel rodape = new Panel { Dock = DockStyle.Bottom, Height = 48 };
            // An x of 536 right-aligns the 92-pixel button with a 12-pixel margin inside the
            // 640-pixel-wide window.
            Button fechar = new Button { Text = "Fechar", Size = new Size(92, 32),
                                         Location = new Point(536, 8), DialogResult = DialogResult.OK };
            rodape.Controls.Add(fechar);
            janela.Controls.Add(texto);
            janela.Controls.Add(rodape);
            janela.AcceptButton = fechar;
            janela.CancelButton = fechar;
            texto.Select(0, 0);  // sem isso o componente abre já rolado até o fim do texto
            janela.ShowDialog(this);
        }
    }

    /// <summary>Logo (logo.png embutido), com fundo transparente</summary>
    static Image Logo()
    {
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("logo.png"))
        {
            if (s == null) return null;
            // The MemoryStream is deliberately not disposed, because GDI+ needs the stream kept
            // open for as long as the Image built from it lives.
            MemoryStream memoria = new MemoryStream();
            s.CopyTo(memoria);
            memoria.Position = 0;
            return Image.FromStream(memoria);
        }
    }

    void AoInstalar()
    {
        if (exeInstalado != null)  // após concluir, o botão vira "Concluir"
        {
            // The launch happens only when the "open now" box, revealed after success, is still
            // ticked.
            if (abrir.Checked) Process.Start(exeInstalado);
            Close();
            return;
        }
        if (!aceito.Checked) return;

        // The inputs and Cancel are locked so that nothing can change or close the window while
        // Executar runs synchronously.
        instalar.Enabled = cancelar.Enabled = alterar.Enabled = false;
        pasta.Enabled = desktop.Enabled = aceito.Enabled = false;
        barra.Visible = true;
        try
        {
            // The Start Menu shortcut and the uninstall registration are always requested here;
            // only the desktop shortcut follows a checkbox.
            exeInstalado = Instalacao.Executar(pasta.Text, true, desktop.Checked, true,
                delegate(int pct, string txt)
                {
                    // The clamp keeps ProgressBar.Value inside 0–100, where an out-of-range value
                    // would throw.
                    barra.Value = Math.Max(0, Math.Min(100, pct));
                    status.Text = txt;
                    // Installation blocks the UI thread, so pumping messages here is what lets the
                    // bar and status label repaint during the copy.
                    Application.DoEvents();
                });
            status.Text = "Pronto! O " + Programa.Nome + " foi instalado e está no Menu Iniciar.";
            status.ForeColor = Color.FromArgb(21, 128, 61);
            instalar.Text = "Concluir";
            instalar.Enabled = true;
            abrir.Visible = true;
            // Hiding Cancel leaves Finish as the only way forward, apart from closing the window.
            cancelar.Visible = false;
        }
        catch (Exception erro)
        {
            MessageBox.Show(this, "Não foi possível instalar:\n\n" + erro.Message, Programa.Nome,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Everything locked before the install is unlocked again, so the user can change the
            // folder and retry.
            instalar.Enabled = cancelar.Enabled = alterar.Enabled = true;
            pasta.Enabled = desktop.Enabled = aceito.Enabled = true;
            barra.Visible = false;
            status.Text = "";
        }
    }

    /// <summary>Renderiza a janela num PNG (teste automatizado do assistente, sem tela)</summary>
    public void Capturar(string arquivo)
    {
        // sem isto a barra de tarefas mostra uma segunda entrada "instalador" que não aparece na foto
        ShowInTaskbar = false;
        // Positioning the window far off-screen lets it be shown and painted without appearing on
        // the display.
        StartPosition = FormStartPosition.Manual; Location = new Point(-4000, -4000);
        Show();
        // Pumping messages once lets the controls finish painting before the snapshot is taken.
        Application.DoEvents();
        using (Bitmap foto = new Bitmap(Width, Height))
        {
            // DrawToBitmap uses the full window size, so the captured image includes the title bar
            // and border.
            DrawToBitmap(foto, new Rectangle(0, 0, Width, Height));
            foto.Save(arquivo, System.Drawing.Imaging.ImageFormat.Png);
        }
        Close();
    }
}
