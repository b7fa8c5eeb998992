/*
 * Builds a configuration report as an A4 PDF with iTextSharp and then tries to open it.
 * GeneratePDF reloads client data through ProjectContext and writes a header row with two optional
 * logos around the app name. It then adds the client fields, the date and one section per
 * category, which AddCategory fills from ProjectConfigurationManager.configuredItems.
 * PDFPageEvents draws a footer with the page number on every page. Status messages go to
 * feedbackText and clear after five seconds.
 */
using UnityEngine;
using UnityEngine.UI;

using System.IO;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;

using TMPro;

using System.Diagnostics;

public class PDFReportGenerator : MonoBehaviour
{
    /// <summary>
    /// Each Awake overwrites this, so the most recently woken instance is the one other code
    /// reaches.
    /// </summary>
    public static PDFReportGenerator Instance;

    [Header("Logo empresa parceira (Opcional)")]
    public Texture2D companyLogo;

    [Header("Logo ELLEVIK")]
    public Texture2D ellevikLogo;

    [Header("Nome do Aplicativo")]
    public string appName = "ELLEVIK-View3D";

    /// <summary>
    /// Cleared at the start of each run and set only once the file is fully written, so it stays
    /// empty after a failure.
    /// </summary>
    private string lastPDFPath = "";

    // Feedback
    [Header("Feedback UI")]
    public TMP_Text feedbackText;

    bool isGenerating = false;
    Coroutine feedbackRoutine;

    [Header("Botão Exportar")]
    public GameObject exportButton;

    /// <summary>
    /// The export button starts hidden.
    /// </summary>
    void Awake()
    {
        Instance = this;
        if (exportButton != null)
        {
            exportButton.SetActive(false);
        }
    }

    public void GeneratePDF()
    {
        // A call during a run only updates the message; the flag is reset in finally, however the
        // run ends.
        if (isGenerating)
        {
            SetFeedback("Gerando relatório...");
            return;
        }

        isGenerating = true;
        lastPDFPath = "";

        try
        {
            SetFeedback("Gerando relatório PDF...");

            // Without a context the folder name is "Projeto". A null selectedProject makes
            // Path.Combine throw, and the general catch below reports it.
            string projectName =
            ProjectContext.Instance != null ? ProjectContext.Instance.selectedProject : "Projeto";

            string projectFolder = Path.Combine(Application.persistentDataPath, "Projects", projectName);

            if (!Directory.Exists(projectFolder))
            {
                Directory.CreateDirectory(projectFolder);
            }

            // The result is persistentDataPath/Projects/<project>/report.pdf, overwritten on each
            // run.
            string path =
            Path.Combine(
                projectFolder,
                "report.pdf");

            ProjectContext context =
            ProjectContext.Instance;

            if (context != null)
            {
                // Reloads the client fields before they are read; if loading fails, the previous
                // values stay.
                ProjectContext.Instance.LoadClientDataFromProject();
            }

            // A missing context falls back to empty strings, so the labels still print.
            string projectNameForReport = context != null ? context.projectName : "";
            string clientNameForReport = context != null ? context.clientName : "";
            string phoneNumberForReport = context != null ? context.phoneNumber : "";
            string addressForReport = context != null ? context.address : "";

            if (context == null)
            {
                UnityEngine.Debug.LogWarning(
                "ProjectContext nao encontrado.");
            }

            // Margins are left, right, top and bottom in points. The 50-point bottom keeps body
            // text above the footer, whose top edge sits 30 points from the page bottom.
            Document document =
            new Document(
                PageSize.A4,
                30f,
                30f,
                30f,
                50f);

            // FileShare.None with Create raises an IOException when another process still holds
            // the file, which the IOException handler below reports.
            using (FileStream stream =
            new FileStream(
                path,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None))
            {
                PdfWriter writer =
                PdfWriter.GetInstance(
                    document,
                    stream);

                // Registered before Open, so the footer is drawn on every page, including the
                // first.
                writer.PageEvent =
                new PDFPageEvents();

                document.Open();

                iTextSharp.text.Font titleFont =
                FontFactory.GetFont(
                    "Helvetica-Bold",
                    24);

                iTextSharp.text.Font subtitleFont =
                FontFactory.GetFont(
                    "Helvetica-Bold",
                    18);

                iTextSharp.text.Font categoryFont =
                FontFactory.GetFont(
                    "Helvetica-Bold",
                    15);

                iTextSharp.text.Font normalFont =
                FontFactory.GetFont(
                    "Helvetica",
                    12);

                // ==========================
                // CABEÇALHO
                // ==========================

                PdfPTable headerTable =
                new PdfPTable(3);

                headerTable.WidthPercentage =
                    100f;

                // Relative widths 1.2 : 4 : 1.2 give each logo 18.75% and the title 62.5%. On A4
                // with 30-point side margins, that is about 100 and 334 points of a 535-point row.
                headerTable.SetWidths(
                    new float[]
                    {
                        1.2f,
                        4f,
                        1.2f
                    });

                // LOGO ELLEVIK

                PdfPCell leftLogoCell;

                // EncodeToPNG needs a readable texture, so a missing or unreadable logo falls back
                // to an empty borderless cell.
                if (ellevikLogo != null &&
                    ellevikLogo.isReadable)
                {
                    byte[] ellevikBytes =
                    ellevikLogo.EncodeToPNG();

                    iTextSharp.text.Image ellevikImage =
                    iTextSharp.text.Image.GetInstance(
                        ellevikBytes);

                    // Fits the image inside a 70-point box while keeping its aspect ratio; for
                    // example, 140 by 70 becomes 70 by 35.
                    ellevikImage.ScaleToFit(
                        70f,
                        70f);

                    leftLogoCell =
                    new PdfPCell(ellevikImage);

                    leftLogoCell.Border = 0;

                    leftLogoCell.HorizontalAlignment =
                        Element.ALIGN_CENTER;

                    leftLogoCell.VerticalAlignment =
                        Element.ALIGN_MIDDLE;
                }
                else
                {
                    leftLogoCell =
                    new PdfPCell();

                    leftLogoCell.Border = 0;
                }

                // Each branch adds exactly one cell, so the three-column header row is always
                // complete.
                headerTable.AddCell(
                    leftLogoCell);

                // NOME CENTRAL

                PdfPCell centerCell =
                new PdfPCell(
                    new Paragraph(
                        appName,
                        titleFont)
                    {
                        Alignment =
                        Element.ALIGN_CENTER
                    });

                centerCell.Border = 0;

                centerCell.VerticalAlignment =
                Element.ALIGN_MIDDLE;

                headerTable.AddCell(
                    centerCell);

                // LOGO PARCEIRO

                PdfPCell rightLogoCell;

                if (companyLogo != null &&
                    companyLogo.isReadable)
                {
                    byte[] logoBytes =
                    companyLogo.EncodeToPNG();

                    iTextSharp.text.Image logoImage =
                    iTextSharp.text.Image.GetInstance(
                        logoBytes);

                    logoImage.ScaleToFit(
                        70f,
                        70f);

                    rightLogoCell =
                    new PdfPCell(logoImage);

                    rightLogoCell.Border = 0;

                    rightLogoCell.HorizontalAlignment =
                        Element.ALIGN_CENTER;

                    rightLogoCell.VerticalAlignment =
                        Element.ALIGN_MIDDLE;
                }
                else
                {
                    rightLogoCell =
                    new PdfPCell();

                    rightLogoCell.Border = 0;
                }

                headerTable.AddCell(
                    rightLogoCell);

                document.Add(
                    headerTable);

                // LINHA

                LineSeparator line =
                new LineSeparator();

                document.Add(
                    line);

                // A paragraph holding one space acts as a blank spacer line.
                document.Add(
                    new Paragraph(" "));

                // ==========================
                // TÍTULO
                // ==========================

                Paragraph subtitle =
                new Paragraph(
                    "RELATÓRIO DE CONFIGURAÇÃO",
                    subtitleFont);

                subtitle.Alignment =
                Element.ALIGN_CENTER;

                document.Add(
                    subtitle);

                document.Add(
                    new Paragraph(" "));

                // ==========================
                // DADOS DO CLIENTE
                // ==========================

                document.Add(
                    new Paragraph(
                        "Projeto: " +
                        projectNameForReport,
                        normalFont));

                document.Add(
                    new Paragraph(
                        "Cliente: " +
                        clientNameForReport,
                        normalFont));

                document.Add(
                    new Paragraph(
                        "Telefone: " +
                        phoneNumberForReport,
                        normalFont));

                document.Add(
                    new Paragraph(
                        "Endereço: " +
                        addressForReport,
                        normalFont));

                // Uses the device's local time in day/month/year form.
                document.Add(
                    new Paragraph(
                        "Data: " +
                        System.DateTime.Now.
                        ToString("dd/MM/yyyy"),
                        normalFont));

                document.Add(
                    new Paragraph(" "));

                // Sections appear in this fixed order; a category with nothing printable adds
                // nothing.
                AddCategory(
                    document,
                    "PAREDES",
                    ReportCategory.Wall,
                    categoryFont,
                    normalFont);

                AddCategory(
                    document,
                    "PISOS",
                    ReportCategory.Floor,
                    categoryFont,
                    normalFont);

                AddCategory(
                    document,
                    "TETOS",
                    ReportCategory.Ceiling,
                    categoryFont,
                    normalFont);

                AddCategory(
                    document,
                    "REVESTIMENTOS",
                    ReportCategory.Coating,
                    categoryFont,
                    normalFont);

                AddCategory(
                    document,
                    "MÓVEIS",
                    ReportCategory.Furniture,
                    categoryFont,
                    normalFont);

                // Close writes the final PDF structure, so it must run inside the using block
                // while the stream is still open.
                document.Close();
            }

            UnityEngine.Debug.Log(
                "PDF salvo em: " + path);

            lastPDFPath = path;

            // Tenta abrir automatico (opcional)
            try
            {
                SetFeedback("Relatório gerado! Abrindo PDF...");

                // Shell execution hands the path to the system's default viewer. A failure there
                // is caught locally, so the report still counts as generated.
                Process.Start(
                    new ProcessStartInfo
                    {
                        FileName = path,
                        UseShellExecute = true
                    });
            }
            catch
            {
                SetFeedback("PDF salvo em Documentos/ELLEVIK-View3D/Relatorios");
            }
        }
        catch (IOException ioEx)
        {
            // Caught before the general handler, because a locked or unwritable file is the case
            // the user can fix.
            UnityEngine.Debug.LogError(
                "Nao foi possivel gerar o PDF. " + ioEx.Message);

            SetFeedback("Erro: feche o PDF anterior e tente novamente.");
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(
                "Erro ao gerar PDF: " + e.Message);

            SetFeedback("Erro ao gerar relatório.");
        }
        finally
        {
            isGenerating = false;
        }
    }

    /// <summary>
    /// Restarts the clear timer, so each new message stays a full five seconds instead of being cut
    /// short by an older timer.
    /// </summary>
    void SetFeedback(string message)
    {
        if (feedbackText == null)
            return;

        feedbackText.text = message;

        if (feedbackRoutine != null)
        {
            StopCoroutine(feedbackRoutine);
        }

        feedbackRoutine = StartCoroutine(ClearFeedbackRoutine());
    }

    System.Collections.IEnumerator ClearFeedbackRoutine()
    {
        yield return new WaitForSeconds(5f);

        if (feedbackText != null)
        {
            feedbackText.text = "";
        }

        // Marks that no timer is running, so the next SetFeedback has nothing to stop.
        feedbackRoutine = null;
    }

    /// <summary>
    /// Writes one section for the given category. The heading is added just before the first
    /// printable item, so a category with no such items leaves no heading. With no manager, it logs
    /// a warning and returns, once per call.
    /// </summary>
    void AddCategory(
    Document document,
    string title,
    ReportCategory category,
    iTextSharp.text.Font categoryFont,
    iTextSharp.text.Font normalFont)
    {
        ProjectConfigurationManager manager =
        ProjectConfigurationManager.Instance;

        if (manager == null ||
            manager.configuredItems == null)
        {
            UnityEngine.Debug.LogWarning(
            "ProjectConfigurationManager nao encontrado.");

            return;
        }

        bool categoryTitleAdded = false;

        foreach (ProjectConfigurationManager.ConfiguredItem item
        in manager.configuredItems)
        {
            if (item == null)
                continue;

            // FILTRO POR CATEGORIA

            if (item.category != category)
                continue;

            // ==========================
            // MATERIAL
            // ==========================

            if (item.itemType == ItemType.Material)
            {
                // Material items are listed only when the renderer exists and has a first
                // material.
                if (item.targetRenderer == null)
                    continue;

                if (item.targetRenderer.sharedMaterial == null)
                    continue;

                // TÍTULO DA CATEGORIA

                if (!categoryTitleAdded)
                {
                    document.Add(
                    new Paragraph(" "));

                    Paragraph p =
                    new Paragraph(
                        title,
                        categoryFont);

                    document.Add(p);

                    categoryTitleAdded = true;
                }

                // sharedMaterial is the renderer's first material, so a multi-slot renderer is
                // listed by slot 0.
                string materialName =
                item.targetRenderer.sharedMaterial.name;

                string line =
                "• " +
                item.itemName +
                " : " +
                materialName;

                document.Add(
                    new Paragraph(
                        line,
                        normalFont));
            }

            // ==========================
            // MOBILIA
            // ==========================

            else if (item.itemType == ItemType.Furniture)
            {
                // Furniture items are listed by the name of the first active child of
                // furnitureParent, as "• itemName : childName"; with no active child the item is
                // skipped.
                if (item.furnitureParent == null)
                    continue;

                string activeFurniture = "";

                foreach (Transform child
                in item.furnitureParent.transform)
                {
                    if (child.gameObject.activeSelf)
                    {
                        activeFurniture = child.name;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(
                    activeFurniture))
                    continue;

                if (!categoryTitleAdded)
                {
                    document.Add(
                    new Paragraph(" "));

                    Paragraph p =
                    new Paragraph(
                        title,
                        categoryFont);

                    document.Add(p);

                    categoryTitleAdded = true;
                }

                string line =
                "• " +
                item.itemName +
                " : " +
                activeFurniture;

                document.Add(
                    new Paragraph(
                        line,
                        normalFont));
            }
        }
    }
}

public class PDFPageEvents : PdfPageEventHelper
{
    /// <summary>
    /// iText calls this as each page ends, so every page gets the footer.
    /// </summary>
    public override void OnEndPage(
        PdfWriter writer,
        Document document)
    {
        iTextSharp.text.Font rodapeFont =
        FontFactory.GetFont(
            "Helvetica",
            10);

        PdfPTable footerTable =
        new PdfPTable(2);

        // Absolute drawing needs a fixed width; subtracting 60 mirrors the 30-point side margins,
        // giving 535 points on A4.
        footerTable.TotalWidth =
            document.PageSize.Width - 60f;

        // A 4:1 split gives 428 and 107 points on A4.
        footerTable.SetWidths(
            new float[]
            {
                4,
                1
            });

        // ESQUERDA

        PdfPCell leftCell =
        new PdfPCell(
            new Phrase(
                "Gerado por ELLEVIK-View3D | www.vendor.example",
                rodapeFont));

        leftCell.Border = 0;

        // DIREITA

        PdfPCell rightCell =
        new PdfPCell(
            new Phrase(
                "Página " +
                writer.PageNumber.ToString(),
                rodapeFont));

        rightCell.HorizontalAlignment =
            Element.ALIGN_RIGHT;

        rightCell.Border = 0;

        footerTable.AddCell(leftCell);
        footerTable.AddCell(rightCell);

        // Rows 0 to -1 means all rows. They are drawn with the left edge at x = 30 and the table's
        // top at y = 30 from the page bottom.
        footerTable.WriteSelectedRows(
            0,
            -1,
            30f,
            30f,
            writer.DirectContent);
    }
}
