/*
 * Renders reportCamera into its target texture and writes each capture into a PDF through iText as
 * a full-page PNG, with pages sized to that texture. The calls must come in order:
 * BeginGenerateReport opens the writer and document, GenerateReport runs once per page, and
 * EndGenerateReport closes the document. The pdf and doc fields carry the open document between
 * these calls.
 */
using iText.IO.Image;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using KinmasMaster.Models;
using System;
using UnityEngine;

public class ReportBaseController : MonoBehaviour {

    public Camera reportCamera;

    private PdfDocument pdf;
    private Document doc;

    private int tempPage;

    public string GetDefaultReportFileName(team_member_info user) {
        string userName = FileUtil.CharacterValidation(user.name);
        // The file name is the cleaned user name followed by the local time to the second, so two
        // exports in the same second get the same name.
        return string.Format("{0}_{1}.pdf", userName, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"));
    }

    /// <summary>
    /// 開始產生報告
    /// </summary>
    /// <param name="path">儲存路徑</param>
    public void BeginGenerateReport(string path) {
        PdfWriter writer = new PdfWriter(path);
        pdf = new PdfDocument(writer);
        // Zero margins let the captured image fill the page, since each page has exactly the
        // texture's pixel size.
        doc = new Document(pdf, new PageSize(reportCamera.targetTexture.width, reportCamera.targetTexture.height));
        doc.SetMargins(0, 0, 0, 0);
    }

    /// <summary>
    /// 產生報告
    /// 產生PDF
    /// </summary>
    public void GenerateReport() {
        // Rendering on demand makes the capture reflect whatever the report UI shows at the moment
        // of the call.
        reportCamera.Render();

        RenderTexture.active = reportCamera.targetTexture;

        Rect rect = new Rect(0, 0, reportCamera.targetTexture.width, reportCamera.targetTexture.height);
        Texture2D texture = new Texture2D((int) rect.width, (int) rect.height);
        texture.ReadPixels(rect, 0, 0);
        texture.Apply();

        byte[] bytes = texture.EncodeToPNG();
        UnityEngine.Object.Destroy(texture);

        Image iTextImage = new Image(ImageDataFactory.CreatePng(bytes));
        pdf.AddNewPage(new PageSize(reportCamera.targetTexture.width, reportCamera.targetTexture.height));
        doc.Add(iTextImage);

        // Clearing the active render texture stops later ReadPixels calls elsewhere from reading
        // the report camera.
        RenderTexture.active = null;
    }

    /// <summary>
    /// 產生報告結束
    /// </summary>
    public void EndGenerateReport() {
        doc.Close();
    }
}
