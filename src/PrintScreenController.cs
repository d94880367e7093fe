/*
 * Saves a report image. GenerateReport renders reportCamera into a 1920 by 1080 render texture,
 * reads a 1250 by 880 pixel region from it, encodes that as PNG and writes it to the report
 * folder. The file name is the angle name plus the current date, made unique by GetFilePath.
 */
using UnityEngine;
using System.IO;

public class PrintScreenController : MonoBehaviour
{
	private const int ReportWidth = 1250;
	private const int ReportHeigh = 880;

	public Camera reportCamera;
	public string AngleName { get; set; }

    private void Update()
	{
		// Keeps the title text in step with AngleName every frame, so a rendered report shows it.
		titleText.text = AngleName;
	}

	public UnityEngine.UI.Text titleText;

	public string GenerateReport()
	{
        RenderTexture rt = new RenderTexture(1920, 1080, 0);
        reportCamera.targetTexture = rt;
        reportCamera.Render();
        // ReadPixels reads from the active render texture, so rt must be active here, and both
        // settings are cleared afterwards.
        RenderTexture.active = rt;

        Rect rect = new Rect(0, 0, ReportWidth, ReportHeigh);

        Texture2D Image = new Texture2D((int)rect.width, (int)rect.height);
        Image.ReadPixels(rect, 0, 0);
        Image.Apply();

        reportCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);

        byte[] pngData = Image.EncodeToPNG();
        Destroy(Image);

        string filePath = GetFilePath();

        File.WriteAllBytes(filePath, pngData);

		return filePath;
    }

    string GetFilePath(int fileCount = 0)
    {
        string PrintFilePath = FileUtil.GetReportFolder();
        string fileName;
        if (fileCount == 0)
            fileName = $"{AngleName}_{System.DateTime.Now.ToString("yyyy_MM_dd")}.png";
        else
            fileName = $"{AngleName}_{System.DateTime.Now.ToString("yyyy_MM_dd")}_{fileCount}.png";

        // Each character that is invalid in file names, for example one coming from AngleName,
        // becomes an underscore.
        if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            foreach (var c in Path.GetInvalidFileNameChars()) { fileName = fileName.Replace(c, '_'); }

        PrintFilePath = Path.Combine(PrintFilePath, fileName);

        // Tries suffixes until a free name is found: if Name_date.png and Name_date_1.png exist,
        // the result ends in _2.png.
        if (File.Exists(PrintFilePath))
            return GetFilePath(fileCount += 1);

        return PrintFilePath;
    }
}
